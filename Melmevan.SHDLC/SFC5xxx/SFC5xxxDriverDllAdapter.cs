/*
 * Exposes a flow controller's command set to .NET in two ways that share no state. The extern
 * declarations bind to the native driver DLL through cdecl P/Invoke: each takes a uint port handle
 * and a slave address and returns a uint status code instead of throwing. The managed static
 * methods talk to the device directly over a ShdlcConnection. Each builds a request of a
 * sub-command byte plus big-endian payload, sends it under a command byte through the Transceive
 * overloads (which check the response length), and decodes the big-endian reply. Failures on the
 * managed path surface as SFC5xxxException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Melmevan.SHDLC;

namespace Melmevan.SHDLC.SFC5xxx {
    /// <summary>
    /// Adapter class for the raw functions provided by the SFC5xxxDriver.dll.
    /// </summary>
    /// <remarks>
    /// This class does not modify the arguments provided by the client nor the
    /// return values produced by the respective functions provided by the DLL.
    /// </remarks>
    internal static class SFC5xxxDriverDllAdapter
    {
        // Import declarations

        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TranslateErrorCode")]
        private static extern IntPtr TranslateErrorCode_IntPtr(uint aErrorCode);
        /// <summary>
        /// Each import from here on is a plain cdecl call whose uint result is the driver's status
        /// code; nothing here checks it, so the caller must inspect it and can pass it to
        /// TranslateErrorCode for text. Out parameters are marshaled by reference, so the native
        /// side writes the caller's variable directly.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadMeasuredValue(uint aPortHandle, byte aSlaveAdr, byte aDataReprsentation, out float aMeasuredValue);
        /// <summary>
        /// The [Out] float array is passed as a pointer with no length argument, so the caller must
        /// allocate it with enough room for everything the native function writes. The marshaler
        /// copies the written contents back into that same managed array after the call.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadMeasuredValueBuffered(uint aPortHandle, byte aSlaveAdr, byte aDataReprsentation, out uint aLostValues,
            out uint aRemainingValues, out byte aValidValues, out float aSamplingTime, [Out] float[] aBufferedValues);
        /// <summary>
        /// Same shape as ReadMeasuredValue with an extra byte that selects the signal; parameter
        /// order must match the native prototype exactly, because cdecl arguments are read by
        /// position and size.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadSignal(uint aPortHandle, byte aSlaveAdr, byte aSignalToRead, byte aDataReprsentation, out float aMeasuredValue);
        /// <summary>
        /// Like ReadMeasuredValueBuffered, the result array carries no length, so its capacity must
        /// cover what the native side writes; this variant also reports a signal count through
        /// aNumberOfSignals, ahead of the lost, remaining and valid counters.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadSignalBuffered(uint aPortHandle, byte aSlaveAdr, byte aDataReprsentation, out byte aNumberOfSignals,
            out uint aLostValues, out uint aRemainingValues, out byte aValidValues, out float aSamplingTime, [Out] float[] aBufferedValues);
        /// <summary>
        /// Writes a single byte setting; its getter below returns that byte plus two channel counts
        /// through separate out bytes.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSignalBufferConfiguration(uint aPortHandle, byte aSlaveAdr, byte aSlowdownFactor);
        /// <summary>
        /// All three out bytes are filled by one native call, so the slowdown factor and both
        /// channel counts come from the same read.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSignalBufferConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aSlowdownFactor,
            out byte aNbrOfChannelsTotal, out byte aNbrOfChannelsEnabled);
        /// <summary>
        /// Channel configuration is addressed per channel number; the getter below reads back the
        /// signal assigned to one channel at a time.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSignalBufferChannelConfig(uint aPortHandle, byte aSlaveAdr, byte aChannelNbr, byte aSignalToBuffer);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSignalBufferChannelConfig(uint aPortHandle, byte aSlaveAdr, byte aChannelNbr, out byte aBufferedSignal);
        /// <summary>
        /// Flash location count and sensor calibration field count are separate queries; the
        /// per-location and per-field calls further down take indices within these ranges as
        /// reported by the device.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNumberOfFlashLocations(uint aPortHandle, byte aSlaveAdr, out uint aNbrOfFlashLocations);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNumberOfSensorCalibFields(uint aPortHandle, byte aSlaveAdr, out uint aNbrOfSensorCalibFields);
        /// <summary>
        /// The linked flash location comes back as a signed int, while flash locations passed in
        /// elsewhere are uint; the types must stay as the native prototype declares them for the
        /// marshaler to read the right width.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetLinkedFlashLocationOfSensorCalibField(uint aPortHandle, byte aSlaveAdr, uint aSensorCalibField, out int aCorrespondingFlashLoc);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNbrOfSensorEepromWriteCycles(uint aPortHandle, byte aSlaveAdr, uint aSensorCalibField, out uint aNbrOfWriteCycles);
        /// <summary>
        /// The StringBuilder is marshaled as an ANSI buffer sized from its Capacity and copied back
        /// after the call; aStringMaxSize tells the native side how much it may write, so the
        /// builder should be created with at least that capacity.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFlashCalibInfo(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation, out byte aIsCalibValid,
            StringBuilder aMediumDescription, uint aStringMaxSize, out uint aMediumId, out sbyte aMediumPrefix, out byte aMediumUnit,
            out byte aMediumTimebase, out float aFullscaleFlow);
        /// <summary>
        /// Two independent string buffers, each followed by its own size, then the calibration time
        /// split into a UInt16 year and byte month, day, hour and minute. The real-gas flag is a
        /// byte rather than a bool, so no bool marshaling conversion is involved.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFlashCalibInfoInitialCalib(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration,
            out byte aHourOfCalibration, out byte aMinuteOfCalibration, out float aCalibrationTemperature,
            out float aCalibrationInletPressure, out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration,
            out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Same parameter layout as the initial-calibration query above, so one set of locals can
        /// serve both calls.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFlashCalibInfoRecalibration(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration,
            out byte aHourOfCalibration, out byte aMinuteOfCalibration, out float aCalibrationTemperature,
            out float aCalibrationInletPressure, out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration,
            out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Selection and its getter use a signed int calibration field, unlike the uint flash
        /// location and sensor calibration arguments of the save and load calls.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SelectCalibration(uint aPortHandle, byte aSlaveAdr, int aCalibField);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSelectedCalibration(uint aPortHandle, byte aSlaveAdr, out int aCalibField);
        /// <summary>
        /// Argument order is sensor calibration then flash location here, but flash location then
        /// sensor calibration in LoadCalibration below; swapping them compiles silently because
        /// both are uint.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SaveCalibration(uint aPortHandle, byte aSlaveAdr, uint aSensorCalib, uint aFlashLocation);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LoadCalibration(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation, uint aSensorCalib);
        /// <summary>
        /// Mirrors GetFlashCalibInfo without the flash location argument, with the same string
        /// buffer and size convention.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentCalibInfo(uint aPortHandle, byte aSlaveAdr, StringBuilder aMediumDescription,
            uint aStringMaxSize, out uint aMediumId, out sbyte aMediumPrefix, out byte aMediumUnit, out byte aMediumTimebase,
            out float aFullscaleFlow);
        /// <summary>
        /// Same layout as GetFlashCalibInfoInitialCalib minus the flash location.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentCalibInfoInitialCalib(uint aPortHandle, byte aSlaveAdr,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration,
            out byte aHourOfCalibration, out byte aMinuteOfCalibration, out float aCalibrationTemperature,
            out float aCalibrationInletPressure, out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration,
            out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Same layout as GetFlashCalibInfoRecalibration minus the flash location.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentCalibInfoRecalibration(uint aPortHandle, byte aSlaveAdr,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration,
            out byte aHourOfCalibration, out byte aMinuteOfCalibration, out float aCalibrationTemperature,
            out float aCalibrationInletPressure, out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration,
            out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Takes only a flash location, in contrast to the separate LoadCalibration and
        /// SelectCalibration calls that each take their own arguments.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LoadAndSelectCalibration(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation);
        /// <summary>
        /// The byte flag follows the setpoint value here.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSetpoint(uint aPortHandle, byte aSlaveAdr, float aSetPoint, byte aSetPointIsPhysical);
        /// <summary>
        /// In the getter the physical flag is an input byte, not an out parameter; it chooses the
        /// representation of the returned setpoint.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpoint(uint aPortHandle, byte aSlaveAdr, out float aSetPoint, byte aSetPointIsPhysical);
        /// <summary>
        /// Here the physical flag comes before the setpoint, the reverse of SetSetpoint's order;
        /// both are passed by value, and the measured flow is written through the out float.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSetpointAndReadMeasuredValue(uint aPortHandle, byte aSlaveAdr, byte aIsPhysical, float aSetpoint,
            out float aMeasuredFlow);
        /// <summary>
        /// Same argument order as the single-sensor variant, with one out value per sensor.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSetpointAndReadMeasuredValues2Sensors(uint aPortHandle, byte aSlaveAdr, byte aIsPhysical, float aSetpoint,
            out float aMeasuredFlow1, out float aMeasuredFlow2);
        /// <summary>
        /// The two times are passed as uint, so only whole values are possible; the Ft variant
        /// below carries them as float.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ConfigureSetpointGenerator(uint aPortHandle, byte aSlaveAdr, byte aWaveform, float aSpLow, float aSpHigh,
            uint aTHighMs, uint aTLowMs);
        /// <summary>
        /// Returns the same five values that ConfigureSetpointGenerator accepts, in the same order.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpointGeneratorConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aWaveform, out float aSpLow,
            out float aSpHigh, out uint aTHighMs, out uint aTLowMs);
        /// <summary>
        /// Float-typed counterpart of ConfigureSetpointGenerator; the names still say Ms, but
        /// fractional values can be passed.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ConfigureSetpointGeneratorFt(uint aPortHandle, byte aSlaveAdr, byte aWaveform, float aSpLow, float aSpHigh,
            float aTHighMs, float aTLowMs);
        /// <summary>
        /// Float-typed read-back matching ConfigureSetpointGeneratorFt.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpointGeneratorConfigurationFt(uint aPortHandle, byte aSlaveAdr, out byte aWaveform, out float aSpLow,
            out float aSpHigh, out float aTHighMs, out float aTLowMs);
        /// <summary>
        /// One byte setting with a matching getter below.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ConfigureSetpointDigital(uint aPortHandle, byte aSlaveAdr, byte aSetpointPersist);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpointDigitalConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aSetpointPersist);
        /// <summary>
        /// Three floats passed by value; the getter below returns them in the same order, so set
        /// and get can round-trip.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ConfigureSetpointAnalogVoltage(uint aPortHandle, byte aSlaveAdr, float aSetpoint0, float aSetpoint1,
            float aInputStep);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpointAnalogVoltageConfiguration(uint aPortHandle, byte aSlaveAdr, out float aSetpoint0, out float aSetpoint1,
            out float aInputStep);
        /// <summary>
        /// Same parameter layout as the analog voltage setpoint configuration.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ConfigureSetpointAnalogCurrent(uint aPortHandle, byte aSlaveAdr, float aSetpoint0, float aSetpoint1,
            float aInputStep);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSetpointAnalogCurrentConfiguration(uint aPortHandle, byte aSlaveAdr, out float aSetpoint0, out float aSetpoint1,
            out float aInputStep);
        /// <summary>
        /// Same signature as the Volatile variant below; only the entry point differs.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SelectSetpointInputSource(uint aPortHandle, byte aSlaveAdr, byte aInputSrc);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SelectSetpointInputSourceVolatile(uint aPortHandle, byte aSlaveAdr, byte aInputSrc);
        /// <summary>
        /// Reads back the input source byte as an out parameter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSelectedSetpointInputSource(uint aPortHandle, byte aSlaveAdr, out byte aInputSrc);
        /// <summary>
        /// Medium id is a uint here and in the calibration info queries.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataMediumId(uint aPortHandle, byte aSlaveAdr, uint aMediumId);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataMediumId(uint aPortHandle, byte aSlaveAdr, out uint aMediumId);
        /// <summary>
        /// The builder is only read here: its text is converted to ANSI and passed with no length
        /// argument, so the native side finds the end by the terminating null.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataMediumDescriptionString(uint aPortHandle, byte aSlaveAdr, StringBuilder aMediumDescription);
        /// <summary>
        /// Read counterpart that needs a buffer size, following the same StringBuilder convention
        /// as the calibration info queries.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataMediumDescriptionString(uint aPortHandle, byte aSlaveAdr, StringBuilder aMediumDescription,
            uint aStringMaxSize);
        /// <summary>
        /// The prefix is a signed byte while unit and timebase are unsigned, matching the out types
        /// of the calibration info queries.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataMediumUnit(uint aPortHandle, byte aSlaveAdr, sbyte aMediumPrefix, byte aMediumUnit,
            byte aMediumTimebase);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataMediumUnit(uint aPortHandle, byte aSlaveAdr, out sbyte aMediumPrefix, out byte aMediumUnit,
            out byte aMediumTimebase);
        /// <summary>
        /// Fullscale ticks travel as signed int, as do no-flow ticks further down.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFullscaleTicks(uint aPortHandle, byte aSlaveAdr, int aFullscaleTicks);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFullscaleTicks(uint aPortHandle, byte aSlaveAdr, out int aFullscaleTicks);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFullscaleFlow(uint aPortHandle, byte aSlaveAdr, float aFullscaleFlow);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFullscaleFlow(uint aPortHandle, byte aSlaveAdr, out float aFullscaleFlow);
        /// <summary>
        /// The sampling point count is passed separately from the two [In] arrays; both arrays need
        /// at least that many elements, because the native side reads that count from each pointer.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFlowLinearizationConfiguration(uint aPortHandle, byte aSlaveAdr, byte aTypeOfLinearization,
            uint aNbrOfSamplingPoints, [In] float[] aInputValues, [In] float[] aOutputValues);
        /// <summary>
        /// The arrays are [In, Out] and must be allocated by the caller before the call; the native
        /// side fills them and reports how many points it wrote through aNbrOfSamplingPoints.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFlowLinearizationConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aTypeOfLinearization,
            out uint aNbrOfSamplingPoints, [In, Out] float[] aInputValues, [In, Out] float[] aOutputValues);
        /// <summary>
        /// No coefficient count is passed, so the array must hold as many coefficients as the
        /// native side reads for the chosen filter type.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFlowFilterConfiguration(uint aPortHandle, byte aSlaveAdr, byte aTypeOfFilter,
            [In] float[] aFilterCoeff);
        /// <summary>
        /// Caller preallocates the coefficient array; the marshaler copies what the native side
        /// wrote back into it.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFlowFilterConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aTypeOfFilter,
            [In, Out] float[] aFilterCoeff);
        /// <summary>
        /// Same coefficient convention as the flow filter configuration.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataSetpointFilterConfiguration(uint aPortHandle, byte aSlaveAdr, byte aTypeOfFilter,
            [In] float[] aFilterCoeff);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataSetpointFilterConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aTypeOfFilter,
            [In, Out] float[] aFilterCoeff);
        /// <summary>
        /// Same coefficient convention as the flow filter configuration.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFlowUserFilterConfiguration(uint aPortHandle, byte aSlaveAdr, byte aTypeOfFilter,
            [In] float[] aFilterCoeff);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFlowUserFilterConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aTypeOfFilter,
            [In, Out] float[] aFilterCoeff);
        /// <summary>
        /// Same array convention as the filter setters, even though the array parameter here is
        /// still named aFilterCoeff.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFlowControllerConfiguration(uint aPortHandle, byte aSlaveAdr, byte aTypeOfController,
            [In] float[] aFilterCoeff);
        /// <summary>
        /// Preallocated coefficient array, filled in place as in the filter getters.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFlowControllerConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aTypeOfController,
            [In, Out] float[] aFilterCoeff);
        /// <summary>
        /// Byte-valued flag, set and read as a raw byte.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataFlowControllerBypassed(uint aPortHandle, byte aSlaveAdr, byte aFlowCtrlBypassed);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataFlowControllerBypassed(uint aPortHandle, byte aSlaveAdr, out byte aFlowCtrlBypassed);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataForceFeedbackZero(uint aPortHandle, byte aSlaveAdr, byte aForceFeedbackZero);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataForceFeedbackZero(uint aPortHandle, byte aSlaveAdr, out byte aForceFeedbackZero);
        /// <summary>
        /// Access level for the active data; the Flash variants below take an extra flash location
        /// to address a stored calibration.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataAccessLevel(uint aPortHandle, byte aSlaveAdr, byte aAccessLevel);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataAccessLevel(uint aPortHandle, byte aSlaveAdr, out byte aAccessLevel);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBFlashDataAccessLevel(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation, byte aAccessLevel);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBFlashDataAccessLevel(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation, out byte aAccessLevel);
        /// <summary>
        /// Signed int like the fullscale ticks.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataNoFlowTicks(uint aPortHandle, byte aSlaveAdr, int aNoFlowTicks);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataNoFlowTicks(uint aPortHandle, byte aSlaveAdr, out int aNoFlowTicks);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataSensorDataSign(uint aPortHandle, byte aSlaveAdr, byte aSensorDataSign);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataSensorDataSign(uint aPortHandle, byte aSlaveAdr, out byte aSensorDataSign);
        /// <summary>
        /// Both strings are input-only builders with no size arguments; the calibration time is
        /// split into a UInt16 year and single bytes, in the same order as the matching getter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataInitialCalibCondition(uint aPortHandle, byte aSlaveAdr, StringBuilder aCompany,
            StringBuilder aOperator, UInt16 aYearOfCalibration, byte aMonthOfCalibration, byte aDayOfCalibration,
            byte aHourOfCalibration, byte aMinuteOfCalibration, float aCalibrationTemperature, float aCalibrationInletPressure,
            float aCalibrationDifferentialPressure, byte aIsRealGasCalibration, float aCalibrationAccuracySetpoint,
            float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Output form of the calibration condition: each builder is followed by its own size, and
        /// all numeric fields are written through out parameters.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataInitialCalibCondition(uint aPortHandle, byte aSlaveAdr,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration, out byte aHourOfCalibration,
            out byte aMinuteOfCalibration, out float aCalibrationTemperature, out float aCalibrationInletPressure,
            out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration, out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Same argument layout as SetMCBDataInitialCalibCondition.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataRecalibCondition(uint aPortHandle, byte aSlaveAdr, StringBuilder aCompany,
            StringBuilder aOperator, UInt16 aYearOfCalibration, byte aMonthOfCalibration, byte aDayOfCalibration,
            byte aHourOfCalibration, byte aMinuteOfCalibration, float aCalibrationTemperature, float aCalibrationInletPressure,
            float aCalibrationDifferentialPressure, byte aIsRealGasCalibration, float aCalibrationAccuracySetpoint,
            float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Same argument layout as GetMCBDataInitialCalibCondition.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataRecalibCondition(uint aPortHandle, byte aSlaveAdr,
            StringBuilder aCompany, uint aCompanyStringMaxSize, StringBuilder aOperator, uint aOperatorStringMaxSize,
            out UInt16 aYearOfCalibration, out byte aMonthOfCalibration, out byte aDayOfCalibration, out byte aHourOfCalibration,
            out byte aMinuteOfCalibration, out float aCalibrationTemperature, out float aCalibrationInletPressure,
            out float aCalibrationDifferentialPressure, out byte aIsRealGasCalibration, out float aCalibrationAccuracySetpoint,
            out float aCalibrationAccuracyFullscale);
        /// <summary>
        /// Both memory queries take the same memory type byte that the read, write and clear calls
        /// use.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemGetAddressRangeSize(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, out uint aAddressRangeSize);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemGetMemoryOrganization(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, out byte aMemoryOrganization);
        /// <summary>
        /// The byte array is pinned and written in place; its length is not passed, only aReadSize,
        /// so its capacity must cover that read.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemReadData8(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, uint aStartAdr, uint aReadSize,
            [In, Out] byte[] aReadData);
        /// <summary>
        /// 16-bit variant of MemReadData8 that uses a UInt16 array.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemReadData16(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, uint aStartAdr, uint aReadSize,
            [In, Out] UInt16[] aReadData);
        /// <summary>
        /// Declared [In, Out] like the read calls, so the array goes to the native side and any
        /// changes made there are copied back.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemWriteData8(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, uint aStartAdr, uint aWriteSize,
            [In, Out] byte[] aWriteData);
        /// <summary>
        /// 16-bit write counterpart using a UInt16 array.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemWriteData16(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, uint aStartAdr, uint aWriteSize,
            [In, Out] UInt16[] aWriteData);
        /// <summary>
        /// Takes a start and stop address instead of a size, plus a timeout in milliseconds passed
        /// through to the native side.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MemClearData(uint aPortHandle, byte aSlaveAdr, byte aMemoryType, uint aStartAdr, uint aStopAdr,
            uint aTimeOutMs);
        /// <summary>
        /// Six resistor values passed by value; the getter returns them in exactly this order, so
        /// positional mix-ups compile without warning.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveSetAmpConfig(uint aPortHandle, byte aSlaveAdr, float aRshunt, float aRfb, float aRn, float aRsel3,
            float aRsel2,
            float aRsel1);
        /// <summary>
        /// Out counterpart of ValveSetAmpConfig with identical order.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveGetAmpConfig(uint aPortHandle, byte aSlaveAdr, out float aRshunt, out float aRfb, out float aRn,
            out float aRsel3,
            out float aRsel2, out float aRsel1);
        /// <summary>
        /// The automatic setup reports the chosen selector bytes and gain through out parameters,
        /// in the same Sel3, Sel2, Sel1, gain order that the manual setup takes as inputs.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveAutoSetupAmpSettings(uint aPortHandle, byte aSlaveAdr, out byte aSel3, out byte aSel2, out byte aSel1,
            out float aSoftGain);
        /// <summary>
        /// Inputs in the same order as the auto setup outputs, so a result from one can be fed to
        /// the other.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveManualSetupAmpSettings(uint aPortHandle, byte aSlaveAdr, byte aSel3, byte aSel2, byte aSel1,
            float aSoftGain);
        /// <summary>
        /// Reads the same four values the manual setup writes.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveGetAmpSettings(uint aPortHandle, byte aSlaveAdr, out byte aSel3, out byte aSel2, out byte aSel1,
            out float aSoftGain);
        /// <summary>
        /// Input source byte with its getter below.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveSetInputSource(uint aPortHandle, byte aSlaveAdr, byte aInputSource);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveGetInputSource(uint aPortHandle, byte aSlaveAdr, out byte aInputSource);
        /// <summary>
        /// Float value with its getter below.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveSetUserDefinedValue(uint aPortHandle, byte aSlaveAdr, float aUserDefinedValue);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValveGetUserDefinedValue(uint aPortHandle, byte aSlaveAdr, out float aUserDefinedValue);
        /// <summary>
        /// Two bytes, output type then signal; the getter returns them in the same order.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetSignalOutput(uint aPortHandle, byte aSlaveAdr, byte aSignalOutputType, byte aSignalToOutput);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSignalOutput(uint aPortHandle, byte aSlaveAdr, out byte aSignalOutputType, out byte aSignalToOutput);
        /// <summary>
        /// Two float endpoints; the current-output pair below has the same shape.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogVoltageOutputConfiguration(uint aPortHandle, byte aSlaveAdr, float aOutput0, float aOutput1);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogVoltageOutputConfiguration(uint aPortHandle, byte aSlaveAdr, out float aOutput0, out float aOutput1);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogCurrentOutputConfiguration(uint aPortHandle, byte aSlaveAdr, float aOutput0, float aOutput1);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogCurrentOutputConfiguration(uint aPortHandle, byte aSlaveAdr, out float aOutput0, out float aOutput1);
        /// <summary>
        /// Single byte selection with a getter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetFlowSensor(uint aPortHandle, byte aSlaveAdr, byte aFlowSensor);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFlowSensor(uint aPortHandle, byte aSlaveAdr, out byte aFlowSensor);
        /// <summary>
        /// Single byte device type with a getter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetDeviceType(uint aPortHandle, byte aSlaveAdr, byte aDeviceType);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceType(uint aPortHandle, byte aSlaveAdr, out byte aDeviceType);
        /// <summary>
        /// One byte flag for addressing; the switch configuration below is a separate byte setting.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetShdlcAddressingConfiguration(uint aPortHandle, byte aSlaveAdr, byte aUseAdrSwitches);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetShdlcAddressingConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aUseAdrSwitches);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAddressSwitchConfiguration(uint aPortHandle, byte aSlaveAdr, byte aAdrSwConfig);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAddressSwitchConfiguration(uint aPortHandle, byte aSlaveAdr, out byte aAdrSwConfig);
        /// <summary>
        /// Enter takes no data; the SensorSelect variant adds one sensor byte, and
        /// GetCalibrationMode reads the current mode as a byte.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint EnterCalibrationMode(uint aPortHandle, byte aSlaveAdr);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint EnterCalibrationModeSensorSelect(uint aPortHandle, byte aSlaveAdr, byte aSensor);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LeaveCalibrationMode(uint aPortHandle, byte aSlaveAdr);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCalibrationMode(uint aPortHandle, byte aSlaveAdr, out byte aCalibMode);
        /// <summary>
        /// Each analog input and output path has its own gain and offset pair, set and read in that
        /// order.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogVoltageInputCalibParameters(uint aPortHandle, byte aSlaveAdr, float aGain, float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogVoltageInputCalibParameters(uint aPortHandle, byte aSlaveAdr, out float aGain, out float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogCurrentInputCalibParameters(uint aPortHandle, byte aSlaveAdr, float aGain, float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogCurrentInputCalibParameters(uint aPortHandle, byte aSlaveAdr, out float aGain, out float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogVoltageOutputCalibParameters(uint aPortHandle, byte aSlaveAdr, float aGain, float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogVoltageOutputCalibParameters(uint aPortHandle, byte aSlaveAdr, out float aGain, out float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetAnalogCurrentOutputCalibParameters(uint aPortHandle, byte aSlaveAdr, float aGain, float aOffset);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetAnalogCurrentOutputCalibParameters(uint aPortHandle, byte aSlaveAdr, out float aGain, out float aOffset);
        /// <summary>
        /// Signal test calls read or write one float each; the ADC read additionally takes a
        /// channel byte.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestReadAnalogSetpoint(uint aPortHandle, byte aSlaveAdr, out float aAnalogSetpoint);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestWriteAnalogSignalOutput(uint aPortHandle, byte aSlaveAdr, float aSignalOutput);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestReadInternalAdc(uint aPortHandle, byte aSlaveAdr, byte aAdcChannel, out float aAdcReadValue);
        /// <summary>
        /// Passes an input value and returns the linearized output, so the linearization can be
        /// checked without live flow.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestFlowLinearization(uint aPortHandle, byte aSlaveAdr, float aFlowLinInVal, out float aFlowLineOutVal);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestWriteValveOutput(uint aPortHandle, byte aSlaveAdr, float aValveOutput);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SignalTestReadValveCurrent(uint aPortHandle, byte aSlaveAdr, out float aValveCurrent);
        /// <summary>
        /// The four sensor commands carry no data beyond the port handle and slave address.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SensorCmdHardreset(uint aPortHandle, byte aSlaveAdr);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SensorCmdEnterBackdoor(uint aPortHandle, byte aSlaveAdr);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SensorCmdPowerOff(uint aPortHandle, byte aSlaveAdr);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SensorCmdPowerOn(uint aPortHandle, byte aSlaveAdr);
        /// <summary>
        /// Start address and size are bytes, so one call addresses at most 255 bytes; the array
        /// must cover aWriteSize.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint WriteUserMemory(uint aPortHandle, byte aSlaveAdr, byte aStartAdr, byte aWriteSize,
            [In, Out] byte[] aWriteData);
        /// <summary>
        /// Same addressing limits as WriteUserMemory; the array is filled in place.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadUserMemory(uint aPortHandle, byte aSlaveAdr, byte aStartAdr, byte aReadSize,
            [In, Out] byte[] aReadData);
        /// <summary>
        /// The password is a 64-bit value passed by value.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SaveFactoryDefaults(uint aPortHandle, byte aSlaveAdr, UInt64 aPassword);
        /// <summary>
        /// Task count from this call bounds the task numbers passed to SysInternalGetTaskInfo.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SysInternalGetNbrOfTasks(uint aPortHandle, byte aSlaveAdr, out byte aNbrOfTasks);
        /// <summary>
        /// Task name uses the usual builder and size pair; validity is reported through a byte.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SysInternalGetTaskInfo(uint aPortHandle, byte aSlaveAdr, byte aTaskNbr, StringBuilder aTaskName,
            uint aStringMaxSize,
            out byte aIsTaskValid, out byte aTaskPriority, out uint aTaskStackSize, out uint aTaskStackUsed, out float aTaskCpuLoad);
        /// <summary>
        /// Stack and heap queries each return a size and a used amount as uint.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SysInternalGetSysStackUsage(uint aPortHandle, byte aSlaveAdr, out uint aSysStackSize, out uint aSysStackUsed);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SysInternalGetSysHeapUsage(uint aPortHandle, byte aSlaveAdr, out uint aSysHeapSize, out uint aSysHeapUsed);
        /// <summary>
        /// The adapter type byte selects which adapter the state byte applies to, in both set and
        /// get.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetComAdapterOnOff(uint aPortHandle, byte aSlaveAdr, byte aComAdapterType, byte aState);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetComAdapterOnOff(uint aPortHandle, byte aSlaveAdr, byte aComAdapterType, out byte aState);
        /// <summary>
        /// DeviceNet settings are one byte each, set and read separately.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetDeviceNetMacId(uint aPortHandle, byte aSlaveAdr, byte aMacId);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceNetMacId(uint aPortHandle, byte aSlaveAdr, out byte aMacId);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetDeviceNetBaudRate(uint aPortHandle, byte aSlaveAdr, byte aBaudRate);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceNetBaudRate(uint aPortHandle, byte aSlaveAdr, out byte aBaudRate);
        /// <summary>
        /// Produced and consumed assembly instances are separate settings, each with a getter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetDeviceNetPolledIoProdAssembly(uint aPortHandle, byte aSlaveAdr, byte aAssemblyInstance);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceNetPolledIoProdAssembly(uint aPortHandle, byte aSlaveAdr, out byte aAssemblyInstance);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetDeviceNetPolledIoConsAssembly(uint aPortHandle, byte aSlaveAdr, byte aAssemblyInstance);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceNetPolledIoConsAssembly(uint aPortHandle, byte aSlaveAdr, out byte aAssemblyInstance);
        /// <summary>
        /// Same signed prefix, unit and timebase layout as the MCB medium unit calls.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetUserDefinedMediumUnit(uint aPortHandle, byte aSlaveAdr, sbyte aMediumPrefix, byte aMediumUnit,
            byte aMediumTimebase);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUserDefinedMediumUnit(uint aPortHandle, byte aSlaveAdr, out sbyte aMediumPrefix, out byte aMediumUnit,
            out byte aMediumTimebase);
        /// <summary>
        /// Read only: no setter for the user fullscale is declared.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUserDefinedMediumFullscale(uint aPortHandle, byte aSlaveAdr, out float aFullscale);
        /// <summary>
        /// Thermal conductivity reference is a UInt16 in all three calls that carry it.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataThermalConductReference(uint aPortHandle, byte aSlaveAdr, UInt16 aThermalConductReference);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataThermalConductReference(uint aPortHandle, byte aSlaveAdr, out UInt16 aThermalConductReference);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetFlashCalibInfoThermalConductReference(uint aPortHandle, byte aSlaveAdr, uint aFlashLocation,
            out UInt16 aThermalConductReference);
        /// <summary>
        /// Native raw flow read without a sensor selector; the managed GetRawFlow below is a
        /// different overload that takes a ShdlcConnection and a sensor byte.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetRawFlow(uint aPortHandle, byte aSlaveAdr, out UInt16 aValue);
        /// <summary>
        /// Native counterparts of the managed sensor temperature methods, without a sensor
        /// selector.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSensorTemperatureInCelsius(uint aPortHandle, byte aSlaveAdr, out float aValue);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSensorRawTemperature(uint aPortHandle, byte aSlaveAdr, out UInt16 aValue);
        /// <summary>
        /// Float gain with matching setter.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUserControllerGain(uint aPortHandle, byte aSlaveAdr, out float aUserGain);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetUserControllerGain(uint aPortHandle, byte aSlaveAdr, float aUserGain);
        /// <summary>
        /// Controller type byte read separately from its coefficients.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentFlowControllerType(uint aPortHandle, byte aSlaveAdr, out byte aType);
        /// <summary>
        /// The array is preallocated by the caller and filled in place; aLength reports how many
        /// coefficients were written and is a byte, so at most 255.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentFlowControllerCoefficients(uint aPortHandle, byte aSlaveAdr,
            [In, Out] float[] aCoefficients, out byte aLength);
        /// <summary>
        /// The byte length tells the native side how many coefficients to read from the array.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetCurrentFlowControllerCoefficients(uint aPortHandle, byte aSlaveAdr, [In] float[] aCoefficients, byte aLength);
        /// <summary>
        /// Same convention as GetCurrentFlowControllerCoefficients.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDefaultFlowControllerCoefficients(uint aPortHandle, byte aSlaveAdr,
            [In, Out] float[] aCoefficients, out byte aLength);
        /// <summary>
        /// Byte flag getter and setter pair; the pressure value itself is a separate float pair
        /// below.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUsePressureDependentGain(uint aPortHandle, byte aSlaveAdr, out byte aEnabled);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetUsePressureDependentGain(uint aPortHandle, byte aSlaveAdr, byte aEnabled);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetInletPressure(uint aPortHandle, byte aSlaveAdr, out float aPressure);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetInletPressure(uint aPortHandle, byte aSlaveAdr, float aPressure);
        /// <summary>
        /// Same flag and value pattern as the pressure-dependent gain calls.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUseGasTemperatureCompensation(uint aPortHandle, byte aSlaveAdr, out byte aEnabled);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetUseGasTemperatureCompensation(uint aPortHandle, byte aSlaveAdr, byte aEnabled);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetInletGasTemperature(uint aPortHandle, byte aSlaveAdr, out float aTemperature);
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetInletGasTemperature(uint aPortHandle, byte aSlaveAdr, float aTemperature);
        /// <summary>
        /// Same shape as the flow linearization configuration: a count followed by two input arrays
        /// of at least that length.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetMCBDataGasTempCompensationConfiguration(uint aPortHandle, byte aSlaveAdr, byte aCompensationEnable,
            uint aNbrOfSamplingPoints, [In] float[] aInputValues, [In] float[] aOutputValues);
        /// <summary>
        /// Caller preallocates both arrays; the native side reports the point count and fills them.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetMCBDataGasTempCompensationConfiguration(uint aPortHandle, byte aSlaveAdr,
            out byte aCompensationEnable,
            out uint aNbrOfSamplingPoints, [In, Out] float[] aInputValues, [In, Out] float[] aOutputValues);
        /// <summary>
        /// Current-calibration counterpart of GetFlashCalibInfoThermalConductReference.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCurrentCalibInfoThermalConductReference(uint aPortHandle, byte aSlaveAdr,
            out UInt16 aThermalConductReference);
        /// <summary>
        /// Two-sensor read with one out float per sensor.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadMeasuredValues2Sensors(uint aPortHandle, byte aSlaveAdr, byte aDataRepresentation,
            out float aMeasuredValue1, out float aMeasuredValue2);
        /// <summary>
        /// Sensor-selecting variant of SensorCmdEnterBackdoor.
        /// </summary>
        [DllImport("SFC5xxxDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SensorCmdEnterBackdoorSensorSelect(uint aPortHandle, byte aSlaveAdr, byte aSensorNumber);


        /// <summary>
        /// Translate a given error code to an equivalent text message.
        /// </summary>
        /// <remarks>
        /// According to the driver source code, SFC5xxxDriver.dll will not provide
        /// dynamically generated (translated) messages. This method is just a convenience
        /// function for dealing with the TranslateErrorCode() method of the pure
        /// DLL wrapper provided by SFC5xxxDriver.dll.
        /// </remarks>
        /// <param name="aErrorCode">Error code to convert to a descriptive message</param>
        /// <returns>The textual representation of the error code</returns>
        public static string TranslateErrorCode(uint aErrorCode) {
            // Calls the import declared under the TranslateErrorCode entry point, which returns a
            // pointer to a native ANSI string, and copies it into a new managed string;
            // PtrToStringAnsi returns null for a null pointer. The native memory is neither copied
            // back nor released here.
            return Marshal.PtrToStringAnsi(TranslateErrorCode_IntPtr(aErrorCode));
        }


        /// <summary>
        /// Writes a lookup table of input and output pairs; aOutputValues must have at least as
        /// many elements as aInputValues, otherwise indexing throws IndexOutOfRangeException, and
        /// any extra outputs are ignored.
        /// </summary>
        public static void SetMCBDataValveLut(ShdlcConnection aConnection, byte aSlaveAdr, float[] aInputValues, float[] aOutputValues) {
            // Request size is one sub-command byte plus 8 bytes per pair, e.g. 3 pairs give 1 + 24
            // = 25 bytes.
            var txData = new byte[aInputValues.Length * 8 + 1];
            txData[0] = 0x16; // Sub-command mcb.data.valve.lut
            for(int i = 0; i < aInputValues.Length; i++) {
                // Pair i occupies bytes 1+8i to 8+8i: the input float first, then the output
                // float, each big-endian.
                WriteFloatToBuffer(ref txData, 1 + i * 8 + 0 , aInputValues[i]);
                WriteFloatToBuffer(ref txData, 1 + i * 8 + 4, aOutputValues[i]);
            }
            // Uses the overload that expects no response data, so a device reply carrying any
            // bytes raises SFC5xxxException.
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData); // 0x50: Setup
        }

        public static void GetMCBDataValveLut(ShdlcConnection aConnection, byte aSlaveAdr, out float[] aInputValues, out float[] aOutputValues) {
            byte[] rxData;
            // Request is just the read sub-command; the bounds 0, 255 and 8 accept responses of up
            // to 255 bytes whose length is a multiple of 8, so a partial pair raises the length
            // exception.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] { 0x96 }, // Sub-command mcb.data.valve.lut
                        out rxData, 0, 255, 8); // 0x50: Setup
            // Pair count is response length over 8, e.g. 24 bytes give 3 pairs; an empty response
            // yields two empty arrays.
            aInputValues = new float[rxData.Length / 8];
            aOutputValues = new float[rxData.Length / 8];
            for(int i = 0; i < aInputValues.Length; i++) {
                // Unlike the request, the response has no leading sub-command byte, so pair i
                // starts at byte 8i.
                aInputValues[i] = ReadFloatFromBuffer(ref rxData, i * 8 + 0);
                aOutputValues[i] = ReadFloatFromBuffer(ref rxData, i * 8 + 4);
            }
        }

        /// <summary>
        /// Same layout as SetMCBDataValveLut under a different sub-command; aOutputValues again
        /// needs at least the length of aInputValues.
        /// </summary>
        public static void SetMCBDataPiLut(ShdlcConnection aConnection, byte aSlaveAdr, float[] aInputValues, float[] aOutputValues) {
            // One sub-command byte plus 8 bytes per pair.
            var txData = new byte[aInputValues.Length * 8 + 1];
            txData[0] = 0x13; // Sub-command mcb.data.pi.lut
            for(int i = 0; i < aInputValues.Length; i++) {
                WriteFloatToBuffer(ref txData, 1 + i * 8 + 0, aInputValues[i]);
                WriteFloatToBuffer(ref txData, 1 + i * 8 + 4, aOutputValues[i]);
            }
            // No response data is expected.
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData); // 0x50: Setup
        }

        public static void GetMCBDataPiLut(ShdlcConnection aConnection, byte aSlaveAdr, out float[] aInputValues, out float[] aOutputValues) {
            byte[] rxData;
            // Here the modulus is 1, so any response length from 0 to 255 passes the check.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] { 0x93 }, // Sub-command mcb.data.pi.lut
                        out rxData, 0, 255, 1); // 0x50: Setup
            // Pair count uses integer division, e.g. a 20-byte response gives 2 pairs and its last
            // 4 bytes are not read.
            aInputValues = new float[rxData.Length / 8];
            aOutputValues = new float[rxData.Length / 8];
            for(int i = 0; i < aInputValues.Length; i++) {
                // Offsets match the valve table: input at 8i, output at 8i + 4.
                aInputValues[i] = ReadFloatFromBuffer(ref rxData, i * 8 + 0);
                aOutputValues[i] = ReadFloatFromBuffer(ref rxData, i * 8 + 4);
            }
        }

        /// <summary>
        /// Coefficients are packed back to back after the sub-command byte, e.g. 4 coefficients
        /// give 1 + 16 = 17 bytes.
        /// </summary>
        public static void SetMcbDataSetpointDelayFirCoefficients(ShdlcConnection aConnection, byte aSlaveAdr, float[] aCoefficients) {
            var txData = new byte[aCoefficients.Length * 4 + 1];
            txData[0] = 0x17; // Sub-command mcb.data.setpoint.delay.firCoefficients
            WriteFloatArrayToBuffer(ref txData, 1, aCoefficients);
            // Empty response required.
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData);
        }

        public static void GetMcbDataSetpointDelayFirCoefficients(ShdlcConnection aConnection, byte aSlaveAdr, out float[] aCoefficients) {
            byte[] rxData;
            // Response must be a multiple of 4 bytes and at most 255, so at most 63 coefficients
            // (252 bytes) can come back.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] {
                            0x97 // Sub-command mcb.data.setpoint.delay.firCoefficients
                        },
                        out rxData, 0, 255, 4);
            // Decodes every complete 4-byte group from offset 0.
            aCoefficients = ReadFloatArrayFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Valve settings go under command 0x60; the request is the sub-command byte followed by
        /// one big-endian float, 5 bytes in total.
        /// </summary>
        public static void ValveSetInductionTau(ShdlcConnection aConnection, byte aSlaveAdr, float aTau) {
            var txData = new byte[5];
            txData[0] = 0x05; // Sub-command valve.induction.tau
            WriteFloatToBuffer(ref txData, 1, aTau);
            // No response data expected.
            Transceive(aConnection, aSlaveAdr, 100, 0x60, txData);
        }

        public static void ValveGetInductionTau(ShdlcConnection aConnection, byte aSlaveAdr, out float aTau) {
            byte[] rxData;
            // Response must be exactly 4 bytes, which are decoded as a single big-endian float.
            Transceive(aConnection, aSlaveAdr, 100, 0x60,
                        new byte[] {
                            0x06 // Sub-command valve.induction.tau
                        },
                        out rxData, 4);
            aTau = ReadFloatFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Same 5-byte request layout as ValveSetInductionTau with its own sub-command.
        /// </summary>
        public static void ValveSetNominalResistance(ShdlcConnection aConnection, byte aSlaveAdr, float aResistance) {
            var txData = new byte[5];
            txData[0] = 0x07; // Sub-command valve.nominal.resistance
            WriteFloatToBuffer(ref txData, 1, aResistance);
            Transceive(aConnection, aSlaveAdr, 100, 0x60, txData);
        }

        public static void ValveGetNominalResistance(ShdlcConnection aConnection, byte aSlaveAdr, out float aResistance) {
            byte[] rxData;
            // Exactly 4 response bytes are required.
            Transceive(aConnection, aSlaveAdr, 100, 0x60,
                        new byte[] {
                            0x08 // Sub-command valve.nominal.resistance
                        },
                        out rxData, 4);
            aResistance = ReadFloatFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Managed overload distinct from the native GetRawFlow import: the request is sub-command
        /// 0x00 followed by the sensor byte, and the response must be exactly 2 bytes.
        /// </summary>
        public static void GetRawFlow(ShdlcConnection aConnection, byte aSlaveAdr, byte aFlowSensor, out UInt16 aValue) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100, 0x30,
                        new byte[] {
                            0x00,
                            aFlowSensor
                        },
                        out rxData, 2);
            // Decoded big-endian, e.g. bytes 01 02 give 258.
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Same request shape as GetRawFlow, but with the raw temperature sub-command.
        /// </summary>
        public static void GetSensorRawTemperature(ShdlcConnection aConnection, byte aSlaveAdr, byte aFlowSensor, out UInt16 aValue) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100, 0x30,
                        new byte[] {
                            0x08, // Sub-command sensor.rawTemperature
                            aFlowSensor
                        },
                        out rxData, 2);
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Same two-byte request as the raw reads, but the response is a 4-byte float instead of a
        /// 2-byte integer.
        /// </summary>
        public static void GetSensorTemperatureInCelsius(ShdlcConnection aConnection, byte aSlaveAdr, byte aFlowSensor, out float aValue) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100, 0x30,
                        new byte[] {
                            0x10, // Sub-command sensor.temperatureInCelsius
                            aFlowSensor
                        },
                        out rxData, 4);
            aValue = ReadFloatFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// The second request byte carries aUseTempComp; the response must be exactly 2 bytes.
        /// </summary>
        public static void GetRawThermalConductivity(ShdlcConnection aConnection, byte aSlaveAdr, out UInt16 aValue, byte aUseTempComp) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100, 0x30,
                        new byte[] {
                            0x01, // Sub-command thermalConductivity
                            aUseTempComp
                        },
                        out rxData, 2);
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// The out value precedes aUseTempComp here, as in the overload above; the sensor-selecting
        /// overloads below put it last.
        /// </summary>
        public static void GetRawThermalConductivityWithClosedValve(ShdlcConnection aConnection, byte aSlaveAdr, out UInt16 aValue,
            byte aUseTempComp) {
            byte[] rxData;
            // The timeout is 100 + 600 = 700 ms, compared with 100 ms for the plain thermal
            // conductivity read.
            Transceive(aConnection, aSlaveAdr, 100 + 600, 0x30,
                        new byte[] {
                            0x02, // Sub-command thermalConductivity with closed valve
                            aUseTempComp
                        },
                        out rxData, 2);
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Three-byte request: sub-command, temperature compensation flag, then sensor byte.
        /// </summary>
        public static void GetRawThermalConductivity(ShdlcConnection aConnection, byte aSlaveAdr, byte aUseTempComp, byte aFlowSensor,
            out UInt16 aValue) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100, 0x30,
                new byte[] {
                    0x01, // Sub-command thermalConductivity
                    aUseTempComp,
                    aFlowSensor
                },
                out rxData, 2);
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Sensor-selecting form of the closed-valve read, with the same 700 ms timeout as the
        /// two-byte version.
        /// </summary>
        public static void GetRawThermalConductivityWithClosedValve(ShdlcConnection aConnection, byte aSlaveAdr, byte aUseTempComp,
            byte aFlowSensor, out UInt16 aValue) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 100 + 600, 0x30,
                new byte[] {
                    0x02, // Sub-command thermalConductivity with closed valve
                    aUseTempComp,
                    aFlowSensor
                },
                out rxData, 2);
            aValue = ReadUInt16FromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Float setting sent as sub-command plus 4 big-endian bytes.
        /// </summary>
        public static void SetMCBDataThermalConductRefTemp(ShdlcConnection aConnection, byte aSlaveAdr, float aThermalConductRefTemp) {
            var txData = new byte[5];
            txData[0] = 0x18; // Sub-command mcb.data.thermalConduct.refTemp
            WriteFloatToBuffer(ref txData, 1, aThermalConductRefTemp);
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData);
        }

        public static void GetMCBDataThermalConductRefTemp(ShdlcConnection aConnection, byte aSlaveAdr, out float aThermalConductRefTemp) {
            byte[] rxData;
            // Exactly 4 response bytes.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] {
                            0x98 // Sub-command mcb.data.thermalConduct.refTemp
                        },
                        out rxData, 4);
            aThermalConductRefTemp = ReadFloatFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Same packing as SetMcbDataSetpointDelayFirCoefficients: 1 + 4n bytes.
        /// </summary>
        public static void SetMCBDataThermalConductTempCompCoefficients(ShdlcConnection aConnection, byte aSlaveAdr,
            float[] aCoefficients) {
            var txData = new byte[aCoefficients.Length * 4 + 1];
            txData[0] = 0x19; // Sub-command mcb.data.thermalConduct.tempComp.coefficients
            WriteFloatArrayToBuffer(ref txData, 1, aCoefficients);
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData);
        }

        public static void GetMCBDataThermalConductTempCompCoefficients(ShdlcConnection aConnection, byte aSlaveAdr,
            out float[] aCoefficients) {
            byte[] rxData;
            // Accepts 0 to 255 bytes in multiples of 4, so at most 63 coefficients.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] {
                            0x99 // Sub-command mcb.data.thermalConduct.tempComp.coefficients
                        },
                        out rxData, 0, 255, 4);
            aCoefficients = ReadFloatArrayFromBuffer(ref rxData, 0);
        }

        /// <summary>
        /// Command 0x52 with sub-command 0x00 and the force-close flag; any nonzero flag, e.g. 1 or
        /// 255, selects the 700 ms timeout, while 0 keeps 100 ms.
        /// </summary>
        public static void MCBThermalConductConfigRefCalib(ShdlcConnection aConnection, byte aSlaveAdr, byte aForceCloseValve,
            out UInt16 aRawReferenceValue, out float aReferenceTemperature) {
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, aForceCloseValve == 0 ? 100 : (100 + 600), 0x52,
                        new byte[] {
                            0x00,
                            aForceCloseValve
                        },
                        out rxData, 6);
            // The response must be exactly 6 bytes: bytes 0–1 hold the big-endian UInt16
            // reference, and bytes 2–5 hold the float temperature.
            aRawReferenceValue = ReadUInt16FromBuffer(ref rxData, 0);
            aReferenceTemperature = ReadFloatFromBuffer(ref rxData, 2);
        }

        /// <summary>
        /// Command 0x67 carries sensor selection settings; the request is the sub-command followed
        /// by the raw sensor byte.
        /// </summary>
        public static void SetPressureSensor(ShdlcConnection aConnection, byte aSlaveAdr, byte aPressureSensor) {
            var txData = new byte[2];
            txData[0] = 0x01; // Sub-command pressureSensor
            txData[1] = aPressureSensor;
            Transceive(aConnection, aSlaveAdr, 100, 0x67, txData);
        }

        public static void GetPressureSensor(ShdlcConnection aConnection, byte aSlaveAdr, out byte aPressureSensor) {
            byte[] rxData;
            // Exactly one response byte, returned as is.
            Transceive(aConnection, aSlaveAdr, 100, 0x67,
                        new byte[] {
                            0x81 // Sub-command pressureSensor
                        },
                        out rxData, 1);
            aPressureSensor = rxData[0];
        }

        /// <summary>
        /// Two-byte request under the setup command 0x50.
        /// </summary>
        public static void SetMCBDataSensorSignalForControlling(ShdlcConnection aConnection, byte aSlaveAdr,
            byte aSensorSignalForControlling) {
            var txData = new byte[2];
            txData[0] = 0x1A; // Sub-command mcb.data.sensorSelectedForControlling
            txData[1] = aSensorSignalForControlling;
            Transceive(aConnection, aSlaveAdr, 100, 0x50, txData);
        }

        public static void GetMCBDataSensorSignalForControlling(ShdlcConnection aConnection, byte aSlaveAdr, out byte aSensorSignalForControlling) {
            byte[] rxData;
            // Exactly one response byte.
            Transceive(aConnection, aSlaveAdr, 100, 0x50,
                        new byte[] {
                            0x9A // Sub-command mcb.data.sensorSelectedForControlling
                        },
                        out rxData, 1);
            aSensorSignalForControlling = rxData[0];
        }

        /// <summary>
        /// Request is 13 bytes: sub-command 0x00 at byte 0, the 8-byte password at bytes 1–8, and
        /// the 4-byte flash location at bytes 9–12, all big-endian; the timeout is 1000 ms and no
        /// response data is allowed.
        /// </summary>
        public static void CreateCalibrationBackup(ShdlcConnection aConnection, byte aSlaveAdr, uint flashLocation, UInt64 password) {
            var data = new byte[13];
            data[0] = 0x00;
            WriteUInt64ToBuffer(ref data, 1, password);
            // For example, flashLocation 2 puts 00 00 00 02 at bytes 9–12.
            WriteUInt32ToBuffer(ref data, 9, flashLocation);
            Transceive(aConnection, aSlaveAdr, 1000, 0x53, data);
        }
        /// <summary>
        /// Restore sends only sub-command 0x80 and the 4-byte location, with no password, and waits
        /// up to 2000 ms.
        /// </summary>
        public static void RestoreCalibrationBackup(ShdlcConnection aConnection, byte aSlaveAdr, uint flashLocation) {
            var data = new byte[5];
            data[0] = 0x80;
            WriteUInt32ToBuffer(ref data, 1, flashLocation);
            Transceive(aConnection, aSlaveAdr, 2000, 0x53, data);
        }

        /// <summary>
        /// Sub-command 0x81 with the location; the single response byte is passed back raw without
        /// interpretation.
        /// </summary>
        public static void GetCalibrationBackupState(ShdlcConnection aConnection, byte aSlaveAdr, uint flashLocation, out byte state) {
            var data = new byte[5];
            data[0] = 0x81;
            WriteUInt32ToBuffer(ref data, 1, flashLocation);
            byte[] rxData;
            Transceive(aConnection, aSlaveAdr, 2000, 0x53, data, out rxData, 1);
            state = rxData[0];
        }

        /// <summary>
        /// Command 0x6C with a 5-byte sub-command-plus-float request and no response data.
        /// </summary>
        public static void SignalTestSetValvePwmFrequency(ShdlcConnection aConnection, byte aSlaveAdr, float aFrequency) {
            var txData = new byte[5];
            txData[0] = 0x06; // Sub-command signalTest.valve.setPwmFrequency
            WriteFloatToBuffer(ref txData, 1, aFrequency);
            Transceive(aConnection, aSlaveAdr, 100, 0x6C, txData);
        }

        /// <summary>
        /// Mask byte written as is under command 0x67.
        /// </summary>
        public static void SetFlowSensorsSelectionMask(ShdlcConnection aConnection, byte aSlaveAdr, byte aMask) {
            var txData = new byte[2];
            txData[0] = 0x04; // Sub-command flowSensorsSelectionMask
            txData[1] = aMask;
            Transceive(aConnection, aSlaveAdr, 100, 0x67, txData);
        }

        public static void GetFlowSensorsSelectionMask(ShdlcConnection aConnection, byte aSlaveAdr, out byte aMask) {
            byte[] rxData;
            // Reads the mask back as a single byte.
            Transceive(aConnection, aSlaveAdr, 100, 0x67,
                        new byte[] {
                            0x84 // Sub-command flowSensorsSelectionMask
                        },
                        out rxData, 1);
            aMask = rxData[0];
        }


        /// <summary>
        /// Perform a SHDLC transceive.
        /// </summary>
        /// <remarks>Throws an exception in case any problems occurred while transceiving.</remarks>
        private static void Transceive(ShdlcConnection aConnection, byte aSlaveAdr, int aResponseTimeoutMs, byte aCommand, byte[] aTxData) {
            // The received data is discarded, and since the expected length is 0, any reply
            // carrying data raises the length exception.
            byte[] dummy;
            Transceive(aConnection, aSlaveAdr, aResponseTimeoutMs, aCommand, aTxData, out dummy, 0);
        }

        private static void Transceive(ShdlcConnection aConnection, byte aSlaveAdr, int aResponseTimeoutMs, byte aCommand, 
            byte[] aTxData, out byte[] aRxData, int aResponseLength) {
            // Minimum and maximum are both set to aResponseLength with modulus 1, so the length
            // must match exactly; e.g. with 4, a 3- or 5-byte reply throws.
            Transceive(aConnection, aSlaveAdr, aResponseTimeoutMs, aCommand, aTxData, out aRxData, aResponseLength, aResponseLength, 1);
        }

        /// <summary>
        /// Core exchange that every managed method ends in; the default modulus of 1 lets callers
        /// give a plain length range.
        /// </summary>
        private static void Transceive(ShdlcConnection aConnection, byte aSlaveAdr, int aResponseTimeoutMs, byte aCommand, byte[] aTxData, 
            out byte[] aRxData, int aResponseLengthMin, int aResponseLengthMax, int aResponseLengthMod = 1) {
            try {
                byte aMiso;
                // The connection performs the request and response; only the response data is used
                // afterwards.
                aConnection.Transceive(aSlaveAdr, aResponseTimeoutMs, aCommand, aTxData, out aMiso, out aRxData);
            } catch(ShdlcException e) {
                // Only ShdlcException is converted, keeping its ErrorCode; any other exception
                // type passes through unchanged.
                throw new SFC5xxxException(e.ErrorCode);
            }
            // Checks that the length lies within [min, max] and is a multiple of the modulus, e.g.
            // with 0, 255 and 8: 16 passes, 12 fails (12 % 8 = 4), and 256 fails.
            if(aRxData.Length < aResponseLengthMin || aRxData.Length > aResponseLengthMax || aRxData.Length % aResponseLengthMod != 0) {
                throw new SFC5xxxException(0x0404u);
            }
        }

        /// <summary>
        /// Writes the value most significant byte first at index..index+7; the buffer must have
        /// room there or Array.Copy throws ArgumentException.
        /// </summary>
        private static void WriteUInt64ToBuffer(ref byte[] buffer, int index, UInt64 value) {
            var temp = BitConverter.GetBytes(value);
            // GetBytes returns host byte order, so little-endian hosts reverse it; e.g.
            // 0x0102030405060708 is written as 01 02 … 08.
            if(BitConverter.IsLittleEndian){
                Array.Reverse(temp);    
            }
            Array.Copy(temp, 0, buffer, index, 8);
        }
        
        /// <summary>
        /// Big-endian 4-byte write, e.g. 5 becomes 00 00 00 05.
        /// </summary>
        private static void WriteUInt32ToBuffer(ref byte[] buffer, int index, UInt32 value) {
            var temp = BitConverter.GetBytes(value);
            if(BitConverter.IsLittleEndian){
                Array.Reverse(temp);    
            }
            Array.Copy(temp, 0, buffer, index, 4);
        }

        /// <summary>
        /// Writes the IEEE 754 single-precision bit pattern big-endian, e.g. 1.0f becomes 3F 80 00
        /// 00.
        /// </summary>
        private static void WriteFloatToBuffer(ref byte[] buffer, int index, float value) {
            var temp = BitConverter.GetBytes(value);
            if(BitConverter.IsLittleEndian){
                Array.Reverse(temp);    
            }
            Array.Copy(temp, 0, buffer, index, 4);
        }
        
        /// <summary>
        /// Places values[i] at index + 4i, e.g. index 1 with three values fills bytes 1–12.
        /// </summary>
        private static void WriteFloatArrayToBuffer(ref byte[] buffer, int index, float[] values) {
            for(int i = 0; i < values.Length; i++){
                WriteFloatToBuffer(ref buffer,  i * 4 + index, values[i]);
            }
        }
        
        private static float ReadFloatFromBuffer(ref byte[] buffer, int index) {
            var temp = new byte[4];
            // Copying into a temporary array first keeps the source buffer unchanged by the
            // reversal below.
            Array.Copy(buffer, index, temp, 0, 4);
            // Reverses the big-endian wire order into little-endian host order; big-endian hosts
            // read the bytes as they are.
            if(BitConverter.IsLittleEndian){
                Array.Reverse(temp);    
            }
            return BitConverter.ToSingle(temp, 0);
        }
        
        private static float[] ReadFloatArrayFromBuffer(ref byte[] buffer, int index) {
            // Count is the remaining length over 4, e.g. 10 bytes from index 2 give 2 floats, and
            // a leftover of fewer than 4 bytes is ignored.
            var values = new float[(buffer.Length - index) / 4];
            for(int i = 0; i < values.Length; i++){
                values[i] = ReadFloatFromBuffer(ref buffer, i*4 + index);
            }
            return values;
        }

        private static UInt16 ReadUInt16FromBuffer(ref byte[] buffer, int index) {
            var temp = new byte[2];
            // Reads two bytes big-endian, e.g. 00 2A gives 42; the index must leave 2 bytes in the
            // buffer.
            Array.Copy(buffer, index, temp, 0, 2);
            if(BitConverter.IsLittleEndian){
                Array.Reverse(temp);    
            }
            return BitConverter.ToUInt16(temp, 0);
        }
    }
}
