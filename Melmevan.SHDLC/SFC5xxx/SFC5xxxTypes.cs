namespace Melmevan.SHDLC.SFC5xxx {

    using System;

    /// <summary>
    /// Conditions under which a calibration was made
    /// </summary>
    public struct CalibConditions {
        /// <summary>
        /// Company that made the calibration
        /// </summary>
        public string Company;

        /// <summary>
        /// Operator who made the calibration
        /// </summary>
        public string Operator;

        /// <summary>
        /// Date and time of the calibration
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        /// Gas temperature in [°C]
        /// </summary>
        public float TemperatureC;

        /// <summary>
        /// Inlet pressure in [bar]
        /// </summary>
        public float InletPressureBar;

        /// <summary>
        /// Differential pressure in [bar]
        /// </summary>
        public float DiffPressureBar;

        /// <summary>
        /// True, if the calibration was made with the real gas
        /// </summary>
        public bool IsRealGasCalib;

        /// <summary>
        /// Accuracy in percent of the setpoint
        /// </summary>
        public float AccuracyPercentOfSetpoint;

        /// <summary>
        /// Accuracy in percent of the fullscale
        /// </summary>
        public float AccuracyPercentOfFullscale;

        /// <summary>
        /// Constructor of the calibration conditions
        /// </summary>
        public CalibConditions(string aCompany, string aOperator, DateTime aDateAndTime, float aTemperatureC, float aInletPressureBar,
            float aDiffPressureBar, bool aIsRealGasCalib, float aAccuracyPercentOfSetpoint, float aAccuracyPercentOfFullscale) {
            // A struct constructor must assign every field before returning, so any field added to
            // CalibConditions needs an assignment here too. Values are stored exactly as given:
            // null strings, NaN or negative readings are not rejected.
            Company = aCompany;
            Operator = aOperator;
            DateAndTime = aDateAndTime;
            // Temperature stays in °C and both pressures stay in bar. Nothing is converted here,
            // so callers must pass values already in these units.
            TemperatureC = aTemperatureC;
            InletPressureBar = aInletPressureBar;
            DiffPressureBar = aDiffPressureBar;
            IsRealGasCalib = aIsRealGasCalib;
            // The two accuracy figures are separate percentages, e.g. 1 percent of setpoint and
            // 0.1 percent of fullscale. Neither is computed from the other here.
            AccuracyPercentOfSetpoint = aAccuracyPercentOfSetpoint;
            AccuracyPercentOfFullscale = aAccuracyPercentOfFullscale;
        }
    }

    /// <summary>
    /// Calibration info of a flash location or of the current calibration
    /// </summary>
    public struct CalibInfo {
        /// <summary>
        /// Flash location of the calibration (-1 for the current calibration)
        /// </summary>
        public int FlashLocation;

        /// <summary>
        /// True, if the calibration is valid
        /// </summary>
        public bool CalibValid;

        /// <summary>
        /// Description of the calibrated medium
        /// </summary>
        public string MediumDescription;

        /// <summary>
        /// Id of the calibrated medium
        /// </summary>
        public uint MediumId;

        /// <summary>
        /// Unit of the flow values
        /// </summary>
        public MediumUnit MediumUnit;

        /// <summary>
        /// Fullscale flow in the medium unit
        /// </summary>
        public float FullscaleFlow;

        /// <summary>
        /// Conditions of the initial calibration
        /// </summary>
        public CalibConditions InitialCalibConditions;

        /// <summary>
        /// Conditions of the re-calibration
        /// </summary>
        public CalibConditions RecalibrationConditions;

        /// <summary>
        /// Raw thermal conductivity reference value
        /// </summary>
        public UInt16 ThermalConductReference;
    }

    /// <summary>
    /// Prefix of a medium unit (power of ten)
    /// </summary>
    public enum UnitPrefix : sbyte {
        /// <summary>
        /// milli (10^-3)
        /// </summary>
        [ShortForm("m")]
        Milli = -3,

        /// <summary>
        /// no prefix
        /// </summary>
        [ShortForm("")]
        None = 0,
    }

    /// <summary>
    /// Unit of a medium
    /// </summary>
    public enum Unit : byte {
        /// <summary>
        /// norm liter
        /// </summary>
        [ShortForm("ln")]
        NormLiter = 0,

        /// <summary>
        /// liter
        /// </summary>
        [ShortForm("l")]
        Liter = 1,
    }

    /// <summary>
    /// Timebase of a medium unit
    /// </summary>
    public enum UnitTimebase : byte {
        /// <summary>
        /// no timebase
        /// </summary>
        [ShortForm("")]
        None = 0,

        /// <summary>
        /// per second
        /// </summary>
        [ShortForm("/s")]
        Second = 1,

        /// <summary>
        /// per minute
        /// </summary>
        [ShortForm("/min")]
        Minute = 2,

        /// <summary>
        /// per hour
        /// </summary>
        [ShortForm("/h")]
        Hour = 3,
    }

    /// <summary>
    /// Unit of flow values, e.g. mln/min
    /// </summary>
    public struct MediumUnit {
        /// <summary>
        /// Prefix of the unit
        /// </summary>
        public UnitPrefix Prefix { get; private set; }

        /// <summary>
        /// Unit
        /// </summary>
        public Unit Unit { get; private set; }

        /// <summary>
        /// Timebase of the unit
        /// </summary>
        public UnitTimebase Timebase { get; private set; }

        /// <summary>
        /// Constructor of a medium unit
        /// </summary>
        public MediumUnit(UnitPrefix aPrefix, Unit aUnit, UnitTimebase aTimebase) : this() {
            // The ": this()" call zero-fills the struct first. Older C# compilers require it
            // before a struct constructor may assign auto-properties through their setters. Enum
            // arguments are not checked, so a number cast outside the defined members is kept as
            // is.
            Prefix = aPrefix;
            Unit = aUnit;
            Timebase = aTimebase;
        }
    }

    /// <summary>
    /// Sampling point of the flow linearization, ordered by x
    /// </summary>
    public struct LinearizationSamplingPoint : IComparable<LinearizationSamplingPoint> {
        /// <summary>
        /// Input value
        /// </summary>
        public float x;

        /// <summary>
        /// Output value
        /// </summary>
        public float y;

        /// <summary>
        /// Constructor of a sampling point
        /// </summary>
        public LinearizationSamplingPoint(float aX, float aY) {
            // Public fields are assigned directly, so this constructor needs no ": this()", unlike
            // MediumUnit. NaN and infinity are stored without checks.
            x = aX;
            y = aY;
        }

        /// <summary>
        /// Compares the sampling points by x
        /// </summary>
        public int CompareTo(LinearizationSamplingPoint aOther) {
            // Only x is compared, so the order is ascending by x. For example, (1, 5) against (2,
            // 0) gives a negative result whatever the y values. Points with equal x, such as (2,
            // 5) and (2, 7), compare as 0, and an unstable sort like List.Sort may leave them in
            // either order. float.CompareTo places NaN before every number, so a point with NaN x
            // sorts first.
            return x.CompareTo(aOther.x);
        }
    }

    /// <summary>
    /// Signals a channel of the signal buffer can hold
    /// </summary>
    public enum SignalType {
        /// <summary>
        /// Channel disabled
        /// </summary>
        None = 0,

        /// <summary>
        /// Measured flow
        /// </summary>
        MeasuredFlow = 1,

        /// <summary>
        /// Setpoint
        /// </summary>
        Setpoint = 2,

        /// <summary>
        /// Sensor temperature in [°C]
        /// </summary>
        SensorTemperature = 3,
    }

    /// <summary>
    /// Device type
    /// </summary>
    public enum DeviceType {
        /// <summary>
        /// Unknown device type with SHDLC address switch
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// Regular mass flow controller with RS485 SHDLC, without address selection switch
        /// </summary>
        Rs485Shdlc = 0x01,

        /// <summary>
        /// Mass flow controller with RS485 SHDLC and address selection switch
        /// </summary>
        Rs485ShdlcWithAddressSwitch = 0x02,

        /// <summary>
        /// DeviceNet mass flow controller (not available)
        /// </summary>
        DeviceNet = 0x10,
    }

    /// <summary>
    /// Resistors of the valve amplifier in [Ohm]
    /// </summary>
    public struct ValveAmplifierConfig {
        /// <summary>
        /// Shunt resistor
        /// </summary>
        public float Rshunt;

        /// <summary>
        /// Feedback resistor
        /// </summary>
        public float Rfb;

        /// <summary>
        /// Resistor always in the gain network
        /// </summary>
        public float Rn;

        /// <summary>
        /// Resistor switched in by Sel3
        /// </summary>
        public float Rsel3;

        /// <summary>
        /// Resistor switched in by Sel2
        /// </summary>
        public float Rsel2;

        /// <summary>
        /// Resistor switched in by Sel1
        /// </summary>
        public float Rsel1;
    }

    /// <summary>
    /// Switches and soft gain of the valve amplifier
    /// </summary>
    public struct ValveAmplifierSettings {
        /// <summary>
        /// Rsel3 switched in
        /// </summary>
        public bool Sel3;

        /// <summary>
        /// Rsel2 switched in
        /// </summary>
        public bool Sel2;

        /// <summary>
        /// Rsel1 switched in
        /// </summary>
        public bool Sel1;

        /// <summary>
        /// Gain applied in software
        /// </summary>
        public float SoftGain;
    }
}
