/*
 * Exercises the SFC5xxx device wrapper on the base class's bus. Device() returns the device at 0,
 * Device(3) returns one whose firmware lacks the newer calls, and Device(9) uses an address where
 * nothing answers. Most tests write a value and read it back, so a failure points at a getter and
 * setter pair or at the scaling between them. Device answers and bus faults both come back as
 * SFC5xxxException, firmware gates as CmdNotSupportedByFwException, and bad arguments as a plain
 * Exception.
 */
using System;
using System.Linq;
using System.Threading;
using Melmevan.SHDLC;
using Melmevan.SHDLC.SFC5xxx;
using Xunit;

namespace Melmevan.SHDLC.Tests
{
  /// <summary>
  /// Jobs 14 to 27 of the SFC5xxx mass flow controller (and its parts of jobs 4 and 5), and the rules they rest on.
  /// The factory calibration of the device at 0 is "Air", 100 mln/min.
  /// </summary>
  public class SFC5xxxDeviceTests : StandInBus
  {
    /// <summary>
    /// Reverses BitConverter's host-order bytes; on a little-endian host this gives big-endian
    /// order, so 0.25f (0x3E800000) becomes 3E 80 00 00.
    /// </summary>
    private static byte[] BigEndian(float aValue)
    {
      byte[] bytes = BitConverter.GetBytes(aValue);
      Array.Reverse(bytes);
      return bytes;
    }

    [Fact]
    public void RawFramesAndErrorTexts()
    {
      var device = Device();
      // The data is one sub-command byte followed by the float's four bytes, and the read-back
      // sub-command returns those same four bytes.
      device.Transceive(100, 0x60, new byte[] { 0x05 }.Concat(BigEndian(0.25f)).ToArray(), out byte state, out byte[] rx);
      device.Transceive(100, 0x60, new byte[] { 0x06 }, out state, out rx);
      Assert.Equal(BigEndian(0.25f), rx);
      // Null data sends a frame without data, which the device refuses, and the wrapper raises
      // SFC5xxxException rather than ShdlcException.
      var noData = Assert.Throws<SFC5xxxException>(() => device.Transceive(100, 0x30, null, out state, out rx));
      Assert.Equal(Connection.TranslateErrorCode(0x0301), noData.Message); // the device's answer to a frame without data
      // A fault at the SHDLC layer, such as a bus timeout, also comes back as SFC5xxxException.
      var ex = Assert.Throws<SFC5xxxException>(() => Device(9).Transceive(100, 0x60, new byte[] { 0x06 }, out state, out rx));
      Assert.Equal(Connection.TranslateErrorCode(0x0201), ex.Message); // the SHDLC text of a timeout

      // The device's translation knows its own codes and passes SHDLC codes through to the same
      // text the connection gives.
      Assert.Contains("wrong length", device.TranslateErrorCode(0x0404));
      Assert.Equal(Connection.TranslateErrorCode(0x0201), device.TranslateErrorCode(0x0201));
    }

    [Fact]
    public void FlowInEachScaling()
    {
      var device = Device();
      // With a fullscale of 100 mln/min, a normalized value of 0.5 reads back as 50 physical.
      device.SetSetpoint(0.5f, DataScaling.Normalized);
      Assert.Equal(0.5f, device.ReadMeasuredValue(DataScaling.Normalized));
      Assert.Equal(50f, device.ReadMeasuredValue(DataScaling.Physical));
      // In ln/min the same 50 mln/min is 0.05, compared to five decimals.
      device.UserDefinedMediumUnit = new MediumUnit(UnitPrefix.None, Unit.NormLiter, UnitTimebase.Minute);
      Assert.Equal(0.05f, device.ReadMeasuredValue(DataScaling.UserDefined), 5);
      // Both flow sensors report the same 50 at this flow.
      device.ReadMeasuredValues2Sensors(DataScaling.Physical, out float flow1, out float flow2);
      Assert.Equal(50f, flow1);
      Assert.Equal(50f, flow2);
    }

    [Fact]
    public void UserDefinedScalingNeedsFirmware140()
    {
      var old = Device(3);
      // Physical scaling still works on the older firmware, and it reads 0 because no setpoint was
      // set there.
      Assert.Equal(0f, old.ReadMeasuredValue(DataScaling.Physical));
      // User-defined scaling is refused alike for reads, setpoints and buffer reads.
      Assert.Throws<CmdNotSupportedByFwException>(() => old.ReadMeasuredValue(DataScaling.UserDefined));
      Assert.Throws<CmdNotSupportedByFwException>(() => old.SetSetpoint(1f, DataScaling.UserDefined));
      Assert.Throws<CmdNotSupportedByFwException>(() => old.ReadMeasuredValueBuffer(DataScaling.UserDefined, out uint l, out uint r, out float t));
    }

    [Fact]
    public void Buffers()
    {
      var device = Device();
      device.SetSetpoint(20f, DataScaling.Physical);
      // The default buffer holds measured flow, setpoint and sensor temperature, and the fourth
      // channel is off.
      Assert.Equal(new[] { SignalType.MeasuredFlow, SignalType.Setpoint, SignalType.SensorTemperature, SignalType.None },
        device.SignalBufferChannelConfiguration);
      device.SignalBufferSlowdownFactor = 1; // 1 ms, empties the buffers
      Assert.Equal(1, device.SignalBufferSlowdownFactor);
      // At 1 ms per sample, about 120 samples pile up, which is more than one read returns.
      Thread.Sleep(120);

      float[] values = device.ReadMeasuredValueBuffer(DataScaling.Physical, out uint lost, out uint remaining, out float samplingTime);
      // One read returns 60 values, at least 50 more must still be waiting (which leaves slack for
      // timing), and none were lost.
      Assert.Equal(60, values.Length);
      Assert.All(values, v => Assert.Equal(20f, v));
      Assert.True(remaining >= 60 - 10, "remaining " + remaining);
      Assert.Equal(0u, lost);
      // The sampling time is given in seconds, so 1 ms reads as 0.001.
      Assert.Equal(0.001f, samplingTime, 6);

      float[][] signals = device.ReadSignalBuffer(DataScaling.Normalized, out lost, out remaining, out samplingTime);
      // Only the three enabled channels come back, 20 samples each and 60 values in all; flow and
      // setpoint scale to 20/100 = 0.2, while the temperature stays in °C.
      Assert.Equal(3, signals.Length);
      Assert.All(signals, s => Assert.Equal(20, s.Length));
      Assert.Equal(0.2f, signals[0][0], 5);
      Assert.Equal(0.2f, signals[1][19], 5);
      Assert.Equal(device.GetSensorTemperatureInCelsius(), signals[2][5]);

      // Samples pending before the clear are those still remaining plus the 20 just read; fewer
      // remain afterwards, so ClearSignalBuffer dropped them.
      uint before = remaining + 20;
      device.ClearSignalBuffer();
      signals = device.ReadSignalBuffer(DataScaling.Normalized, out lost, out remaining, out samplingTime);
      Assert.True(remaining + signals[0].Length < before);
    }

    [Fact]
    public void Setpoints()
    {
      var device = Device();
      device.SetSetpoint(25f, DataScaling.Physical);
      Assert.Equal(25f, device.GetSetpoint(DataScaling.Physical));
      // Here the measured value follows the setpoint at once, so the combined call returns 80.
      Assert.Equal(80f, device.SetSetpointAndReadMeasuredValue(80f, DataScaling.Physical));
      device.SetSetpointAndReadMeasuredValues2Sensors(0.1f, DataScaling.Normalized, out float flow1, out float flow2);
      Assert.Equal(0.1f, flow1);
      Assert.Equal(0.1f, flow2);
    }

    [Fact]
    public void APhysicalSetpointIsKeptNormalized()
    {
      var device = Device();
      // A setpoint of 25 out of 100 is kept as 0.25, so with the fullscale set to 50 the physical
      // setpoint becomes 0.25 × 50 = 12.5.
      device.SetSetpoint(25f, DataScaling.Physical);
      Assert.Equal(0.25f, device.GetSetpoint(DataScaling.Normalized));
      device.McbFullscaleFlow = 50f;
      Assert.Equal(12.5f, device.GetSetpoint(DataScaling.Physical));
    }

    [Fact]
    public void SetpointSources()
    {
      var device = Device();
      device.SetSetpoint(0.4f, DataScaling.Normalized);
      // SetpointPersist lets the setpoint survive the Reset further down.
      device.SetpointDigitalConfiguration = new SetpointDigitalConfig { SetpointPersist = true };
      Assert.True(device.SetpointDigitalConfiguration.SetpointPersist);

      // The arguments are the waveform, the low and high setpoints, then the high and low times in
      // ms.
      device.SetpointGeneratorConfiguration = new SetpointGeneratorConfig(SetpointGeneratorWaveform.Square, 0.1f, 0.9f, 500f, 250f);
      SetpointGeneratorConfig square = device.SetpointGeneratorConfiguration;
      Assert.Equal(SetpointGeneratorWaveform.Square, square.Waveform);
      Assert.Equal(0.9f, square.SetpointHigh);
      Assert.Equal(250f, square.LowTimeMs);
      // The high-resolution sine keeps fractional milliseconds even beyond 60 s.
      device.SetpointGeneratorConfiguration = new SetpointGeneratorConfig(SetpointGeneratorWaveform.SineHighPeriodRes, 0.2f, 0.8f, 60000.5f, 30000.25f);
      SetpointGeneratorConfig sine = device.SetpointGeneratorConfiguration;
      Assert.Equal(SetpointGeneratorWaveform.SineHighPeriodRes, sine.Waveform);
      Assert.Equal(0.2f, sine.SetpointLow);
      Assert.Equal(60000.5f, sine.HighTimeMs);
      Assert.Equal(30000.25f, sine.LowTimeMs);

      device.SetpointInputSource = SetpointSource.Analog;
      // The volatile source overrides the stored one until Reset, which brings Analog back.
      device.SetpointInputSourceVolatile = SetpointSource.Generated;
      Assert.Equal(SetpointSource.Generated, device.SetpointInputSource);
      device.Reset();
      Assert.Equal(SetpointSource.Analog, device.SetpointInputSource); // the volatile source is gone
      Assert.Equal(0.4f, device.GetSetpoint(DataScaling.Normalized)); // the setpoint persists
      // 9 is not a SetpointSource value, and the device rejects it.
      Assert.Throws<SFC5xxxException>(() => device.SetpointInputSource = (SetpointSource)9);
    }

    [Fact]
    public void Calibrations()
    {
      var device = Device();
      // There are eight flash locations, 0 to 7; sensor calibration field 0 is linked to location
      // 0 and field 2 to none (-1).
      Assert.Equal(8, device.NumberOfFlashLocations);
      Assert.Equal(0, device.ActiveCalibration);
      Assert.Equal(0, device.GetLinkedFlashLocationOfSensorCalibField(0));
      Assert.Equal(-1, device.GetLinkedFlashLocationOfSensorCalibField(2));

      // Saving field 2 to location 4 also links them, and location 4 then holds a valid
      // calibration described as "Ar" with a fullscale of 2 ln/min.
      device.SaveCalibration(2, 4);
      Assert.Equal(4, device.GetLinkedFlashLocationOfSensorCalibField(2));
      CalibInfo saved = device.GetFlashCalibInfo(4);
      Assert.True(saved.CalibValid);
      Assert.Equal(4, saved.FlashLocation);
      Assert.Equal("Ar", saved.MediumDescription);
      Assert.Equal(new MediumUnit(UnitPrefix.None, Unit.NormLiter, UnitTimebase.Minute), saved.MediumUnit);
      Assert.Equal(2f, saved.FullscaleFlow);
      Assert.Equal("Melmevan", saved.InitialCalibConditions.Company);
      Assert.Equal(new DateTime(2026, 1, 15, 10, 30, 0), saved.InitialCalibConditions.DateAndTime);
      Assert.Equal(DateTime.MinValue, saved.RecalibrationConditions.DateAndTime); // never re-calibrated
      Assert.NotEqual(0, saved.ThermalConductReference);

      // LoadCalibration copies location 4 into the current calibration but leaves
      // ActiveCalibration at 0.
      device.LoadCalibration(4);
      Assert.Equal("Ar", device.GetCurrentCalibInfo().MediumDescription);
      Assert.Equal(0, device.ActiveCalibration);
      // Selecting location 1 loads it, so the current info shows its "N2" medium and its 200
      // fullscale.
      device.ActiveCalibration = 1;
      CalibInfo current = device.GetCurrentCalibInfo();
      Assert.Equal("N2", current.MediumDescription);
      Assert.Equal(-1, current.FlashLocation);
      Assert.Equal(200f, device.McbFullscaleFlow);
      // LoadAndSelectCalibration both loads location 4 and makes it active.
      device.LoadAndSelectCalibration(4);
      Assert.Equal(4, device.ActiveCalibration);

      // Location 5 holds no valid calibration, so selecting it fails, and location 8 lies past the
      // last one.
      Assert.False(device.GetFlashCalibInfo(5).CalibValid);
      Assert.Throws<SFC5xxxException>(() => device.LoadAndSelectCalibration(5));
      Assert.Throws<SFC5xxxException>(() => device.GetFlashCalibInfo(8));
    }

    [Fact]
    public void CalibrationDataInFlash()
    {
      var device = Device();
      // Each location holds 16384 bytes, and copying location 0's bytes to 3 also carries over its
      // medium description.
      byte[] air = device.ReadCalibrationDataFromFlash(0);
      Assert.Equal(16384, air.Length);
      device.WriteCalibrationDataToFlash(3, air);
      Assert.Equal(air, device.ReadCalibrationDataFromFlash(3));
      Assert.Equal("Air", device.GetFlashCalibInfo(3).MediumDescription);

      // Deleting fills the location with 0xFF and leaves no backup to restore; location 40 lies
      // beyond the flash.
      device.DeleteCalibrationDataOnFlash(3);
      Assert.All(device.ReadCalibrationDataFromFlash(3), b => Assert.Equal(0xFF, b));
      Assert.False(device.GetFlashCalibInfo(3).CalibValid);
      Assert.Equal(CalibrationBackupSate.NoBackupAvailable, device.GetCalibrationBackupState(3));
      Assert.Throws<SFC5xxxException>(() => device.RestoreCalibrationBackup(3));
      Assert.Throws<SFC5xxxException>(() => device.WriteCalibrationDataToFlash(40, air)); // beyond the flash

      device.WriteCalibrationDataToFlash(3, new byte[] { 1, 2, 3, 4 }); // a shorter block: the rest of the location stays cleared
      byte[] written = device.ReadCalibrationDataFromFlash(3);
      Assert.Equal(new byte[] { 1, 2, 3, 4 }, written[..4]);
      Assert.All(written[4..], b => Assert.Equal(0xFF, b));
    }

    [Fact]
    public void CalibrationBackups()
    {
      var device = Device();
      // Location 1 starts with a backup; deleting it without the backup invalidates it, and
      // restoring brings "N2" back.
      Assert.Equal(CalibrationBackupSate.BackupAvailable, device.GetCalibrationBackupState(1));
      device.DeleteCalibrationDataOnFlashWithoutBackup(1); // the backup half stays
      Assert.False(device.GetFlashCalibInfo(1).CalibValid);
      Assert.Equal(CalibrationBackupSate.BackupAvailable, device.GetCalibrationBackupState(1));
      device.RestoreCalibrationBackup(1);
      Assert.Equal("N2", device.GetFlashCalibInfo(1).MediumDescription);
      // The older firmware at 3 does not offer the backup state.
      Assert.Throws<CmdNotSupportedByFwException>(() => Device(3).GetCalibrationBackupState(1));
    }

    [Fact]
    public void MediumData()
    {
      var device = Device();
      // The Mcb properties act on the current calibration, as GetCurrentCalibInfo shows the new
      // description.
      device.McbMediumId = 42;
      device.McbMediumDescription = "Helium";
      device.McbMediumUnit = new MediumUnit(UnitPrefix.None, Unit.Liter, UnitTimebase.Hour);
      device.McbFullscaleFlow = 3.5f;
      Assert.Equal(42u, device.McbMediumId);
      Assert.Equal("Helium", device.McbMediumDescription);
      Assert.Equal(new MediumUnit(UnitPrefix.None, Unit.Liter, UnitTimebase.Hour), device.McbMediumUnit);
      Assert.Equal(3.5f, device.McbFullscaleFlow);
      Assert.Equal("Helium", device.GetCurrentCalibInfo().MediumDescription);

      var recalib = new CalibConditions("Lab", "Ann", new DateTime(2026, 11, 2, 8, 15, 0), 21.5f, 3f, 1.5f, false, 0.5f, 0.2f);
      device.McbRecalibConditions = recalib;
      // CalibConditions compare field by field, so the whole struct round-trips, and the initial
      // conditions can be overwritten the same way.
      Assert.Equal(recalib, device.McbRecalibConditions);
      Assert.Equal("Melmevan", device.McbInitialCalibConditions.Company);
      device.McbInitialCalibConditions = recalib;
      Assert.Equal(recalib, device.GetCurrentCalibInfo().InitialCalibConditions);
    }

    [Fact]
    public void LinearizationPointsAreSortedByXOnWrite()
    {
      var device = Device();
      var config = new FlowLinearizationConfig(FlowLinearizationType.Linearization);
      config.SamplingPoints.Add(new LinearizationSamplingPoint(0.8f, 0.82f));
      config.SamplingPoints.Add(new LinearizationSamplingPoint(0.1f, 0.09f));
      config.SamplingPoints.Add(new LinearizationSamplingPoint(0.5f, 0.51f));
      // The points go in unsorted and come back sorted by x, with each y kept beside its x.
      device.McbFlowLinearizationConfiguration = config;

      FlowLinearizationConfig read = device.McbFlowLinearizationConfiguration;
      Assert.Equal(FlowLinearizationType.Linearization, read.LinearizationType);
      Assert.Equal(new[] { 0.1f, 0.5f, 0.8f }, read.SamplingPoints.Select(p => p.x));
      Assert.Equal(new[] { 0.09f, 0.51f, 0.82f }, read.SamplingPoints.Select(p => p.y));
    }

    [Fact]
    public void ThermalConductivity()
    {
      var device = Device();
      // McbThermalConductReference and GetMCBDataThermalConductReference read the same stored
      // value.
      device.McbThermalConductReference = 12345;
      Assert.Equal(12345, device.McbThermalConductReference);
      Assert.Equal(12345, device.GetMCBDataThermalConductReference());
      device.McbThermalConductReferenceTemperature = 25f;
      Assert.Equal(25f, device.McbThermalConductReferenceTemperature);
      // Eight temperature compensation coefficients round-trip unchanged.
      float[] coefficients = { 1f, 0.5f, 0.25f, 0f, 0f, 0f, 0f, 0.125f };
      device.McbThermalConductTempCompCoefficients = coefficients;
      Assert.Equal(coefficients, device.McbThermalConductTempCompCoefficients);

      device.SetSetpoint(0.5f, DataScaling.Normalized);
      ushort closed = device.GetRawThermalConductivityWithClosedValve();
      // With flow, the raw value falls below the closed-valve value.
      Assert.True(device.GetRawThermalConductivity() < closed, "the flow cools the sensor");
      // Called with no arguments, it reads the same as with false and the high flow sensor.
      Assert.Equal(device.GetRawThermalConductivity(), device.GetRawThermalConductivity(false, FlowSensor.HighFlowSensor));
      // The closed-valve reading with no arguments equals the one taken with false and the low
      // flow sensor.
      Assert.Equal(closed, device.GetRawThermalConductivityWithClosedValve(false, FlowSensor.LowFlowSensor));
      Assert.NotEqual(closed, device.GetRawThermalConductivityWithClosedValve(true)); // taken at the reference temperature

      // The reference calibration stores the closed-valve reading and its temperature as the new
      // reference, which the current calibration info also shows.
      device.McbThermalConductivityReferenceCalibration(true, out ushort reference, out float temperature);
      Assert.Equal(closed, reference);
      Assert.Equal(reference, device.McbThermalConductReference);
      Assert.Equal(temperature, device.McbThermalConductReferenceTemperature);
      Assert.Equal(reference, device.GetCurrentCalibInfo().ThermalConductReference);
    }

    [Fact]
    public void RawSensorSignals()
    {
      var device = Device();
      // Raw flow rises with the flow, and with no argument it is the high flow sensor's value.
      ushort noFlow = device.GetRawFlow();
      device.SetSetpoint(0.5f, DataScaling.Normalized);
      Assert.True(device.GetRawFlow() > noFlow);
      Assert.Equal(device.GetRawFlow(), device.GetRawFlow(FlowSensor.HighFlowSensor));
      Assert.Equal(ushort.MaxValue, device.GetRawFlow(FlowSensor.LowFlowSensor)); // beyond its short range

      // Both sensors report the same temperature, and setting the inlet gas to 30 °C raises it by
      // 10 °C, to four decimals.
      float warm = device.GetSensorTemperatureInCelsius();
      Assert.Equal(warm, device.GetSensorTemperatureInCelsius(FlowSensor.LowFlowSensor));
      device.InletGasTemperature = 30f;
      Assert.Equal(warm + 10f, device.GetSensorTemperatureInCelsius(), 4);
    }

    [Fact]
    public void Valve()
    {
      var device = Device();
      ValveAmplifierConfig config = device.ValveAmplifierConfiguration;
      ValveAmplifierSettings settings = device.ValveAmplifierSettings;
      Assert.Equal(10f, config.Rshunt);
      Assert.True(settings.Sel3);
      Assert.False(settings.Sel1);
      // Rn parallel to Rsel3: 10000 || 20000 = 6666.7 Ohm; 10 / 3.3 * (1 + 100000 / 6666.7) * 1.0
      Assert.Equal(48.4848f, device.ValveIGain(), 3);

      device.ValveInputSource = ValveSource.UserDefined;
      device.ValveUserDefinedValue = 0.3f;
      Assert.Equal(ValveSource.UserDefined, device.ValveInputSource);
      Assert.Equal(0.3f, device.ValveUserDefinedValue);
    }

    [Fact]
    public void Interfaces()
    {
      var device = Device();
      // The device is an RS485 unit, yet its DeviceNet settings are still stored and read back;
      // the device rejects a MAC ID of 64.
      Assert.Equal(DeviceType.Rs485Shdlc, device.DeviceType);
      device.UseAddressSwitches = true;
      Assert.True(device.UseAddressSwitches);
      device.DeviceNetMacId = 12;
      device.DeviceNetBaudRate = DeviceNetBaudRates.DeviceNetRate250kBits;
      device.DeviceNetPolledIoProdAssembly = 3;
      device.DeviceNetPolledIoConsAssembly = 4;
      Assert.Equal(12, device.DeviceNetMacId);
      Assert.Equal(DeviceNetBaudRates.DeviceNetRate250kBits, device.DeviceNetBaudRate);
      Assert.Equal(3, device.DeviceNetPolledIoProdAssembly);
      Assert.Equal(4, device.DeviceNetPolledIoConsAssembly);
      Assert.Throws<SFC5xxxException>(() => device.DeviceNetMacId = 64);
    }

    [Fact]
    public void UserDefinedMedium()
    {
      var device = Device();
      // Until a user unit is set, the user-defined fullscale is in the calibration's mln/min.
      Assert.Equal(100f, device.UserDefinedMediumFullscale); // the calibration's unit
      var lnPerSecond = new MediumUnit(UnitPrefix.None, Unit.NormLiter, UnitTimebase.Second);
      // In ln/s, 100 mln/min = 0.1 ln/min = 0.1 / 60 ≈ 0.001667 ln/s.
      device.UserDefinedMediumUnit = lnPerSecond;
      Assert.Equal(lnPerSecond, device.UserDefinedMediumUnit);
      Assert.Equal(0.1f / 60f, device.UserDefinedMediumFullscale, 6); // 100 mln/min
    }

    [Fact]
    public void FlowController()
    {
      var device = Device();
      // A gain of 2.5 is kept as it is, while 1000 is clamped to 100 rather than rejected.
      device.UserControllerGain = 2.5f;
      Assert.Equal(2.5f, device.UserControllerGain);
      device.UserControllerGain = 1000f;
      Assert.Equal(100f, device.UserControllerGain); // limited
      Assert.Equal(FlowControllerType.PidController, device.CurrentFlowControllerType);
      // The default coefficients start out equal to the current ones, and writing the current ones
      // leaves the defaults alone; four values are accepted, while 21 throw a plain Exception.
      float[] defaults = device.DefaultFlowControllerCoefficients;
      Assert.Equal(defaults, device.CurrentFlowControllerCoefficients);
      device.CurrentFlowControllerCoefficients = new[] { 1f, 2f, 3f, 4f };
      Assert.Equal(new[] { 1f, 2f, 3f, 4f }, device.CurrentFlowControllerCoefficients);
      Assert.Equal(defaults, device.DefaultFlowControllerCoefficients);
      Assert.Throws<Exception>(() => device.CurrentFlowControllerCoefficients = new float[21]);

      // Pressure-dependent gain and gas temperature compensation round-trip together with their
      // input values.
      device.UsePressureDependentGain = true;
      device.InletPressure = 4.5f;
      device.UseGasTemperatureCompensation = true;
      device.InletGasTemperature = 35f;
      Assert.True(device.UsePressureDependentGain);
      Assert.Equal(4.5f, device.InletPressure);
      Assert.True(device.UseGasTemperatureCompensation);
      Assert.Equal(35f, device.InletGasTemperature);
    }

    [Fact]
    public void UserMemory()
    {
      var device = Device();
      // Only the first 4 of the 5 bytes are written, at addresses 10 to 13, and reading 6 bytes
      // from 9 shows 0xFF on each side.
      device.WriteUserMemory(10, 4, new byte[] { 1, 2, 3, 4, 5 });
      Assert.Equal(new byte[] { 0xFF, 1, 2, 3, 4, 0xFF }, device.ReadUserMemory(9, 6));
      // A count larger than the data throws a plain Exception, and reading 16 bytes from 120 runs
      // past the user memory.
      Assert.Throws<Exception>(() => device.WriteUserMemory(0, 4, new byte[3]));
      Assert.Throws<SFC5xxxException>(() => device.ReadUserMemory(120, 16));
    }
  }
}
