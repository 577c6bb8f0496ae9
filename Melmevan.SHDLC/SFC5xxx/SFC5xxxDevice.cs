namespace Melmevan.SHDLC.SFC5xxx {

    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Physical or normalized data scaling modes for measure and setpoint values
    /// </summary>
    public enum DataScaling {
        /// <summary>
        /// Normalized data scaling is used (for example between 0 and 1 ...)
        /// </summary>
        Normalized = 0,

        /// <summary>
        /// Physical data scaling is used (for example between 0 and 100 mln/min ...)
        /// </summary>
        Physical = 1,

        /// <summary>
        /// User defined data scaling, according the medium unit
        /// </summary>
        UserDefined = 3,
    }

    /// <summary>
    /// Specifies the memory regions on the device
    /// </summary>
    public enum MemoryDevice {
        /// <summary>
        /// External EEPROM memory (16KByte)
        /// </summary>
        EEPROM = 0x81,

        /// <summary>
        /// Internal flash memory (512KByte)
        /// </summary>
        Flash = 0x84,

        /// <summary>
        /// Microcontroller memory (768Byte)
        /// </summary>
        MCU = 0x90,
    }

    /// <summary>
    /// Sensor channels inside the operation mode
    /// </summary>
    public enum FlowSensor {
        /// <summary>
        /// Sensor with longer calibrated range
        /// </summary>
        HighFlowSensor = 0,

        /// <summary>
        /// Sensor with shorter calibrated range
        /// </summary>
        LowFlowSensor = 1,
    }

    /// <summary>
    /// Backup state of the calibration
    /// </summary>
    public enum CalibrationBackupSate {
        /// <summary>
        /// No backup data is available
        /// </summary>
        NoBackupAvailable = 0,

        /// <summary>
        /// A backup is available which holds valid data
        /// </summary>
        BackupAvailable = 1,

        /// <summary>
        /// A backup is available which holds invalid data
        /// </summary>
        EmptyBackupAvailable = 2,
    }

    /// <summary>
    /// Defines the power supply of the over current protection for the valve output
    /// </summary>
    public enum OverCurrentProtection {
        /// <summary>
        /// Power supply of valve driver enabled
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// Power supply of valve driver disabled
        /// </summary>
        Disabled = 0,
    }

    /// <summary>
    /// Bit mask for the saturation detection
    /// </summary>
    [Flags]
    public enum ValveAmpCondition {
        /// <summary>
        /// Normal condition
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The output voltage has been capped by the saturation detection 
        /// </summary>
        OutputSaturated = 0x1,

        /// <summary>
        /// The signal of the input of the valve driver has a step greater than +FsdSatRate (rising edge) 
        /// </summary>
        RisingEdgeSaturated = 0x2,

        /// <summary>
        /// The signal of the input of the valve driver has a step less than -FsdSatRate (falling edge)
        /// </summary>
        FallingEdgeSaturated = 0x4,
    }

    /// <summary>
    /// Bit mask for safe state behavior
    /// </summary>
    [Flags]
    public enum SafeStateBehavior {
        /// <summary>
        /// Ramp to zero 
        /// - The safe state switch will ramp the output signal to zero within a selectable rate. In any previous state of the valve driver, the analog signal is ramped to 0% of the fullscale output current (SafeStateRate)
        /// - The status bit is set to inactive at the end of the ramp
        /// </summary>
        ResetSignal = 0,

        /// <summary>
        /// Keep in Run state
        /// - The output of the valve driver keeps working normally. No change in the analog output signal.
        /// - Value and CurrentMonitor switches stay in the actual state
        /// - The status bit is forced to active state
        /// </summary>
        KeepSignal = 0x1,

        /// <summary>
        /// Ignore safe state:
        /// - The output of the valve driver keeps working normally with all feedback loops closed.
        /// - Value and CurrentMonitor switches are ignored and do not change the state even after leaving safe state
        /// - The status bit is forced to active state
        /// </summary>
        IgnoreSafetyState = 0x2,

        /// <summary>
        /// Ignore safe state
        /// - The output of the valve driver keeps working normally with all feedback loops closed.
        /// - The "Value" switch is set to disconnect after leaving safe state
        /// - The "CurrentMonitor" switch is set to connect after leaving safe state
        /// - The status bit is forced to inactive state
        /// </summary>
        IgnoreSafeStateWithAutoDisconnect = 0x2 | 0x4,

        /// <summary>
        /// Update the safe state of the "Value" switch while "Value" is disconnected
        /// - The "Value" switch is set open in safe state.
        /// - No effect on "CurrentMonitor" switch
        /// </summary>
        UpdateValueSafeStateWhileDisconnected = 0x8,

        /// <summary>
        /// Update the safe state of the "CurrentMonitor" switch while "CurrentMonitor" is disconnected
        /// - The "CurrentMonitor" switch is set open in safe state.
        /// - No effect on "Value" switch
        /// </summary>
        UpdateCurrentMonitorSafeStateWhileDisconnected = 0x000010,
    }

    /// <summary>
    /// Bit mask for the first Valve Input state
    /// </summary>
    [Flags]
    public enum Input01Condition {
        /// <summary>
        /// The state of the first Valve Input is due to normal comparator function
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The first Valve Input is in safe state
        /// </summary>
        Input01SafeState = 0x1,
    }

    /// <summary>
    /// Collection of status flags of SFC device
    /// </summary>
    [Flags]
    public enum DeviceCondition {
        /// <summary>
        /// Normal condition
        /// </summary>
        Normal = 0,

        /// <summary>
        /// One or mor Voltage rails are outside of the defined interval
        /// </summary>
        VoltageRailOutOfRange = 0x1,

        /// <summary>
        /// The microcontroller runs in safe state
        /// </summary>
        MicrocontrollerSafeState = 0x2,

        /// <summary>
        /// The flash memory is corrupt (wrong CRC)
        /// </summary>
        FlashMemoryCorrupt = 0x4,

        /// <summary>
        /// SHDLC settings are incompatible with address switch settings
        /// </summary>
        SHDLCIncompatibleWithAddressSwitch = 0x8,

        /// <summary>
        /// Reference calibration values are outside of the allowed range. Settings were replaced by default values
        /// </summary>
        ReferenceCalibrationOutOfRange = 0x10,

        /// <summary>
        /// Configuration was reseted to default, due to inavlid data detected after write operation
        /// </summary>
        ConfigReset = 0x20,

        /// <summary>
        /// Not specified error
        /// </summary>
        NotSpecifiedError = 0x80,
    }

    /// <summary>
    /// Digital status pin signal condition
    /// </summary>
    public enum StatusPinSignal {
        /// <summary>
        /// Normal condition, no error pending
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Inverted signal: Normal condition, no error pending (high level)
        /// </summary>
        InvertedNormal = 1,

        /// <summary>
        /// Error condition pending: set status pin to low.
        /// </summary>
        ErrorPending = 2,

        /// <summary>
        /// Inverted signal: Error condition pending: set status pin to high.
        /// </summary>
        InvertedErrorPending = 3,
    }

    /// <summary>
    /// Digital config setpoint
    /// </summary>
    public struct SetpointDigitalConfig {
        /// <summary>
        /// 0: lost on reset, 1: persist
        /// </summary>
        public bool SetpointPersist;

        /// <summary>
        /// string representation of the current object
        /// </summary>
        public override string ToString() {
            string multiLineSep = Environment.NewLine;
            string str =
                "--- SetpointDigitalConfig ---" + multiLineSep +
                "  SetpointPersist: " + SetpointPersist + multiLineSep +
                "------------------" + multiLineSep;

            return str;
        }
    }

    /// <summary>
    /// Available modes for the setpoint waveform
    /// </summary>
    public enum SetpointGeneratorWaveform {
        /// <summary>
        /// No setpoint output
        /// </summary>
        DC = 0x0,

        /// <summary>
        /// Setpoint waveform square 
        /// </summary>
        Square = 0x1,

        /// <summary>
        /// Setpoint waveform sine 
        /// </summary>
        Sine = 0x2,

        /// <summary>
        /// Setpoint waveform saw tooth 
        /// </summary>
        SawTooth = 0x3,

        /// <summary>
        /// Setpoint waveform triangle 
        /// </summary>
        Triangle = 0x4,

        /// <summary>
        /// Setpoint waveform sine with higher resolution (in comparison to 
        /// regular sine mode) for low frequency generation (below 0.1 Hz) 
        /// </summary>
        SineHighPeriodRes = 0x5,
    }

    /// <summary>
    /// Config setpoint generator
    /// </summary>
    public struct SetpointGeneratorConfig {

        /// <summary>
        /// Setpoint waveform
        /// </summary>
        public SetpointGeneratorWaveform Waveform { get; set; }

        /// <summary>
        /// low setpoint value for the wave form
        /// </summary>
        public float SetpointLow { get; set; }

        /// <summary>
        /// high setpoint value for the wave form
        /// </summary>
        public float SetpointHigh { get; set; }

        /// <summary>
        /// high time in [ms]
        /// </summary>
        public float HighTimeMs { get; set; }

        /// <summary>
        /// low time in [ms]
        /// </summary>
        public float LowTimeMs { get; set; }

        /// <summary>
        /// string representation of the current object
        /// </summary>
        public override string ToString() {
            string multiLineSep = Environment.NewLine;
            string str =
                "--- SetpointGeneratorMode ---" + multiLineSep +
                "  Waveform:     " + Waveform + multiLineSep +
                "  SetpointLow:  " + SetpointLow + multiLineSep +
                "  SetpointHigh: " + SetpointHigh + multiLineSep +
                "  HighTimeMs:   " + HighTimeMs + multiLineSep +
                "  LowTimeMs:    " + LowTimeMs + multiLineSep +
                "------------------" + multiLineSep;

            return str;
        }

        /// <summary>
        /// Constructor of setpoint generator config
        /// </summary>
        public SetpointGeneratorConfig(SetpointGeneratorWaveform aWaveform, float aSetpointLow, float aSetpointHigh, float aHighTimeMs, float aLowTimeMs) : this() {
            // Chaining to this() assigns all auto-property backing fields first, as the struct
            // constructor must before it may call the setters.
            Waveform = aWaveform;
            SetpointLow = aSetpointLow;
            SetpointHigh = aSetpointHigh;
            HighTimeMs = aHighTimeMs;
            LowTimeMs = aLowTimeMs;
        }
    }

    /// <summary>
    /// Select different input sources for setpoint to use
    /// </summary>
    public enum SetpointSource {
        /// <summary>
        /// gets the value only from serial interface
        /// </summary>
        Shdlc = 0x0,

        /// <summary>
        /// output of setpoint generator
        /// </summary>
        Generated = 0x1,

        /// <summary>
        /// measurement of 0 to 10 V setpoint signal at analog input
        /// </summary>
        Analog = 0x2,

        /// <summary>
        /// device decides automatically based on setpoint signal at analog input
        /// </summary>
        Auto = 0x3,

        /// <summary>
        /// last valid value received via serial interface (non-volatile flag must be checked)
        /// </summary>
        LastValidSource = 0x4,
    }


    /// <summary>
    /// Select different input sources for flow controller input to use
    /// </summary>
    public enum ValveSource {
        /// <summary>
        /// PID controller value
        /// </summary>
        PID = 0x0,

        /// <summary>
        /// Setpoint value
        /// </summary>
        Setpoint = 0x1,

        /// <summary>
        /// User defined value
        /// </summary>
        UserDefined = 0x2,
    }

    /// <summary>
    /// Acquiring system reference value
    /// </summary>
    public enum ValveSystemReferenceValue {
        /// <summary>
        /// Measured current
        /// </summary>
        MeasuredCurrent = 1,
    }

    /// <summary>
    /// Order of DataOut Value and Safe{State}Switch for valve outputs
    /// </summary>
    public enum ValveSaveStateType {
        /// <summary>
        /// Changes the "Value" output to the defined value and then the switch "CurrentMonitor" to the defined position
        /// </summary>
        SetValueFirst = 0,

        /// <summary>
        /// Changes the output "CurrentMonitor" to the defined position and then the output "Value" to the defined value
        /// </summary>
        SwitchCurrentMonFirst = 1,
    }


    /// <summary>
    /// Baud rates for DeviceNet communication
    /// </summary>
    public enum DeviceNetBaudRates {
        /// <summary>
        /// Using 125 kBit/s for DeviceNet
        /// </summary>
        DeviceNetRate125kBits = 125,

        /// <summary>
        /// Using 250 kBit/s for DeviceNet
        /// </summary>
        DeviceNetRate250kBits = 250,

        /// <summary>
        /// Using 500 kBit/s for DeviceNet
        /// </summary>
        DeviceNetRate500kBits = 500,
    }

    /// <summary>
    /// Linearization type of flow sensor
    /// </summary>
    public enum FlowLinearizationType {
        /// <summary>
        /// Source signal is returned as it is.
        /// </summary>
        NoLinearization = 0,

        /// <summary>
        /// A linear algorithm is applied to the source signal using linearization coefficients stored in EEPROM.
        /// </summary>
        Linearization = 1,
    }

    /// <summary>
    /// Configuration of flow linearization
    /// </summary>
    public struct FlowLinearizationConfig {
        /// <summary>
        /// linearization type
        /// </summary>
        public FlowLinearizationType LinearizationType { get; set; }

        /// <summary>
        /// Sampling points (count between 0 and 31)
        /// </summary>
        public List<LinearizationSamplingPoint> SamplingPoints { get; set; }

        /// <summary>
        /// Constructor of flow linearization
        /// </summary>
        /// <param name="aType">linearization type</param>
        public FlowLinearizationConfig(FlowLinearizationType aType) : this() {
            // Only this constructor creates the list. default(FlowLinearizationConfig) leaves
            // SamplingPoints null.
            LinearizationType = aType;
            SamplingPoints = new List<LinearizationSamplingPoint>();
        }

        /// <summary>
        /// Print flow linearization config
        /// </summary>
        public override string ToString() {
            string multiLineSep = Environment.NewLine;
            // This needs a non-null SamplingPoints, so a default(FlowLinearizationConfig) throws
            // here.
            string str =
                "--- FlowLinearizationConfig ---" + multiLineSep +
                "  LinearizationType:     " + LinearizationType.ToString() + multiLineSep +
                "  SamplingPoints:        " + string.Join(" ", SamplingPoints.ConvertAll(p => "(" + p.x + ", " + p.y + ")")) + multiLineSep +
                "------------------" + multiLineSep;

            return str;
        }
    }

    /// <summary>
    /// Status of flow controller
    /// </summary>
    public enum FlowControllerType {
        /// <summary>
        /// No calculation on input signal (controller inactive)
        /// </summary>
        NoController = 0,

        /// <summary>
        /// PID controller calculations to comply with setpoint signal
        /// </summary>
        PidController = 1
    }

    /// <summary>
    /// Base class for all kinds of SFC5xxx compatible devices
    /// </summary>
    public abstract class SFC5xxxDeviceBase : ShdlcDevice {
        /// <summary>
        /// Constructor for new device or device family (new device is automatically instantiated)
        /// </summary>
        /// <param name="aConnection">The serial connection this device should be hooked to</param>
        /// <param name="aSlaveAdr">SHDLC slave adress of the device</param>
        protected SFC5xxxDeviceBase(ShdlcConnection aConnection, int aSlaveAdr) : base(aConnection, aSlaveAdr) {
            // This runs on every construction, after the ShdlcDevice constructor. The static flag
            // inside makes every call after the first successful one return at once.
            UnpackDlls();
        }

        /// <summary>
        /// Converts a given SFC5xxx error code to a human readable error description string
        /// </summary>
        /// <param name="aErrorCode">Error code returned by an read status method</param>
        /// <returns>Human readable string describing the error</returns>
        public override string TranslateErrorCode(uint aErrorCode) {
            return SFC5xxxDriverDllAdapter.TranslateErrorCode(aErrorCode);
        }

        /// <summary>
        /// Transceive function 
        /// </summary>
        /// <param name="aResponseTimeoutMs">Timeout in [ms] (0 for ignoring timeout)</param>
        /// <param name="aCommand">Command</param>
        /// <param name="aTxData">Transmitted bytes (null for nothing)</param>
        /// <param name="aState">State received (saved as byte!)</param>
        /// <param name="aRxData">Received bytes (null for nothing received)</param>
        public void Transceive(int aResponseTimeoutMs, byte aCommand, byte[] aTxData, out byte aState, out byte[] aRxData) {
            try {
                // A null aTxData is sent as an empty payload. Only ShdlcException is translated,
                // and its error code is carried over, so callers see SFC5xxx errors from this path
                // as SFC5xxxException.
                _Connection.Transceive(_SlaveAddr, aResponseTimeoutMs, aCommand, (aTxData == null) ? new byte[0] : aTxData, out aState, out aRxData);
            } catch (ShdlcException ex) {
                throw new SFC5xxxException(ex.ErrorCode);
            }
        }

        /// <summary>
        /// Read out a single measured value
        /// </summary>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <returns>measured value</returns>
        public float ReadMeasuredValue(DataScaling aDataScaling) {
            // Normalized and Physical pass straight through. UserDefined is checked against
            // firmware 1.40 first. Any other value throws before the device is contacted.
            switch (aDataScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aDataScaling);
            }
            float pMeasuredValue;
            // The scaling goes to the driver as its enum number: Normalized 0, Physical 1,
            // UserDefined 3.
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ReadMeasuredValue(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, out pMeasuredValue));
            return pMeasuredValue;
        }

        /// <summary>
        /// Buffered interface to receive measured values with up to 1 kHz
        /// </summary>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <param name="aLostValueCount">Number of values lost on FIFO buffer overflow</param>
        /// <param name="aRemainingValueCount">Number of samples still remaining in measurement buffer</param>
        /// <param name="aSamplingTime">Sampling time after moving average filter (not the fast internal one)</param>
        /// <returns>array of measured values</returns>
        public float[] ReadMeasuredValueBuffer(DataScaling aDataScaling, out UInt32 aLostValueCount, out UInt32 aRemainingValueCount, out float aSamplingTime) {
            // This is a fixed buffer of 60 values, and the driver reports how many entries it
            // filled.
            float[] pMeasuredValuesBuffer = new float[60];
            // This is the same scaling check as in ReadMeasuredValue.
            switch (aDataScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aDataScaling);
            }
            Byte pMeasuredValuesCount;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ReadMeasuredValueBuffered(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, out aLostValueCount, out aRemainingValueCount, out pMeasuredValuesCount, out aSamplingTime, pMeasuredValuesBuffer));
            // Only the filled part is returned, so a count of 0 gives an empty array.
            float[] data = new float[pMeasuredValuesCount];
            for (Int32 i = 0; i < pMeasuredValuesCount; i++) {
                data[i] = pMeasuredValuesBuffer[i];
            }
            return data;
        }

        /// <summary>
        /// Reads out the measured values of both flow sensors. It read output simultaneously and not in buffered mode.
        /// </summary>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <param name="aMeasuredFlow1">Measured value of first Flow (warning: maybe old or undefined state, depends on device condition)</param>
        /// <param name="aMeasuredFlow2">Measured value of second Flow (warning: maybe old or undefined state, depends on device condition)</param>
        public void ReadMeasuredValues2Sensors(DataScaling aDataScaling, out float aMeasuredFlow1, out float aMeasuredFlow2) {
            // Firmware 1.48 or later is required. There is no scaling switch here, and 1.48 is
            // already past the 1.40 that the other methods ask for UserDefined.
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 48);
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ReadMeasuredValues2Sensors(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, out aMeasuredFlow1, out aMeasuredFlow2));
        }

        /// <summary>
        /// Read out the signal buffer allowing up to 1 kHz read out rate
        /// </summary>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <param name="aLostValueSetCount">Overflow counter. This state indicates whether values are lost since the last read out cycle</param>
        /// <param name="aRemainingValueSetCount">Remaining value sets.</param>
        /// <param name="aSamplingTime">Time difference between the read out of value n and value (n-1) [in s]</param>
        /// <returns>2x1 array of the availabe signals (no 2D array due to marshalling issues). Please check the number of valid values as well!</returns>
        public float[][] ReadSignalBuffer(DataScaling aDataScaling, out UInt32 aLostValueSetCount, out UInt32 aRemainingValueSetCount, out float aSamplingTime) {
            // One buffer of 60 values serves all channels together, so with 2 channels at most 30
            // values per channel come back.
            float[] aMeasuredFlowBuffer = new float[60];
            // This is the same scaling check as in ReadMeasuredValue.
            switch (aDataScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aDataScaling);
            }
            Byte aNumberOfChannels, aMeasuredFlowCount;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ReadSignalBuffered(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, out aNumberOfChannels, out aLostValueSetCount, out aRemainingValueSetCount, out aMeasuredFlowCount, out aSamplingTime, aMeasuredFlowBuffer));
            // With no values, one empty array per channel is returned, so callers can index the
            // channels as usual.
            if (aMeasuredFlowCount == 0) {
                float[][] valueEmpty = new float[aNumberOfChannels][];
                for (UInt32 i = 0; i < aNumberOfChannels; i++) {
                    valueEmpty[i] = new float[0];
                }
                return valueEmpty;
            }
            // Values arrive interleaved by channel. A count that does not split evenly would mix
            // channels, so it is rejected.
            if (aMeasuredFlowCount % aNumberOfChannels != 0) throw new Exception("SFC5xxxDevice.ReadSignalBuffer: number of received values is not a multiple of enabled channels.");
            float[][] value = new float[aNumberOfChannels][];
            for (UInt32 i = 0; i < aNumberOfChannels; i++) {
                value[i] = new float[aMeasuredFlowCount / aNumberOfChannels];
                for (UInt32 j = 0; j < value[i].Length; j++) {
                    // Take 2 channels and 6 values a0 b0 a1 b1 a2 b2. Channel 0 gets indices 0, 2,
                    // 4 (a0 a1 a2), and channel 1 gets indices 1, 3, 5 (b0 b1 b2).
                    value[i][j] = aMeasuredFlowBuffer[j * aNumberOfChannels + i];
                }
            }
            return value;
        }

        /// <summary>
        /// The signal buffer will be reseted
        /// </summary>
        public void ClearSignalBuffer() {
            // Writing the signal buffer configuration resets the buffer. Rewriting the current
            // slowdown factor does that without changing the rate.
            Byte aSlowDown = SignalBufferSlowdownFactor;
            SignalBufferSlowdownFactor = aSlowDown;
        }

        /// <summary>
        /// This method allows to proceed all sensor flash locations by the sensor calibration info field location .
        /// </summary>
        /// <param name="aSensorCalibField">Stream position in sensor calibration info file</param>
        /// <returns>Linked FlashLocation number or -1 if value is not linked</returns>
        public int GetLinkedFlashLocationOfSensorCalibField(uint aSensorCalibField) {
            int aLinkedFlashLocation;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetLinkedFlashLocationOfSensorCalibField(_Connection.PortHandle, _SlaveAddr, aSensorCalibField, out aLinkedFlashLocation));
            return aLinkedFlashLocation;
        }

        /// <summary>
        /// Reads the calibration info of a selected flash location.
        /// </summary>
        /// <param name="aFlashLocation">flash location to collect data from.</param>
        /// <returns>Struct with calibration info</returns>
        public CalibInfo GetFlashCalibInfo(UInt32 aFlashLocation) {
            CalibInfo pData = new CalibInfo();
            byte pCalibValid;
            // The capacity of 256 matches the length passed to the driver, which writes the medium
            // description into this builder.
            StringBuilder aMediumDescriptionString = new StringBuilder(256);
            UInt32 pMediumId;
            SByte pMediumUnitPrefix;
            Byte pMediumUnit;
            Byte pMediumUnitTimebase;
            Single pFullscaleFlow;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetFlashCalibInfo(_Connection.PortHandle, _SlaveAddr, aFlashLocation, out pCalibValid, aMediumDescriptionString, 256, out pMediumId, out pMediumUnitPrefix, out pMediumUnit, out pMediumUnitTimebase, out pFullscaleFlow));
            // A location above Int32.MaxValue does not fit the int field, so it is recorded as -1.
            if (aFlashLocation <= Int32.MaxValue) pData.FlashLocation = (Int32)aFlashLocation;
            else pData.FlashLocation = -1;
            pData.CalibValid = (pCalibValid != 0) ? true : false;
            pData.MediumDescription = aMediumDescriptionString.ToString();
            pData.MediumId = pMediumId;
            pData.MediumUnit = new MediumUnit((UnitPrefix)pMediumUnitPrefix, (Unit)pMediumUnit, (UnitTimebase)pMediumUnitTimebase);
            pData.FullscaleFlow = pFullscaleFlow;

            // Initial and recalibration data are read only for a valid calibration on firmware
            // newer than 1.02. Otherwise placeholders are filled in below.
            if (pData.CalibValid && IsFirmwareOnDeviceNewerThan(1, 2)) {
                StringBuilder aInitialCalibCompanyString = new StringBuilder(256);
                StringBuilder aInitialCalibOperatorString = new StringBuilder(256);
                UInt16 aInitialCalibDateAndTimeYear;
                Byte aInitialCalibDateAndTimeMonth;
                Byte aInitialCalibDateAndTimeDay;
                Byte aInitialCalibDateAndTimeHour;
                Byte aInitialCalibDateAndTimeMinute;
                Single aInitialCalibTemperatureDegC;
                Single aInitialCalibPressureBar;
                Single aInitialCalibDiffPressureBar;
                Byte aInitialCalibRealGasCalib;
                Single aInitialCalibAccuracyPercentOfSetpoint;
                Single aInitialCalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetFlashCalibInfoInitialCalib(_Connection.PortHandle, _SlaveAddr, aFlashLocation, aInitialCalibCompanyString, 256, aInitialCalibOperatorString, 256, out aInitialCalibDateAndTimeYear, out aInitialCalibDateAndTimeMonth, out aInitialCalibDateAndTimeDay, out aInitialCalibDateAndTimeHour, out aInitialCalibDateAndTimeMinute, out aInitialCalibTemperatureDegC, out aInitialCalibPressureBar, out aInitialCalibDiffPressureBar, out aInitialCalibRealGasCalib, out aInitialCalibAccuracyPercentOfSetpoint, out aInitialCalibAccuracyPercentOfFullscale));
                pData.InitialCalibConditions.Company = aInitialCalibCompanyString.ToString();
                pData.InitialCalibConditions.Operator = aInitialCalibOperatorString.ToString();
                try {
                    // The date parts come raw from the device. An impossible date, such as month
                    // 0, throws ArgumentOutOfRangeException and is stored as DateTime.MinValue
                    // instead.
                    pData.InitialCalibConditions.DateAndTime = new DateTime(aInitialCalibDateAndTimeYear, aInitialCalibDateAndTimeMonth, aInitialCalibDateAndTimeDay, aInitialCalibDateAndTimeHour, aInitialCalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    pData.InitialCalibConditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                pData.InitialCalibConditions.TemperatureC = aInitialCalibTemperatureDegC;
                pData.InitialCalibConditions.InletPressureBar = aInitialCalibPressureBar;
                pData.InitialCalibConditions.DiffPressureBar = aInitialCalibDiffPressureBar;
                // Any nonzero byte means a real gas calibration.
                if (aInitialCalibRealGasCalib == 0) pData.InitialCalibConditions.IsRealGasCalib = false;
                else pData.InitialCalibConditions.IsRealGasCalib = true;
                pData.InitialCalibConditions.AccuracyPercentOfSetpoint = aInitialCalibAccuracyPercentOfSetpoint;
                pData.InitialCalibConditions.AccuracyPercentOfFullscale = aInitialCalibAccuracyPercentOfFullscale;
                StringBuilder aRecalibCompanyString = new StringBuilder(256);
                StringBuilder aRecalibOperatorString = new StringBuilder(256);
                UInt16 aRecalibDateAndTimeYear;
                Byte aRecalibDateAndTimeMonth;
                Byte aRecalibDateAndTimeDay;
                Byte aRecalibDateAndTimeHour;
                Byte aRecalibDateAndTimeMinute;
                Single aRecalibTemperatureDegC;
                Single aRecalibPressureBar;
                Single aRecalibDiffPressureBar;
                Byte aRecalibRealGasCalib;
                Single aRecalibAccuracyPercentOfSetpoint;
                Single aRecalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetFlashCalibInfoRecalibration(_Connection.PortHandle, _SlaveAddr, aFlashLocation, aRecalibCompanyString, 256, aRecalibOperatorString, 256, out aRecalibDateAndTimeYear, out aRecalibDateAndTimeMonth, out aRecalibDateAndTimeDay, out aRecalibDateAndTimeHour, out aRecalibDateAndTimeMinute, out aRecalibTemperatureDegC, out aRecalibPressureBar, out aRecalibDiffPressureBar, out aRecalibRealGasCalib, out aRecalibAccuracyPercentOfSetpoint, out aRecalibAccuracyPercentOfFullscale));
                pData.RecalibrationConditions.Company = aRecalibCompanyString.ToString();
                pData.RecalibrationConditions.Operator = aRecalibOperatorString.ToString();
                try {
                    // This uses the same DateTime.MinValue fallback as the initial calibration
                    // date.
                    pData.RecalibrationConditions.DateAndTime = new DateTime(aRecalibDateAndTimeYear, aRecalibDateAndTimeMonth, aRecalibDateAndTimeDay, aRecalibDateAndTimeHour, aRecalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    pData.RecalibrationConditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                pData.RecalibrationConditions.TemperatureC = aRecalibTemperatureDegC;
                pData.RecalibrationConditions.InletPressureBar = aRecalibPressureBar;
                pData.RecalibrationConditions.DiffPressureBar = aRecalibDiffPressureBar;
                if (aRecalibRealGasCalib == 0) pData.RecalibrationConditions.IsRealGasCalib = false;
                else pData.RecalibrationConditions.IsRealGasCalib = true;
                pData.RecalibrationConditions.AccuracyPercentOfSetpoint = aRecalibAccuracyPercentOfSetpoint;
                pData.RecalibrationConditions.AccuracyPercentOfFullscale = aRecalibAccuracyPercentOfFullscale;
            } else {
                // These are placeholders with empty company and operator and DateTime.MinValue, so
                // both condition sets are always filled.
                pData.InitialCalibConditions = new CalibConditions("", "", new DateTime(DateTime.MinValue.Ticks), 0, 0, 0, true, 0, 0);
                pData.RecalibrationConditions = new CalibConditions("", "", new DateTime(DateTime.MinValue.Ticks), 0, 0, 0, true, 0, 0);
            }

            // The thermal conductivity reference of a flash location is read only for a valid
            // calibration on firmware newer than 1.40. Otherwise 0 is stored.
            if (pData.CalibValid && IsFirmwareOnDeviceNewerThan(1, 40)) {
                UInt16 aThermalConductivityRef;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetFlashCalibInfoThermalConductReference(_Connection.PortHandle, _SlaveAddr, aFlashLocation, out aThermalConductivityRef));
                pData.ThermalConductReference = aThermalConductivityRef;
            } else {
                pData.ThermalConductReference = 0;
            }

            return pData;
        }

        /// <summary>
        /// Returns the current Calibration Info.
        /// This method reads out the copied calibration info field inside the SFC device
        /// memory. It returns a structure with the info.
        /// </summary>
        /// <returns>Struct with current calibration info</returns>
        public CalibInfo GetCurrentCalibInfo() {
            CalibInfo pData = new CalibInfo();
            StringBuilder aMediumDescriptionString = new StringBuilder(256);
            UInt32 pMediumId;
            SByte pMediumUnitPrefix;
            Byte pMediumUnit;
            Byte pMediumUnitTimebase;
            Single pFullscaleFlow;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentCalibInfo(_Connection.PortHandle, _SlaveAddr, aMediumDescriptionString, 256, out pMediumId, out pMediumUnitPrefix, out pMediumUnit, out pMediumUnitTimebase, out pFullscaleFlow));
            // The current calibration has no flash slot, so -1 is used, and it is always reported
            // as valid.
            pData.FlashLocation = -1;
            pData.CalibValid = true;
            pData.MediumDescription = aMediumDescriptionString.ToString();
            pData.MediumId = pMediumId;
            pData.MediumUnit = new MediumUnit((UnitPrefix)pMediumUnitPrefix, (Unit)pMediumUnit, (UnitTimebase)pMediumUnitTimebase);
            pData.FullscaleFlow = pFullscaleFlow;

            // Unlike GetFlashCalibInfo, there is no validity check here; only the firmware must be
            // newer than 1.02.
            if (IsFirmwareOnDeviceNewerThan(1, 2)) {
                StringBuilder aInitialCalibCompanyString = new StringBuilder(256);
                StringBuilder aInitialCalibOperatorString = new StringBuilder(256);
                UInt16 aInitialCalibDateAndTimeYear;
                Byte aInitialCalibDateAndTimeMonth;
                Byte aInitialCalibDateAndTimeDay;
                Byte aInitialCalibDateAndTimeHour;
                Byte aInitialCalibDateAndTimeMinute;
                Single aInitialCalibTemperatureDegC;
                Single aInitialCalibPressureBar;
                Single aInitialCalibDiffPressureBar;
                Byte aInitialCalibRealGasCalib;
                Single aInitialCalibAccuracyPercentOfSetpoint;
                Single aInitialCalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentCalibInfoInitialCalib(_Connection.PortHandle, _SlaveAddr, aInitialCalibCompanyString, 256, aInitialCalibOperatorString, 256, out aInitialCalibDateAndTimeYear, out aInitialCalibDateAndTimeMonth, out aInitialCalibDateAndTimeDay, out aInitialCalibDateAndTimeHour, out aInitialCalibDateAndTimeMinute, out aInitialCalibTemperatureDegC, out aInitialCalibPressureBar, out aInitialCalibDiffPressureBar, out aInitialCalibRealGasCalib, out aInitialCalibAccuracyPercentOfSetpoint, out aInitialCalibAccuracyPercentOfFullscale));
                pData.InitialCalibConditions.Company = aInitialCalibCompanyString.ToString();
                pData.InitialCalibConditions.Operator = aInitialCalibOperatorString.ToString();
                try {
                    // An impossible date from the device is stored as DateTime.MinValue.
                    pData.InitialCalibConditions.DateAndTime = new DateTime(aInitialCalibDateAndTimeYear, aInitialCalibDateAndTimeMonth, aInitialCalibDateAndTimeDay, aInitialCalibDateAndTimeHour, aInitialCalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    pData.InitialCalibConditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                pData.InitialCalibConditions.TemperatureC = aInitialCalibTemperatureDegC;
                pData.InitialCalibConditions.InletPressureBar = aInitialCalibPressureBar;
                pData.InitialCalibConditions.DiffPressureBar = aInitialCalibDiffPressureBar;
                if (aInitialCalibRealGasCalib == 0) pData.InitialCalibConditions.IsRealGasCalib = false;
                else pData.InitialCalibConditions.IsRealGasCalib = true;
                pData.InitialCalibConditions.AccuracyPercentOfSetpoint = aInitialCalibAccuracyPercentOfSetpoint;
                pData.InitialCalibConditions.AccuracyPercentOfFullscale = aInitialCalibAccuracyPercentOfFullscale;
                StringBuilder aRecalibCompanyString = new StringBuilder(256);
                StringBuilder aRecalibOperatorString = new StringBuilder(256);
                UInt16 aRecalibDateAndTimeYear;
                Byte aRecalibDateAndTimeMonth;
                Byte aRecalibDateAndTimeDay;
                Byte aRecalibDateAndTimeHour;
                Byte aRecalibDateAndTimeMinute;
                Single aRecalibTemperatureDegC;
                Single aRecalibPressureBar;
                Single aRecalibDiffPressureBar;
                Byte aRecalibRealGasCalib;
                Single aRecalibAccuracyPercentOfSetpoint;
                Single aRecalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentCalibInfoRecalibration(_Connection.PortHandle, _SlaveAddr, aRecalibCompanyString, 256, aRecalibOperatorString, 256, out aRecalibDateAndTimeYear, out aRecalibDateAndTimeMonth, out aRecalibDateAndTimeDay, out aRecalibDateAndTimeHour, out aRecalibDateAndTimeMinute, out aRecalibTemperatureDegC, out aRecalibPressureBar, out aRecalibDiffPressureBar, out aRecalibRealGasCalib, out aRecalibAccuracyPercentOfSetpoint, out aRecalibAccuracyPercentOfFullscale));
                pData.RecalibrationConditions.Company = aRecalibCompanyString.ToString();
                pData.RecalibrationConditions.Operator = aRecalibOperatorString.ToString();
                try {
                    // This uses the same DateTime.MinValue fallback as the initial calibration
                    // date.
                    pData.RecalibrationConditions.DateAndTime = new DateTime(aRecalibDateAndTimeYear, aRecalibDateAndTimeMonth, aRecalibDateAndTimeDay, aRecalibDateAndTimeHour, aRecalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    pData.RecalibrationConditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                pData.RecalibrationConditions.TemperatureC = aRecalibTemperatureDegC;
                pData.RecalibrationConditions.InletPressureBar = aRecalibPressureBar;
                pData.RecalibrationConditions.DiffPressureBar = aRecalibDiffPressureBar;
                if (aRecalibRealGasCalib == 0) pData.RecalibrationConditions.IsRealGasCalib = false;
                else pData.RecalibrationConditions.IsRealGasCalib = true;
                pData.RecalibrationConditions.AccuracyPercentOfSetpoint = aRecalibAccuracyPercentOfSetpoint;
                pData.RecalibrationConditions.AccuracyPercentOfFullscale = aRecalibAccuracyPercentOfFullscale;
            } else {
                pData.InitialCalibConditions = new CalibConditions("", "", new DateTime(DateTime.MinValue.Ticks), 0, 0, 0, true, 0, 0);
                pData.RecalibrationConditions = new CalibConditions("", "", new DateTime(DateTime.MinValue.Ticks), 0, 0, 0, true, 0, 0);
            }

            // The threshold here is newer than 1.46, not newer than 1.40 as for a flash location.
            if (IsFirmwareOnDeviceNewerThan(1, 46)) {
                UInt16 aThermalConductivityRef;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentCalibInfoThermalConductReference(_Connection.PortHandle, _SlaveAddr, out aThermalConductivityRef));
                pData.ThermalConductReference = aThermalConductivityRef;
            } else {
                pData.ThermalConductReference = 0;
            }

            return pData;
        }

        /// <summary>
        /// Save the calibration data of a selected sensor calibration info field (starting position in sensor calibration file) to a selected flash location
        /// </summary>
        /// <param name="aSensorCalibrationField">Stream position in sensor calibration info file</param>
        /// <param name="aFlashLocation">Flash location to save sensor calibration info to</param>
        public void SaveCalibration(UInt32 aSensorCalibrationField, UInt32 aFlashLocation) {
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SaveCalibration(_Connection.PortHandle, _SlaveAddr, aSensorCalibrationField, aFlashLocation));
        }

        /// <summary>
        /// Load calibration data from a selected flash location to current EEPROM calibration Info
        /// </summary>
        /// <param name="aFlashLocation">Flash location to load calibration Info from</param>
        public void LoadCalibration(UInt32 aFlashLocation) {
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.LoadCalibration(_Connection.PortHandle, _SlaveAddr, aFlashLocation, 0));
        }

        /// <summary>
        /// Load calibration data from a selected flash location to current EEPROM calibration Info and select it as active calibration
        /// </summary>
        /// <param name="aFlashLocation">Flash location to copy calibration Info from</param>
        public void LoadAndSelectCalibration(UInt32 aFlashLocation) {
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.LoadAndSelectCalibration(_Connection.PortHandle, _SlaveAddr, aFlashLocation));
        }

        /// <summary>
        /// Function to read out values from selected memory area (8-Bit values)
        /// </summary>
        /// <param name="aMemoryDevice">Specifies the memory regions to access</param>
        /// <param name="aStartAdr">Start address inside the selected memory region</param>
        /// <param name="aNumberOfBytes">Number of bytes to read</param>
        /// <returns>8-Bit values read out from the selected device</returns>
        protected Byte[] ReadMemory8(MemoryDevice aMemoryDevice, UInt32 aStartAdr, UInt32 aNumberOfBytes) {
            // The array is sized to the request before the call and filled by the driver. A
            // request of 0 bytes gives an empty array.
            Byte[] value = new Byte[aNumberOfBytes];
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.MemReadData8(_Connection.PortHandle, _SlaveAddr, (Byte)aMemoryDevice, aStartAdr, aNumberOfBytes, value));
            return value;
        }

        /// <summary>
        /// Function to read out values from selected memory area (16-Bit values)
        /// </summary>
        /// <param name="aMemoryDevice">Specifies the memory regions to access</param>
        /// <param name="aStartAdr">Start address inside the selected memory region</param>
        /// <param name="aNumberOfWords">The Number of words to read</param>
        /// <returns>16-Bit values read out from the selected device</returns>
        protected UInt16[] ReadMemory16(MemoryDevice aMemoryDevice, UInt32 aStartAdr, UInt32 aNumberOfWords) {
            // The array is sized in words, so 3 words fill a UInt16[3].
            UInt16[] value = new UInt16[aNumberOfWords];
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.MemReadData16(_Connection.PortHandle, _SlaveAddr, (Byte)aMemoryDevice, aStartAdr, aNumberOfWords, value));
            return value;
        }

        /// <summary>
        /// Function for writing values 8-Bit values into a selected memory area
        /// </summary>
        /// <param name="aMemoryDevice">Specifies the memory regions to access</param>
        /// <param name="aStartAdr">Start address inside the selected memory region</param>
        /// <param name="aNumberOfBytes">Number of bytes to write (equal to array-length)</param>
        /// <param name="aWriteData">8-Bit values to write to device</param>
        protected void WriteMemory8(MemoryDevice aMemoryDevice, UInt32 aStartAdr, UInt32 aNumberOfBytes, Byte[] aWriteData) {
            // The count is passed separately from the array and is not checked against its length
            // here. WriteCalibrationDataToFlash keeps it at most aCalibData.Length.
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.MemWriteData8(_Connection.PortHandle, _SlaveAddr, (Byte)aMemoryDevice, aStartAdr, aNumberOfBytes, aWriteData));
        }

        /// <summary>
        /// Function for writing values 16-Bit values into a selected memory area
        /// </summary>
        /// <param name="aMemoryDevice">Specifies the memory regions to access</param>
        /// <param name="aStartAdr">Start address inside the selected memory region</param>
        /// <param name="aNumberOfWords">Number of words to write. This value have to fit to the array length!</param>
        /// <param name="aWriteData">16-Bit values to write to device</param>
        protected void WriteMemory16(MemoryDevice aMemoryDevice, UInt32 aStartAdr, UInt32 aNumberOfWords, UInt16[] aWriteData) {
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.MemWriteData16(_Connection.PortHandle, _SlaveAddr, (Byte)aMemoryDevice, aStartAdr, aNumberOfWords, aWriteData));
        }

        /// <summary>
        /// Function to clear memory (selected range) of a selected device
        /// </summary>
        /// <param name="aMemoryDevice">Specifies the memory regions to access</param>
        /// <param name="aStartAdr">Start address inside the selected memory region</param>
        /// <param name="aStopAdr">Last address inside the selected memory region</param>
        /// <param name="aTimeoutMs">Clearing timeout in [ms]</param>
        protected void ClearMemory(MemoryDevice aMemoryDevice, UInt32 aStartAdr, UInt32 aStopAdr, UInt32 aTimeoutMs) {
            // aStopAdr is the last address cleared, so a range from A to A+16383 covers 16384
            // bytes.
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.MemClearData(_Connection.PortHandle, _SlaveAddr, (Byte)aMemoryDevice, aStartAdr, aStopAdr, aTimeoutMs));
        }

        /// <summary>
        /// This method deletes the calibration data on the selected flash location
        /// Be careful that you have done a backup of the calibration data and that you
        /// really want to delete this data !
        /// Very important: The flash memory supports only a limited number of write cycles !
        /// </summary>
        /// <param name="aDestinationFlashLocation">flash location</param>
        public void DeleteCalibrationDataOnFlash(int aDestinationFlashLocation) {
            // Each flash location is a 16384-byte slot, and the slots start after the first two.
            // Location 0 starts at 32768 and location 1 at 49152. The checked addition throws
            // OverflowException instead of wrapping if the last address passes UInt32.MaxValue.
            UInt32 pStartAddress = (UInt32)((aDestinationFlashLocation + 2) * 16384);
            // This clears the whole 16384-byte slot and allows the clear up to 1000 ms.
            ClearMemory(MemoryDevice.Flash, pStartAddress, checked(pStartAddress + 16383), 1000);
        }

        /// <summary>
        /// This method deletes the calibration data on the selected flash location
        /// without making any calibration copy
        /// Be careful that you have done a backup of the calibration data and that you
        /// really want to delete this data !
        /// Very important: The flash memory supports only a limited number of write cycles !
        /// </summary>
        /// <param name="aDestinationFlashLocation">flash location</param>
        public void DeleteCalibrationDataOnFlashWithoutBackup(int aDestinationFlashLocation) {
            UInt32 pStartAddress = (UInt32)((aDestinationFlashLocation + 2) * 16384);
            // This clears only the first 8192 bytes of the slot, half of what
            // DeleteCalibrationDataOnFlash clears.
            ClearMemory(MemoryDevice.Flash, pStartAddress, checked(pStartAddress + 8191), 1000);
        }

        /// <summary>
        /// This method writes the specified calibration data to the selected flash location
        /// Be careful that you have done a backup of the calibration data and that you
        /// really want to delete this data!
        /// Very important: The flash memory supports only a limited number of write cycles!
        /// </summary>
        /// <param name="aDestinationFlashLocation">flash location</param>
        /// <param name="aCalibData">calibration data</param>
        public void WriteCalibrationDataToFlash(int aDestinationFlashLocation, Byte[] aCalibData) {
            // The slot address is the same as in DeleteCalibrationDataOnFlash.
            UInt32 pStartAddress = (UInt32)((aDestinationFlashLocation + 2) * 16384);
            // The whole slot is cleared before writing, because flash bytes must be erased before
            // they can be programmed anew. Shorter data leaves the rest of the slot cleared.
            DeleteCalibrationDataOnFlash(aDestinationFlashLocation);
            // Data longer than 16384 bytes is cut at the slot size.
            WriteMemory8(MemoryDevice.Flash, pStartAddress, (UInt32)Math.Min(aCalibData.Length, 16384), aCalibData);
        }

        /// <summary>
        /// This method reads the specified calibration data from the selected flash location
        /// </summary>
        /// <param name="aDestinationFlashLocation">flash location</param>
        /// <returns>calibration data</returns>
        public Byte[] ReadCalibrationDataFromFlash(int aDestinationFlashLocation) {
            UInt32 pStartAddress = (UInt32)((aDestinationFlashLocation + 2) * 16384);
            // This always reads the full 16384-byte slot, whatever length was written.
            return ReadMemory8(MemoryDevice.Flash, pStartAddress, 16384);
        }

        /// <summary>
        /// Set the setpoint value
        /// </summary>
        /// <param name="aSetpoint">Setpoint value</param>
        /// <param name="aSetpointScaling">data scaling</param>
        public void SetSetpoint(float aSetpoint, DataScaling aSetpointScaling) {
            // This is the same scaling check as in ReadMeasuredValue.
            switch (aSetpointScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aSetpointScaling);
            }
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetSetpoint(_Connection.PortHandle, _SlaveAddr, aSetpoint, (Byte)aSetpointScaling));
        }

        /// <summary>
        /// Get the current setpoint origin value (via serial interface)
        /// </summary>
        /// <param name="aSetpointScaling">data scaling</param>
        /// <returns>setpoint origin value</returns>
        public float GetSetpoint(DataScaling aSetpointScaling) {
            // This is the same scaling check as in ReadMeasuredValue.
            switch (aSetpointScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aSetpointScaling);
            }
            float aSetpoint;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSetpoint(_Connection.PortHandle, _SlaveAddr, out aSetpoint, (Byte)aSetpointScaling));
            return aSetpoint;
        }

        /// <summary>
        /// Set a setpoint value and get the resulting measured value
        /// </summary>
        /// <param name="aSetpoint">Setpoint value</param>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <returns>measured value</returns>
        public float SetSetpointAndReadMeasuredValue(float aSetpoint, DataScaling aDataScaling) {
            // This is the same scaling check as in ReadMeasuredValue.
            switch (aDataScaling) {
                case DataScaling.Normalized: break;
                case DataScaling.Physical: break;
                case DataScaling.UserDefined:
                    CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                    break;
                default:
                    throw new Exception("Enum value not handled: " + aDataScaling);
            }
            float aMeasuredFlow;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetSetpointAndReadMeasuredValue(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, aSetpoint, out aMeasuredFlow));
            return aMeasuredFlow;
        }

        /// <summary>
        /// Set a setpoint value and get the resulting measured values of both flow sensors 
        /// </summary>
        /// <param name="aSetpoint">Setpoint value</param>
        /// <param name="aDataScaling">Data scaling (normalized / physical)</param>
        /// <param name="aMeasuredFlow1">Measured value of first Flow</param>
        /// <param name="aMeasuredFlow2">Measured value of second Flow</param>
        public void SetSetpointAndReadMeasuredValues2Sensors(float aSetpoint, DataScaling aDataScaling, out float aMeasuredFlow1, out float aMeasuredFlow2) {
            // Firmware 1.46 or later is required. Unlike SetSetpointAndReadMeasuredValue, there is
            // no scaling check.
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 46);
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetSetpointAndReadMeasuredValues2Sensors(_Connection.PortHandle, _SlaveAddr, (Byte)aDataScaling, aSetpoint, out aMeasuredFlow1, out aMeasuredFlow2));
        }

        /// <summary>
        /// Write to the user memory of the SFC. The user memory can be used to store custom data.
        /// </summary>
        /// <param name="aStartAddress">The start address of the user memory</param>
        /// <param name="aWriteSize">The number of bytes to write</param>
        /// <param name="aWriteData">The bytes to write</param>
        public void WriteUserMemory(Byte aStartAddress, Byte aWriteSize, Byte[] aWriteData) {
            // Only a too short array is rejected. A longer array is accepted, and the driver gets
            // aWriteSize as the count.
            if (aWriteData.Length < aWriteSize) throw new Exception("The given data array is too small.");
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.WriteUserMemory(_Connection.PortHandle, _SlaveAddr, aStartAddress, aWriteSize, aWriteData));
        }

        /// <summary>
        /// Read from the user memory of the SFC. The user memory can be used to store custom data.
        /// </summary>
        /// <param name="aStartAddress">start address</param>
        /// <param name="aReadSize">Number of bytes to read</param>
        /// <returns>Bytes read from the device</returns>
        public Byte[] ReadUserMemory(Byte aStartAddress, Byte aReadSize) {
            // The size is a byte, so one call reads at most 255 bytes.
            Byte[] aReadData = new Byte[aReadSize];
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ReadUserMemory(_Connection.PortHandle, _SlaveAddr, aStartAddress, aReadSize, aReadData));
            return aReadData;
        }

        /// <summary>
        /// Get the MCB data from memory with the thermal conductivity reference value. 
        /// Please note that this value is stored in microcontroller memory area. 
        /// This function could be used if the thermal conductivity compensation.
        /// Warning: This value will overwritten within the device calibration process.
        /// </summary>
        /// <returns>returns the raw reference value of the thermal conductivity reference</returns>
        public UInt16 GetMCBDataThermalConductReference() {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 41);
            UInt16 pThermalConductReferenceValue;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataThermalConductReference(_Connection.PortHandle, _SlaveAddr, out pThermalConductReferenceValue));
            return pThermalConductReferenceValue;
        }

        /// <summary>
        /// Get the raw flow signal from first sensor.
        ///
        /// This value is a scaled signal from 0..2^16 without physical units.
        /// The fullscale range of the flow is accessible with the property FullscaleFlow 
        /// from calibration info (like also the correct physical or normalised unit).
        /// Please use the flow property whenever possible, only if you need this raw signal
        /// please use this function.
        /// </summary>
        /// <returns>returns the raw value of the flow</returns>
        public UInt16 GetRawFlow() {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 43);
            UInt16 pValue;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetRawFlow(_Connection.PortHandle, _SlaveAddr, out pValue));
            return pValue;
        }

        /// <summary>
        /// Get the raw flow signal of one flow sensor.
        ///
        /// This value is a scaled signal from 0..2^16 without physical units.
        /// The fullscale range of the flow is accessible with the property FullscaleFlow 
        /// from calibration info (like also the correct physical or normalised unit).
        /// Please use the flow property whenever possible, only if you need this raw signal
        /// please use this function.
        /// </summary>
        /// <param name="aFlowSensor">Flow Sensor</param>
        /// <returns>returns the raw value of the flow</returns>
        public UInt16 GetRawFlow(FlowSensor aFlowSensor) {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 63);
            UInt16 pValue;
            // The FlowSensor overloads need firmware 1.63, and the adapter takes the connection
            // object here, not PortHandle.
            SFC5xxxDriverDllAdapter.GetRawFlow(_Connection, _SlaveAddr, (Byte)aFlowSensor, out pValue);
            return pValue;
        }

        /// <summary>
        /// Get the raw thermal conductivity signal (with enabled temperature compensation) of the calorimetric sensor.
        ///
        /// This value is a scaled signal from 0..2^16 without units..
        /// The correct physical or normalised unit is accessible with the property McbMediumUnit.
        /// Please use the property ThermalConductivity whenever possible, only if you need this raw signal
        /// please use this function.
        /// </summary>
        /// <param name="aUseTempComp">Enabled temperature compensation</param>
        /// <returns>returns the raw value of the thermal conductivity</returns>
        public UInt16 GetRawThermalConductivity(bool aUseTempComp = false) {
            UInt16 value;
            // true is sent as 1 and false as 0.
            Byte aUseTempCompByte = (Byte)(aUseTempComp ? 1 : 0);

            // Temperature compensation needs firmware 1.56; without it, 1.43 is enough.
            if (aUseTempComp) CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
            else CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 43);

            SFC5xxxDriverDllAdapter.GetRawThermalConductivity(_Connection, _SlaveAddr, out value, aUseTempCompByte);
            return value;
        }

        /// <summary>
        /// Get the raw thermal conductivity signal (with enabled temperature compensation) of the calorimetric sensor.
        ///
        /// This value is a scaled signal from 0..2^16 without units..
        /// The correct physical or normalised unit is accessible with the property McbMediumUnit.
        /// Please use the property ThermalConductivity whenever possible, only if you need this raw signal
        /// please use this function.
        /// </summary>
        /// <param name="aUseTempComp">Enabled temperature compensation</param>
        /// <param name="aFlowSensor">Flow Sensor</param>
        /// <returns>returns the raw value of the thermal conductivity</returns>
        public UInt16 GetRawThermalConductivity(bool aUseTempComp, FlowSensor aFlowSensor) {
            UInt16 value;
            Byte aUseTempCompByte = (Byte)(aUseTempComp ? 1 : 0);

            // Firmware 1.63 is required for either value of aUseTempComp.
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 63);
            // The argument order differs from the one-argument overload: the flag and the sensor
            // come before the out value.
            SFC5xxxDriverDllAdapter.GetRawThermalConductivity(_Connection, _SlaveAddr, aUseTempCompByte, (Byte)aFlowSensor, out value);
            return value;
        }

        /// <summary>
        /// Get the raw thermal conductivity signal (with enabled temperature compensation) of the calorimetric sensor with closed valve.
        ///
        /// This value is a scaled signal from 0..2^16 without units..
        /// The correct physical or normalised unit is accessible with the property McbMediumUnit.
        /// Be careful: This is the method for reading the Reference value and this value will 
        /// updated during the reference calibration. Do not use this signal for the normal
        /// thermal conductivity measurements at open valve state.
        /// </summary>
        /// <param name="aUseTempComp">Enabled temperature compensation</param>
        /// <returns>returns the raw value of the thermal conductivity</returns>
        public UInt16 GetRawThermalConductivityWithClosedValve(bool aUseTempComp = false) {
            UInt16 value;
            Byte aUseTempCompByte = (Byte)(aUseTempComp ? 1 : 0);

            // Temperature compensation needs firmware 1.56; without it, 1.43 is enough.
            if (aUseTempComp) CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
            else CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 43);

            SFC5xxxDriverDllAdapter.GetRawThermalConductivityWithClosedValve(_Connection, _SlaveAddr, out value, aUseTempCompByte);
            return value;
        }

        /// <summary>
        /// Get the raw thermal conductivity signal (with enabled temperature compensation) of the calorimetric sensor with with closed valve.
        ///
        /// This value is a scaled signal from 0..2^16 without units..
        /// The correct physical or normalised unit is accessible with the property McbMediumUnit.
        /// Be careful: This is the method for reading the Reference value and this value will 
        /// updated during the reference calibration. Do not use this signal for the normal
        /// thermal conductivity measurements at open valve state.
        /// </summary>
        /// <param name="aUseTempComp">Enabled temperature compensation</param>
        /// <param name="aFlowSensor">Flow Sensor</param>
        /// <returns>returns the raw value of the thermal conductivity</returns>
        public UInt16 GetRawThermalConductivityWithClosedValve(bool aUseTempComp, FlowSensor aFlowSensor) {
            UInt16 value;
            Byte aUseTempCompByte = (Byte)(aUseTempComp ? 1 : 0);

            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 63);
            // As in GetRawThermalConductivity, the flag and the sensor come before the out value
            // here.
            SFC5xxxDriverDllAdapter.GetRawThermalConductivityWithClosedValve(_Connection, _SlaveAddr, aUseTempCompByte, (Byte)aFlowSensor, out value);
            return value;
        }

        /// <summary>
        /// Value of the current temperature inside the sensor.
        /// </summary>
        /// <returns>returns the sensor temperature</returns>
        public float GetSensorTemperatureInCelsius() {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 43);
            float value;
            SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSensorTemperatureInCelsius(_Connection.PortHandle, _SlaveAddr, out value));
            return value;
        }

        /// <summary>
        /// Value of the current temperature inside the sensor.
        /// </summary>
        /// <param name="aFlowSensor">Flow Sensor</param>
        /// <returns>returns the sensor temperature</returns>
        public float GetSensorTemperatureInCelsius(FlowSensor aFlowSensor) {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 63);
            float value;
            SFC5xxxDriverDllAdapter.GetSensorTemperatureInCelsius(_Connection, _SlaveAddr, (Byte)aFlowSensor, out value);
            return value;
        }

        /// <summary>
        /// Function for the thermal conductivity reference calibration.
        /// This procedure will stabilize the sensor signal, closes the valve and waits until the signal is also stable without any flow.
        /// The raw signal is written in the MCB data memory region into the thermal conductivity reference and 
        /// the current temperature is stored in the temperature reference. 
        ///
        /// This calibration sequence will overwrite the thermal conductivity calibration values in the MCB memory area.
        ///
        /// Be ware: Close the inlet / outlet valves with your external valves or use aForceCloseValve.
        /// </summary>
        /// <param name="aForceCloseValve">Forces the device to close the valve</param>
        /// <param name="aRawReferenceValue">Raw Reference Value</param>
        /// <param name="aReferenceTemperature">Reference Temperature</param>
        public void McbThermalConductivityReferenceCalibration(Boolean aForceCloseValve, out UInt16 aRawReferenceValue, out Single aReferenceTemperature) {
            Byte aForceCloseValveByte = (Byte)(aForceCloseValve ? 1 : 0);
            // The device closes the valve itself only when aForceCloseValve is true.
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
            SFC5xxxDriverDllAdapter.MCBThermalConductConfigRefCalib(_Connection, _SlaveAddr, aForceCloseValveByte, out aRawReferenceValue, out aReferenceTemperature);
        }

        /// <summary>
        /// Function to restore a calibration backup to the given location.
        /// </summary>
        /// <param name="flashLocation">flash location</param>
        public void RestoreCalibrationBackup(UInt32 flashLocation) {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 62);
            SFC5xxxDriverDllAdapter.RestoreCalibrationBackup(_Connection, _SlaveAddr, flashLocation);
        }

        /// <summary>
        /// Function to check if a backup is available for a given flash location.
        /// </summary>
        /// <param name="flashLocation">flash location</param>
        /// <returns>backup state of the flash location</returns>
        public CalibrationBackupSate GetCalibrationBackupState(UInt32 flashLocation) {
            CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 62);
            Byte returnValue;
            SFC5xxxDriverDllAdapter.GetCalibrationBackupState(_Connection, _SlaveAddr, flashLocation, out returnValue);
            // 1 and 2 map to their states. 0 and any unknown value count as no backup.
            switch (returnValue) {
                case 1:
                    return CalibrationBackupSate.BackupAvailable;

                case 2:
                    return CalibrationBackupSate.EmptyBackupAvailable;

                default:
                    return CalibrationBackupSate.NoBackupAvailable;

            }
        }

        /// <summary>
        /// Signal buffer channel configuration
        /// </summary>
        public SignalType[] SignalBufferChannelConfiguration {
            get {
                Byte pSlowdownFactor, pNumberOfChannels, pWritePos;
                // The channel count comes from the buffer configuration, and each channel's signal
                // type is then read in its own call, starting at index 0.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSignalBufferConfiguration(_Connection.PortHandle, _SlaveAddr, out pSlowdownFactor, out pNumberOfChannels, out pWritePos));
                Byte[] value = new Byte[pNumberOfChannels];
                SignalType[] pChannels = new SignalType[pNumberOfChannels];
                for (int i = 0; i < pNumberOfChannels; i++) {
                    // i stays below a byte-sized count, so Convert.ToByte never overflows.
                    SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSignalBufferChannelConfig(_Connection.PortHandle, _SlaveAddr, Convert.ToByte(i), out value[i]));
                    // The raw code is cast without a check, so an unknown code gives an undefined
                    // SignalType value.
                    pChannels[i] = (SignalType)value[i];
                }
                return pChannels;
            }
        }

        /// <summary>
        /// In this buffer the actual flow measurements are saved with the configured rate MelmevanShdlcSfc5xxxx.Capability_MandatoryOutputSlowDownFactor
        /// So a wrong value for setpoint won't ever get into this buffer.
        /// Default value of this property is 0.
        /// </summary>
        public Byte SignalBufferSlowdownFactor {
            get {
                Byte pSlowDown, pDummy1, pDummy2;
                // Only the slowdown factor is used from this call.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSignalBufferConfiguration(_Connection.PortHandle, _SlaveAddr, out pSlowDown, out pDummy1, out pDummy2));
                return pSlowDown;
            }
            set {
                // Writing the configuration also resets the signal buffer, which ClearSignalBuffer
                // relies on.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetSignalBufferConfiguration(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Number of flash locations
        /// </summary>
        public Int32 NumberOfFlashLocations {
            get {
                UInt32 pNumberOfFlashLocations;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetNumberOfFlashLocations(_Connection.PortHandle, _SlaveAddr, out pNumberOfFlashLocations));
                // Convert.ToInt32 throws OverflowException for a count above Int32.MaxValue.
                return Convert.ToInt32(pNumberOfFlashLocations);
            }
        }

        /// <summary>
        /// get/set active calibration by flash location
        /// </summary>
        public Int32 ActiveCalibration {
            get {
                Int32 pFlashLocation;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSelectedCalibration(_Connection.PortHandle, _SlaveAddr, out pFlashLocation));
                return pFlashLocation;
            }
            set {
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SelectCalibration(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Get/Set method to basic configuration about the setpoint handling
        /// </summary>
        public SetpointDigitalConfig SetpointDigitalConfiguration {
            get {
                Byte pSetpointPersist;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSetpointDigitalConfiguration(_Connection.PortHandle, _SlaveAddr, out pSetpointPersist));
                SetpointDigitalConfig value;
                // Any nonzero byte means the setpoint persists.
                value.SetpointPersist = (pSetpointPersist == 0) ? false : true;
                return value;
            }
            set {
                Byte aSetpointPersist = (Byte)(value.SetpointPersist ? 1 : 0);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ConfigureSetpointDigital(_Connection.PortHandle, _SlaveAddr, aSetpointPersist));
            }
        }

        /// <summary>
        /// Method to configure the setpoint generator
        ///
        /// The mode set here can be activated using the Property SetpointInputSource.
        /// </summary>
        public SetpointGeneratorConfig SetpointGeneratorConfiguration {
            get {
                Byte aModeTmp;
                float pSetpointLow, pSetpointHigh, pSetpointLowFt, pSetpointHighFt;
                UInt32 pHighTimeMs, pLowTimeMs;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSetpointGeneratorConfiguration(_Connection.PortHandle, _SlaveAddr, out aModeTmp, out pSetpointLow, out pSetpointHigh, out pHighTimeMs, out pLowTimeMs));
                // The first call reports the mode. SineHighPeriodRes needs a second call because
                // its values come as floats.
                switch ((SetpointGeneratorWaveform)aModeTmp) {
                    case SetpointGeneratorWaveform.DC:
                    case SetpointGeneratorWaveform.Square:
                    case SetpointGeneratorWaveform.Sine:
                    case SetpointGeneratorWaveform.SawTooth:
                    case SetpointGeneratorWaveform.Triangle:
                        // The times come as whole milliseconds and are widened to float.
                        return new SetpointGeneratorConfig((SetpointGeneratorWaveform)aModeTmp, pSetpointLow, pSetpointHigh, Convert.ToSingle(pHighTimeMs), Convert.ToSingle(pLowTimeMs));
                    case SetpointGeneratorWaveform.SineHighPeriodRes:
                        // pSetpointLow and pSetpointHigh are reused here to receive the high and
                        // low times. The mode from this second call replaces the first one.
                        SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSetpointGeneratorConfigurationFt(_Connection.PortHandle, _SlaveAddr, out aModeTmp, out pSetpointLowFt, out pSetpointHighFt, out pSetpointLow, out pSetpointHigh));
                        return new SetpointGeneratorConfig((SetpointGeneratorWaveform)aModeTmp, pSetpointLowFt, pSetpointHighFt, pSetpointLow, pSetpointHigh);
                    default:
                        // A mode byte outside the known waveforms throws instead of returning an
                        // undefined enum value.
                        throw new Exception("SFC5xxxDevice.SetpointGeneratorConfiguration: property not ready for this waveform type.");
                }
            }
            set {
                switch (value.Waveform) {
                    case SetpointGeneratorWaveform.DC:
                    case SetpointGeneratorWaveform.Square:
                    case SetpointGeneratorWaveform.Sine:
                    case SetpointGeneratorWaveform.SawTooth:
                    case SetpointGeneratorWaveform.Triangle:
                        // Convert.ToUInt32 rounds to the nearest whole ms with ties to even, so
                        // 2.5 gives 2 and 3.5 gives 4. It throws OverflowException for values
                        // below -0.5, for NaN, and for values above UInt32.MaxValue.
                        SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ConfigureSetpointGenerator(_Connection.PortHandle, _SlaveAddr, (Byte)value.Waveform, value.SetpointLow, value.SetpointHigh, Convert.ToUInt32(value.HighTimeMs), Convert.ToUInt32(value.LowTimeMs)));
                        break;

                    case SetpointGeneratorWaveform.SineHighPeriodRes:
                        // SineHighPeriodRes sends the times as floats, so fractions of a
                        // millisecond are kept.
                        SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ConfigureSetpointGeneratorFt(_Connection.PortHandle, _SlaveAddr, (Byte)value.Waveform, value.SetpointLow, value.SetpointHigh, value.HighTimeMs, value.LowTimeMs));
                        break;

                    default:
                        throw new Exception("SFC5xxxDevice.SetpointGeneratorConfiguration: property not ready for this waveform type.");

                }
            }
        }

        /// <summary>
        /// Method to configure and use different input sources
        /// </summary>
        public SetpointSource SetpointInputSource {
            get {
                Byte pInputSource;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetSelectedSetpointInputSource(_Connection.PortHandle, _SlaveAddr, out pInputSource));
                // This is a raw byte cast, so a source code not in SetpointSource comes back as an
                // undefined enum value.
                return (SetpointSource)pInputSource;
            }
            set {
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SelectSetpointInputSource(_Connection.PortHandle, _SlaveAddr, (Byte)value));
            }
        }

        /// <summary>
        /// Method to configure and use different input sources (only setter)
        /// </summary>
        public SetpointSource SetpointInputSourceVolatile {
            set {
                // This selects the source through the separate volatile driver call. There is no
                // getter for it.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SelectSetpointInputSourceVolatile(_Connection.PortHandle, _SlaveAddr, (Byte)value));
            }
        }

        /// <summary>
        /// MediumID which was calibrated with the device.
        /// </summary>
        public UInt32 McbMediumId {
            get {
                UInt32 pMediumId;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataMediumId(_Connection.PortHandle, _SlaveAddr, out pMediumId));
                return pMediumId;
            }
            set {
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataMediumId(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Medium description
        /// </summary>
        public String McbMediumDescription {
            get {
                StringBuilder value = new StringBuilder(256);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataMediumDescriptionString(_Connection.PortHandle, _SlaveAddr, value, 256));
                return value.ToString();
            }
            set {
                // A null value gives an empty StringBuilder, so an empty description is sent.
                StringBuilder aMediumDesciptionString = new StringBuilder(value);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataMediumDescriptionString(_Connection.PortHandle, _SlaveAddr, aMediumDesciptionString));
            }
        }

        /// <summary>
        /// Medium unit
        /// </summary>
        public MediumUnit McbMediumUnit {
            get {
                Byte pMediumUnit, pMediumUnitTimebase;
                SByte pMediumUnitPrefix;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataMediumUnit(_Connection.PortHandle, _SlaveAddr, out pMediumUnitPrefix, out pMediumUnit, out pMediumUnitTimebase));
                return new MediumUnit((UnitPrefix)pMediumUnitPrefix, (Unit)pMediumUnit, (UnitTimebase)pMediumUnitTimebase);
            }
            set {
                // The prefix is sent as a signed byte, and the unit and timebase as unsigned
                // bytes, matching how the getter reads them.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataMediumUnit(_Connection.PortHandle, _SlaveAddr, (SByte)value.Prefix, (Byte)value.Unit, (Byte)value.Timebase));
            }
        }

        /// <summary>
        /// Fullscale: Nominal range (not the absolute max. value) of the flow.
        /// All measured flow values are internally calculated to values from 0..Fullscale.
        /// This also considers the unit correctly so normalized, ml/min, l/min are correctly converted.
        /// Depending linearization coefficients will also affect the calculated value.
        /// The higher the fullscale range the noisier is the measured value.
        /// Value is in the MediumUnit format.
        /// </summary>
        public float McbFullscaleFlow {
            get {
                float pFullscaleFlow;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataFullscaleFlow(_Connection.PortHandle, _SlaveAddr, out pFullscaleFlow));
                return pFullscaleFlow;
            }
            set {
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataFullscaleFlow(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Read and write method of the flow linearization
        /// </summary>
        public FlowLinearizationConfig McbFlowLinearizationConfiguration {
            get {
                Byte pLinearizationType;
                UInt32 pNumberOfSamplingPoints;
                // The buffers hold 31 points, the maximum count. A reported count above 31 would
                // index past them and throw IndexOutOfRangeException.
                float[] pSamplingPointsX = new float[31];
                float[] pSamplingPointsY = new float[31];
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataFlowLinearizationConfiguration(_Connection.PortHandle, _SlaveAddr, out pLinearizationType, out pNumberOfSamplingPoints, pSamplingPointsX, pSamplingPointsY));
                FlowLinearizationConfig value = new FlowLinearizationConfig((FlowLinearizationType)pLinearizationType);
                for (UInt32 i = 0; i < pNumberOfSamplingPoints; i++) {
                    value.SamplingPoints.Add(new LinearizationSamplingPoint(pSamplingPointsX[i], pSamplingPointsY[i]));
                }
                return value;
            }
            set {
                // This sorts the caller's own list in place, since the config passes the list
                // object and not a copy. The device gets the points in the sorted order. A null
                // list, as in default(FlowLinearizationConfig), throws here.
                value.SamplingPoints.Sort(); // Very important!

                var pLinearizationType = (Byte)value.LinearizationType;
                UInt32 pNumberOfSamplingPoints = (UInt32)value.SamplingPoints.Count;

                var pSamplingPointsX = new float[pNumberOfSamplingPoints];
                var pSamplingPointsY = new float[pNumberOfSamplingPoints];
                for (UInt32 i = 0; i < pNumberOfSamplingPoints; i++) {
                    // x and y go into two parallel arrays at the same index.
                    pSamplingPointsX[i] = value.SamplingPoints[(int)i].x;
                    pSamplingPointsY[i] = value.SamplingPoints[(int)i].y;
                }
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataFlowLinearizationConfiguration(_Connection.PortHandle, _SlaveAddr, pLinearizationType, pNumberOfSamplingPoints, pSamplingPointsX, pSamplingPointsY));
            }
        }

        /// <summary>
        /// Read / write calibration info: Initial
        /// </summary>
        public CalibConditions McbInitialCalibConditions {
            get {
                CalibConditions conditions = new CalibConditions();
                StringBuilder pInitialCalibCompanyString = new StringBuilder(256);
                StringBuilder pInitialCalibOperatorString = new StringBuilder(256);
                // The firmware check throws before anything is read from the device.
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 10);
                UInt16 pInitialCalibDateAndTimeYear;
                Byte pInitialCalibDateAndTimeMonth, pInitialCalibDateAndTimeDay, pInitialCalibDateAndTimeHour, pInitialCalibDateAndTimeMinute;
                float pInitialCalibTemperatureDegC, pInitialCalibPressureBar, pInitialCalibDiffPressureBar;
                Byte pInitialCalibRealGasCalib;
                float pInitialCalibAccuracyPercentOfSetpoint, pInitialCalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataInitialCalibCondition(_Connection.PortHandle, _SlaveAddr, pInitialCalibCompanyString, 256, pInitialCalibOperatorString, 256, out pInitialCalibDateAndTimeYear, out pInitialCalibDateAndTimeMonth, out pInitialCalibDateAndTimeDay, out pInitialCalibDateAndTimeHour, out pInitialCalibDateAndTimeMinute, out pInitialCalibTemperatureDegC, out pInitialCalibPressureBar, out pInitialCalibDiffPressureBar, out pInitialCalibRealGasCalib, out pInitialCalibAccuracyPercentOfSetpoint, out pInitialCalibAccuracyPercentOfFullscale));
                conditions.Company = pInitialCalibCompanyString.ToString();
                conditions.Operator = pInitialCalibOperatorString.ToString();
                try {
                    // An impossible date from the device is stored as DateTime.MinValue.
                    conditions.DateAndTime = new DateTime(pInitialCalibDateAndTimeYear, pInitialCalibDateAndTimeMonth, pInitialCalibDateAndTimeDay, pInitialCalibDateAndTimeHour, pInitialCalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    conditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                conditions.TemperatureC = pInitialCalibTemperatureDegC;
                conditions.InletPressureBar = pInitialCalibPressureBar;
                conditions.DiffPressureBar = pInitialCalibDiffPressureBar;
                // Any nonzero byte means a real gas calibration.
                conditions.IsRealGasCalib = (pInitialCalibRealGasCalib == 0) ? false : true;
                conditions.AccuracyPercentOfSetpoint = pInitialCalibAccuracyPercentOfSetpoint;
                conditions.AccuracyPercentOfFullscale = pInitialCalibAccuracyPercentOfFullscale;
                return conditions;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 10);
                Byte aInitialCalibRealGasCalib = (value.IsRealGasCalib == true) ? (Byte)1 : (Byte)0;
                // Only year to minute of DateAndTime are sent, so seconds are dropped. A null
                // Company or Operator becomes an empty StringBuilder.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataInitialCalibCondition(_Connection.PortHandle, _SlaveAddr, new StringBuilder(value.Company), new StringBuilder(value.Operator), Convert.ToUInt16(value.DateAndTime.Year), Convert.ToByte(value.DateAndTime.Month), Convert.ToByte(value.DateAndTime.Day), Convert.ToByte(value.DateAndTime.Hour), Convert.ToByte(value.DateAndTime.Minute), value.TemperatureC, value.InletPressureBar, value.DiffPressureBar, aInitialCalibRealGasCalib, value.AccuracyPercentOfSetpoint, value.AccuracyPercentOfFullscale));
            }
        }

        /// <summary>
        /// Read / write calibration info: Re-calibration
        /// </summary>
        public CalibConditions McbRecalibConditions {
            get {
                CalibConditions conditions = new CalibConditions();
                StringBuilder pRecalibCompanyString = new StringBuilder(256);
                StringBuilder pRecalibOperatorString = new StringBuilder(256);
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 10);
                UInt16 pRecalibDateAndTimeYear;
                Byte pRecalibDateAndTimeMonth, pRecalibDateAndTimeDay, pRecalibDateAndTimeHour, pRecalibDateAndTimeMinute;
                float pRecalibTemperatureDegC, pRecalibPressureBar, pRecalibDiffPressureBar;
                Byte pRecalibRealGasCalib;
                float pRecalibAccuracyPercentOfSetpoint, pRecalibAccuracyPercentOfFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetMCBDataRecalibCondition(_Connection.PortHandle, _SlaveAddr, pRecalibCompanyString, 256, pRecalibOperatorString, 256, out pRecalibDateAndTimeYear, out pRecalibDateAndTimeMonth, out pRecalibDateAndTimeDay, out pRecalibDateAndTimeHour, out pRecalibDateAndTimeMinute, out pRecalibTemperatureDegC, out pRecalibPressureBar, out pRecalibDiffPressureBar, out pRecalibRealGasCalib, out pRecalibAccuracyPercentOfSetpoint, out pRecalibAccuracyPercentOfFullscale));
                conditions.Company = pRecalibCompanyString.ToString();
                conditions.Operator = pRecalibOperatorString.ToString();
                try {
                    // An impossible date from the device is stored as DateTime.MinValue.
                    conditions.DateAndTime = new DateTime(pRecalibDateAndTimeYear, pRecalibDateAndTimeMonth, pRecalibDateAndTimeDay, pRecalibDateAndTimeHour, pRecalibDateAndTimeMinute, 0);
                } catch (ArgumentOutOfRangeException) {
                    conditions.DateAndTime = new DateTime(DateTime.MinValue.Ticks);
                }
                conditions.TemperatureC = pRecalibTemperatureDegC;
                conditions.InletPressureBar = pRecalibPressureBar;
                conditions.DiffPressureBar = pRecalibDiffPressureBar;
                conditions.IsRealGasCalib = (pRecalibRealGasCalib == 0) ? false : true;
                conditions.AccuracyPercentOfSetpoint = pRecalibAccuracyPercentOfSetpoint;
                conditions.AccuracyPercentOfFullscale = pRecalibAccuracyPercentOfFullscale;
                return conditions;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 10);
                Byte aRecalibRealGasCalib = (value.IsRealGasCalib == true) ? (Byte)1 : (Byte)0;
                // Only year to minute are sent, and a null Company or Operator becomes an empty
                // StringBuilder.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataRecalibCondition(_Connection.PortHandle, _SlaveAddr, new StringBuilder(value.Company), new StringBuilder(value.Operator), Convert.ToUInt16(value.DateAndTime.Year), Convert.ToByte(value.DateAndTime.Month), Convert.ToByte(value.DateAndTime.Day), Convert.ToByte(value.DateAndTime.Hour), Convert.ToByte(value.DateAndTime.Minute), value.TemperatureC, value.InletPressureBar, value.DiffPressureBar, aRecalibRealGasCalib, value.AccuracyPercentOfSetpoint, value.AccuracyPercentOfFullscale));
            }
        }

        /// <summary>
        /// Read / write thermal conductivity reference
        /// </summary>
        public UInt16 McbThermalConductReference {
            get {
                // The getter shares the firmware 1.41 check of GetMCBDataThermalConductReference.
                return GetMCBDataThermalConductReference();
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 41);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetMCBDataThermalConductReference(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Thermal conductivity reference temperature.
        /// </summary>
        public float McbThermalConductReferenceTemperature {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
                float aRefTemp;
                SFC5xxxDriverDllAdapter.GetMCBDataThermalConductRefTemp(_Connection, _SlaveAddr, out aRefTemp);
                return aRefTemp;
            }
            set {
                // NaN is replaced by the all-ones bit pattern before sending, so the device always
                // gets one fixed NaN encoding.
                float fixedData = convertNan(value);
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
                SFC5xxxDriverDllAdapter.SetMCBDataThermalConductRefTemp(_Connection, _SlaveAddr, fixedData);
            }
        }

        /// <summary>
        /// Read /write Thermal conductivity temp. compensation coefficients.
        /// The value is set as float array with N=8 values. 
        /// The N coefficients must be given a float array. 
        /// NaN is not allowed.
        ///
        /// CTC_new = C0 + C1 T1 + C2 T2 + ... + CN TN
        /// </summary>
        public float[] McbThermalConductTempCompCoefficients {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
                float[] coefficients;
                SFC5xxxDriverDllAdapter.GetMCBDataThermalConductTempCompCoefficients(_Connection, _SlaveAddr, out coefficients);
                return coefficients;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 56);
                SFC5xxxDriverDllAdapter.SetMCBDataThermalConductTempCompCoefficients(_Connection, _SlaveAddr, value);
            }
        }

        /// <summary>
        /// Get the applied valve amplifier configuration
        /// </summary>
        public ValveAmplifierConfig ValveAmplifierConfiguration {
            get {
                ValveAmplifierConfig config;
                // The resistor values fill the struct fields directly through out parameters.
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveGetAmpConfig(_Connection.PortHandle, _SlaveAddr, out config.Rshunt, out config.Rfb, out config.Rn, out config.Rsel3, out config.Rsel2, out config.Rsel1));
                return config;
            }
        }

        /// <summary>
        /// Get the current valve amplifier settings
        /// </summary>
        public ValveAmplifierSettings ValveAmplifierSettings {
            get {
                ValveAmplifierSettings settings;
                Byte sel3, sel2, sel1;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveGetAmpSettings(_Connection.PortHandle, _SlaveAddr, out sel3, out sel2, out sel1, out settings.SoftGain));
                // Each select byte is true when nonzero. These flags choose which resistors
                // ValveIGain puts in parallel with Rn.
                settings.Sel3 = sel3 != 0;
                settings.Sel2 = sel2 != 0;
                settings.Sel1 = sel1 != 0;
                return settings;
            }
        }


        /// <summary>
        /// Set source for flow control input
        /// </summary>
        public ValveSource ValveInputSource {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                Byte aSource;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveGetInputSource(_Connection.PortHandle, _SlaveAddr, out aSource));
                return (ValveSource)aSource;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveSetInputSource(_Connection.PortHandle, _SlaveAddr, (Byte)value));
            }
        }

        /// <summary>
        /// Calculates the gain based on the given amplifier configuration
        /// </summary>
        public float ValveIGain() {
            // This makes two device reads: the fixed resistor configuration, then the current
            // select and soft gain settings.
            var config = ValveAmplifierConfiguration;
            var settings = ValveAmplifierSettings;

            // calculate parallel resistance
            float parallelResistance;
            // Rn is always part of the parallel network, and each selected resistor adds its
            // reciprocal. Example: Rn = 10000 with only Rsel3 = 10000 selected gives a sum of
            // 0.0002, so the parallel value is 5000.
            float tmpReciprocalSum = 1.0f / config.Rn;
            if (settings.Sel3) tmpReciprocalSum += 1f / config.Rsel3;
            if (settings.Sel2) tmpReciprocalSum += 1f / config.Rsel2;
            if (settings.Sel1) tmpReciprocalSum += 1f / config.Rsel1;
            // Continuing the example with Rfb = 5000 and Rshunt = 1.65, the gain below is 1.65 /
            // 3.3 * (1 + 5000 / 5000) = 1.0, and that is then multiplied by SoftGain.
            parallelResistance = 1f / tmpReciprocalSum;

            // calculate gain
            float gain = config.Rshunt / 3.3f * (1f + config.Rfb / parallelResistance);

            // apply soft gain and return result
            return gain * settings.SoftGain;
        }

        /// <summary>
        /// Get/set PWM value
        /// </summary>
        public float ValveUserDefinedValue {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                float aValue;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveGetUserDefinedValue(_Connection.PortHandle, _SlaveAddr, out aValue));
                return aValue;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.ValveSetUserDefinedValue(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Device type
        /// 0x00: Unknown device type with SHDLC address switch
        /// 0x01: Regular mass flow controller with RS485 SHDLC, without address selection switch
        /// 0x02: Mass flow controller with RS485 SHDLC and address selection switch
        /// 0x10: DeviceNet mass flow controller (not available)
        /// </summary>
        public DeviceType DeviceType {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 10);
                Byte type;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDeviceType(_Connection.PortHandle, _SlaveAddr, out type));
                // This is a raw byte cast, so a type code not in DeviceType comes back as an
                // undefined enum value.
                return (DeviceType)type;
            }
        }

        /// <summary>
        /// Use slave adress defieined by physical switches
        /// </summary>
        public Boolean UseAddressSwitches {
            get {
                Byte value;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetShdlcAddressingConfiguration(_Connection.PortHandle, _SlaveAddr, out value));
                // Any nonzero byte means the address switches are used.
                return (value == 0) ? false : true;
            }
            set {
                Byte aUsePhysicalSwitchesAdr = (Byte)(value ? 1 : 0);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetShdlcAddressingConfiguration(_Connection.PortHandle, _SlaveAddr, aUsePhysicalSwitchesAdr));
            }
        }

        /// <summary>
        /// Device net mac id
        /// </summary>
        public Byte DeviceNetMacId {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                Byte aMacId;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDeviceNetMacId(_Connection.PortHandle, _SlaveAddr, out aMacId));
                return aMacId;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetDeviceNetMacId(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Baud rate for device net device
        /// </summary>
        public DeviceNetBaudRates DeviceNetBaudRate {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                Byte aBaudRate;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDeviceNetBaudRate(_Connection.PortHandle, _SlaveAddr, out aBaudRate));
                return (DeviceNetBaudRates)aBaudRate;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetDeviceNetBaudRate(_Connection.PortHandle, _SlaveAddr, (Byte)value));
            }
        }

        /// <summary>
        /// DeviceNet polled IO producing assembly
        /// </summary>
        public Byte DeviceNetPolledIoProdAssembly {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 50);
                Byte aProdAssembly;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDeviceNetPolledIoProdAssembly(_Connection.PortHandle, _SlaveAddr, out aProdAssembly));
                return aProdAssembly;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 50);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetDeviceNetPolledIoProdAssembly(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// DeviceNet polled IO consuming assembly
        /// </summary>
        public Byte DeviceNetPolledIoConsAssembly {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 50);
                Byte aConsAssembly;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDeviceNetPolledIoConsAssembly(_Connection.PortHandle, _SlaveAddr, out aConsAssembly));
                return aConsAssembly;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 50);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetDeviceNetPolledIoConsAssembly(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// This (unit-description) is used if hardware products without local display sends flow values via SHDLC-protocol.
        /// </summary>
        public MediumUnit UserDefinedMediumUnit {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                Byte aUserDefinedMediumUnit, aUserDefinedMediumUnitTimebase;
                SByte aUserDefinedMediumUnitPrefix;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetUserDefinedMediumUnit(_Connection.PortHandle, _SlaveAddr, out aUserDefinedMediumUnitPrefix, out aUserDefinedMediumUnit, out aUserDefinedMediumUnitTimebase));
                return new MediumUnit((UnitPrefix)aUserDefinedMediumUnitPrefix, (Unit)aUserDefinedMediumUnit, (UnitTimebase)aUserDefinedMediumUnitTimebase);
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetUserDefinedMediumUnit(_Connection.PortHandle, _SlaveAddr, (SByte)value.Prefix, (Byte)value.Unit, (Byte)value.Timebase));
            }
        }

        /// <summary>
        /// Gets the fullscale value of the user defined medium units
        /// </summary>
        public float UserDefinedMediumFullscale {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 40);
                float aUserDefinedMediumFullscale;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetUserDefinedMediumFullscale(_Connection.PortHandle, _SlaveAddr, out aUserDefinedMediumFullscale));
                return aUserDefinedMediumFullscale;
            }
        }

        /// <summary>
        /// Proportional coefficient of PID flow controller.
        /// The value is limited to positive values form 0.001f .. 100.0. f. So negative values are not allowed. If the value is negative, it limits to this range.
        /// </summary>
        public float UserControllerGain {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                float aGain;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetUserControllerGain(_Connection.PortHandle, _SlaveAddr, out aGain));
                return aGain;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetUserControllerGain(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Contains the controller type actually used as flow controller.
        /// If a 3rd party controller was loaded by the user.
        /// </summary>
        public FlowControllerType CurrentFlowControllerType {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 52);
                byte aDataOut;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentFlowControllerType(_Connection.PortHandle, _SlaveAddr, out aDataOut));
                // Enum.IsDefined needs a value of the enum's underlying type int, and passing the
                // byte itself would throw ArgumentException. Only 0 and 1 pass.
                if (Enum.IsDefined(typeof(FlowControllerType), (int)aDataOut)) return (FlowControllerType)aDataOut;
                else throw new Exception("SFC5xxxDeviceBase.CurrentFlowControllerType: Unknown flow controller type received from the device.");
            }
        }

        /// <summary>
        /// Contains the actually used flow controller coefficients.
        /// If a 3rd party flow controller is used, it may have any amount of liberally typed coefficients.
        /// This max amount was restricted. If more are needed the internal implementation of the serial command needs to be changed.
        /// </summary>
        public float[] CurrentFlowControllerCoefficients {
            get {
                byte aNumberCoefficients;
                // allocate buffer with max length
                float[] aCoefficients = new float[MAX_NUMBER_CONTROLLER_COEFF];
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 52);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetCurrentFlowControllerCoefficients(_Connection.PortHandle, _SlaveAddr, aCoefficients, out aNumberCoefficients));
                // The buffer of MAX_NUMBER_CONTROLLER_COEFF values is cut to the count the device
                // reported. A count of 0 gives an empty array.
                Array.Resize(ref aCoefficients, aNumberCoefficients); // resize
                return aCoefficients;
            }
            set {
                // This is checked before the firmware check. Since at most 20 values remain, the
                // cast of the length to byte below never loses data.
                if (value.Length > MAX_NUMBER_CONTROLLER_COEFF) throw new Exception("SFC5xxxDeviceBase.CurrentFlowControllerCoefficients: Too many coefficients passed.");
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 52);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetCurrentFlowControllerCoefficients(_Connection.PortHandle, _SlaveAddr, value, (byte)value.Length));
            }
        }

        /// <summary>
        /// Contains the default flow controller coefficients.
        /// This equals the controller coefficients delivered by the factory.
        /// </summary>
        public float[] DefaultFlowControllerCoefficients {
            get {
                byte aNumberCoefficients;
                // allocate buffer with max length
                float[] aCoefficients = new float[MAX_NUMBER_CONTROLLER_COEFF];
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 52);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetDefaultFlowControllerCoefficients(_Connection.PortHandle, _SlaveAddr, aCoefficients, out aNumberCoefficients));
                // The buffer is cut to the reported count, as for the current coefficients.
                Array.Resize(ref aCoefficients, aNumberCoefficients); // resize
                return aCoefficients;
            }
        }

        /// <summary>
        /// Using a pressure dependent PID coefficient.
        /// </summary>
        public bool UsePressureDependentGain {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                Byte aUsePressureDependentGain;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetUsePressureDependentGain(_Connection.PortHandle, _SlaveAddr, out aUsePressureDependentGain));
                // Any nonzero byte means the pressure dependent gain is used.
                return (aUsePressureDependentGain == 0) ? false : true;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetUsePressureDependentGain(_Connection.PortHandle, _SlaveAddr, (Byte)(value ? 1 : 0)));
            }
        }

        /// <summary>
        /// The inlet-pressure of the gas (absolute pressure).
        /// Used for the pressure dependent gain.
        /// </summary>
        public float InletPressure {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                float aInletPressure;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetInletPressure(_Connection.PortHandle, _SlaveAddr, out aInletPressure));
                return aInletPressure;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 42);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetInletPressure(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// Apply temp compensation
        /// </summary>
        public bool UseGasTemperatureCompensation {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 45);
                Byte aUseTempComp;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetUseGasTemperatureCompensation(_Connection.PortHandle, _SlaveAddr, out aUseTempComp));
                // Any nonzero byte means the gas temperature compensation is applied.
                return (aUseTempComp == 0) ? false : true;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 45);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetUseGasTemperatureCompensation(_Connection.PortHandle, _SlaveAddr, (Byte)(value ? 1 : 0)));
            }
        }

        /// <summary>
        /// Temperature of the gas flowing into the device.
        /// </summary>
        public float InletGasTemperature {
            get {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 45);
                float aInletGasTemp;
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.GetInletGasTemperature(_Connection.PortHandle, _SlaveAddr, out aInletGasTemp));
                return aInletGasTemp;
            }
            set {
                CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(FirmwareVersion, 1, 45);
                SFC5xxxException.ThrowIfError(SFC5xxxDriverDllAdapter.SetInletGasTemperature(_Connection.PortHandle, _SlaveAddr, value));
            }
        }

        /// <summary>
        /// protected method not visible outside.
        /// convert NaN Value to bit with 11111111
        /// </summary>
        protected static float convertNan(float number) {
            if (float.IsNaN(number)) {
                // UInt32.MaxValue is the all-ones bit pattern 0xFFFFFFFF, which is itself a NaN,
                // and byte order does not matter for it. Every NaN input leaves as this single
                // pattern.
                return BitConverter.ToSingle(BitConverter.GetBytes(UInt32.MaxValue), 0);
            } else {
                return number;
            }
        }

        /// <summary>
        /// Flag to indicate, that the DLL-library got unpacked from the resources.
        /// </summary>
        private static bool _DllUnpacked = false;

        /// <summary>
        /// Unpacks the embedded DLL resources next to the calling assembly and
        /// loads the embedded library
        /// </summary>
        private static void UnpackDlls() {
            // The static flag is shared by all device instances in the process. It is set only
            // after the load, so an exception on the way lets the next constructor try again.
            if (!_DllUnpacked) {
                // A trailing backslash is added so file and folder names can be appended directly.
                string aTargetPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location) + "\\";
                // File.Delete below does not throw when the file is missing, so a first run
                // passes. It removes only a copy directly beside the assembly, not the one in the
                // platform subfolder.
                string aDllFileName = "SFC5xxxDriver.dll";

                // Delete the Dll, if it is already unpacked in the current installation directory:
                System.IO.File.Delete(aTargetPath + "\\" + aDllFileName);

                // Get resource
                string aPlatformFolder;
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, and the DLL must
                // match the process bitness to be loaded.
                if (IntPtr.Size == 8) {
                    aPlatformFolder = "x64\\";
                    // The Name governor writes only when no file exists, so a DLL already in the
                    // subfolder is kept and loaded, even if it differs from the resource.
                    Melmevan.FileIO.ResourceUpdater.UpdateResource(
                        Resource.SFC5xxxDriver_x64, 
                        aPlatformFolder + aDllFileName,
                        FileIO.ResourceUpdater.StandardGovernors.Name);
                } else {
                    aPlatformFolder = "x86\\";
                    Melmevan.FileIO.ResourceUpdater.UpdateResource(
                        Resource.SFC5xxxDriver_x86, 
                        aPlatformFolder + aDllFileName,
                        FileIO.ResourceUpdater.StandardGovernors.Name);
                }

                // Load Dll
                KernelHelper.LoadLibrary(aTargetPath + aPlatformFolder + aDllFileName);
                // This is reached only after unpacking and loading, so both happen at most once
                // per process.
                _DllUnpacked = true;
            }
        }

        /// <summary>
        /// Maximum number of flow controller coefficients
        /// </summary>
        protected const int MAX_NUMBER_CONTROLLER_COEFF = 20;
    }

    /// <summary>
    /// SFC5xxx mass flow controller
    /// </summary>
    public class SFC5xxxDevice : SFC5xxxDeviceBase {
        /// <summary>
        /// Constructor of an SFC5xxx device on a connection
        /// </summary>
        /// <param name="aConnection">The serial connection this device should be hooked to</param>
        /// <param name="aSlaveAdr">SHDLC slave adress of the device</param>
        public SFC5xxxDevice(ShdlcConnection aConnection, int aSlaveAdr) : base(aConnection, aSlaveAdr) {
        }
    }
}
