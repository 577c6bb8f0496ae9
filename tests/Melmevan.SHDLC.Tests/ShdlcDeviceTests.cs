/*
 * Tests the general SHDLC device commands through SFC5xxxDevice against the simulated devices on a
 * fresh port from StandInBus. Each test builds device objects with Device(address) on the shared
 * Connection, so they all use one port. Changes made over that port, such as a moved address or a
 * new baud rate, decide which later objects in the same test still get an answer. The firmware
 * tests write temporary hex files and delete them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melmevan.SHDLC;
using Melmevan.SHDLC.SFC5xxx;
using Xunit;

namespace Melmevan.SHDLC.Tests
{
  /// <summary>
  /// Jobs 6 to 13 of any SHDLC device, through SFC5xxxDevice, and the rules they rest on.
  /// </summary>
  public class ShdlcDeviceTests : StandInBus
  {
    [Fact]
    public void Identity()
    {
      var device = Device();
      // The simulated device at address 0 reports firmware 1.63 and the one at address 3 reports
      // 1.30, which is why the two version strings differ.
      Assert.Equal(ProductType.SFC5xxx, device.ProductType);
      Assert.Equal(1, device.ProductSubType);
      device.ProductName = "Line 2 MFC";
      device.ArticleCode = "A-17";
      device.SerialNumber = "S-0042";
      Assert.Equal("Line 2 MFC", device.ProductName);
      Assert.Equal("A-17", device.ArticleCode);
      Assert.Equal("S-0042", device.SerialNumber);

      DeviceVersion version = device.Version;
      Assert.Equal(1, version.FwMajor);
      Assert.Equal(63, version.FwMinor);
      Assert.False(version.FwDebugState);
      Assert.Equal("1.63", device.FirmwareVersion.ToString());
      Assert.Equal("1.30", Device(3).FirmwareVersion.ToString());
      // The device starts fresh with each test's port, so its up time is still small.
      Assert.InRange(device.SystemUpTime, 0, 5);
    }

    [Fact]
    public void ErrorStateKeepsTheLastErrorUntilCleared()
    {
      var device = Device();
      Assert.Equal(0u, device.GetErrorState(false, out byte lastError));
      Assert.Equal(0, lastError);
      // The device rejects command 0x7F, so Transceive throws and the device is left holding an
      // error code to read back.
      Assert.Throws<SFC5xxxException>(() => device.Transceive(100, 0x7F, new byte[] { 0x00 }, out byte state, out byte[] rx));
      // Passing true makes this read also clear the stored error, so the read with false that
      // follows sees 0.
      device.GetErrorState(true, out lastError);
      Assert.Equal(0x02, lastError); // unknown command
      device.GetErrorState(false, out lastError);
      Assert.Equal(0, lastError);
    }

    [Fact]
    public void ReplyDelay()
    {
      var device = Device();
      device.ReplyDelay = 1200;
      Assert.Equal(1200, device.ReplyDelay);
    }

    [Fact]
    public void ResetKeepsSettingsAndFactoryResetRestoresThem()
    {
      var device = Device();
      device.ReplyDelay = 300;
      // The reply delay is kept over Reset but the access level is not, because the level is
      // volatile; only FactoryReset brings the delay back to 0.
      device.SetAccessLevel(2, 0);
      device.Reset();
      Assert.Equal(300, device.ReplyDelay);
      Assert.Equal(0, device.GetAccessLevel()); // volatile
      device.FactoryReset();
      Assert.Equal(0, device.ReplyDelay);
    }

    [Fact]
    public void Addresses()
    {
      var device = Device();
      Assert.Equal(0, device.GetDeviceAddress(AddressType.Device));
      // DriverAndDevice moves the device and also points this object at the new address, so the
      // read-backs at 7 still reach it.
      device.SetDeviceAddress(AddressType.DriverAndDevice, 7);
      Assert.Equal(7, device.GetDeviceAddress(AddressType.Driver));
      Assert.Equal(7, device.GetDeviceAddress(AddressType.Device));
      device.SetDeviceAddress(AddressType.Device, 8); // the device moves, the driver stays at 7
      Assert.Equal(7, device.GetDeviceAddress(AddressType.Driver));
      // Pointing the driver at 8 lets this object reach the device it moved there two lines
      // before.
      device.SetDeviceAddress(AddressType.Driver, 8);
      Assert.Equal(8, device.GetDeviceAddress(AddressType.Device));
      // Address 255 is refused, and DriverAndDevice cannot be read because it names two addresses
      // at once.
      Assert.Throws<Exception>(() => device.SetDeviceAddress(AddressType.Device, 255));
      Assert.Throws<Exception>(() => device.GetDeviceAddress(AddressType.DriverAndDevice));
    }

    [Fact]
    public void ADeviceMovedToANewAddressAnswersThereOnly()
    {
      Device().SetDeviceAddress(AddressType.Device, 20);
      // After the move, a new object at address 0 gets no answer.
      Assert.Throws<ShdlcException>(() => Device(0).ProductName);
      Assert.Equal(20, Device(20).GetDeviceAddress(AddressType.Device));
      // The scan from 0 to 30 finds only the untouched device at 3 and the moved device at 20.
      Assert.Equal(new byte[] { 3, 20 }, Connection.ScanForDevices(0, 30, 10, false).ConvertAll(d => d.DeviceAddress).ToArray());
    }

    [Fact]
    public void BaudRates()
    {
      var device = Device();
      Assert.Equal(115200, device.GetBaudrate());
      // Passing true makes the connection follow the device to 57600, so the next read works. The
      // device at 3 stays at 115200 and can no longer be reached.
      device.SetBaudrate(57600, true);
      Assert.Equal(57600, device.GetBaudrate());
      Assert.Throws<ShdlcException>(() => Device(3).ProductName); // still at 115200
      Assert.Throws<ShdlcException>(() => device.SetBaudrate(12345, true));

      // the broadcast reaches the devices listening at the port's baud rate: the one at 0
      bool allAnswered = ShdlcDevice.BroadcastSetBaudrate(Connection, new[] { 0, 3 }, out Dictionary<int, int> answers, 19200);
      // Only the device at 0 answers, with 0, so the result is false. The device at 0 then reads
      // 19200, so the connection moved with it.
      Assert.False(allAnswered);
      Assert.Equal(0, answers[0]);
      Assert.NotEqual(0, answers[3]);
      Assert.Equal(19200, device.GetBaudrate());
      // Address 300 does not fit in a byte and is rejected before any broadcast.
      Assert.Throws<Exception>(() => ShdlcDevice.BroadcastSetBaudrate(Connection, new[] { 300 }, out answers, 19200));
    }

    [Fact]
    public void ABaudRateChangedWithoutTheDriverNeedsTheDriverToFollow()
    {
      var device = Device();
      // Passing false leaves the port at 115200, so reads fail until the port is reopened at
      // 38400. The same device object works again after the reopen.
      device.SetBaudrate(38400, false);
      Assert.Throws<ShdlcException>(() => device.GetBaudrate());
      Connection.ClosePort();
      Connection.Open(Port, 38400, true);
      Assert.Equal(38400, device.GetBaudrate());
    }

    [Fact]
    public void AccessLevels()
    {
      var device = Device();
      device.SetAccessLevel(1, 0x1234);
      Assert.Equal(1, device.GetAccessLevel());
      // This overload sets the level as volatile, and the out parameter of GetAccessLevel reports
      // that flag back.
      device.SetAccessLevel(2, true, 0x1234);
      Assert.Equal(2, device.GetAccessLevel(out bool volatileInfo));
      Assert.True(volatileInfo);
      Assert.Throws<ShdlcException>(() => device.SetAccessLevel(9, 0));
    }

    /// <summary>
    /// Writes each record as one line of a new temporary file; the caller must delete the file.
    /// </summary>
    private static string HexFile(params string[] aRecords)
    {
      string path = Path.GetTempFileName();
      File.WriteAllLines(path, aRecords);
      return path;
    }

    [Fact]
    public void FirmwareUpdateReportsProgress()
    {
      var device = Device();
      string hex = HexFile(":10010000214601360121470136007EFE09D2190140", ":100110002146017E17C20001FF5F16002148011928",
        ":00000001FF");
      var progress = new List<uint>();
      // Progress is reported through the callback as a percentage that ends at 100.
      device.UpdateFirmware(hex, Microcontroller.STM32, p => progress.Add(p));
      Assert.Equal(new uint[] { 33, 66, 100 }, progress);
      device.UpdateFirmwareEmergency(hex, Microcontroller.STM32, p => { });
      File.Delete(hex);
    }

    [Fact]
    public void FirmwareUpdateRejectsMissingAndMalformedFiles()
    {
      var device = Device();
      // A file that does not exist is reported as a ShdlcException, the same as a malformed file.
      Assert.Throws<ShdlcException>(() => device.UpdateFirmware("/nonexistent/fw.hex", Microcontroller.STM32, p => { }));
      string[][] broken =
      {
        new[] { ":10010000214601360121470136007EFE09D2190141", ":00000001FF" }, // checksum
        new[] { "10010000214601360121470136007EFE09D2190140", ":00000001FF" },  // no ':'
        new[] { ":10010000214601360121470136007EFE09D21901", ":00000001FF" },   // short record
        new[] { ":10010000214601360121470136007EFE09D2190140" },                // no end of file record
      };
      foreach (string[] records in broken)
      {
        string hex = HexFile(records);
        Assert.Throws<ShdlcException>(() => device.UpdateFirmware(hex, Microcontroller.STM32, p => { }));
        File.Delete(hex);
      }
    }

    [Fact]
    public void FirmwareGate()
    {
      // The check is strictly newer than the given version, so on 1.63 it passes for 1.62 and
      // fails for 1.63. A negative major number is rejected.
      Assert.True(Device(0).IsFirmwareOnDeviceNewerThan(1, 62));
      Assert.False(Device(0).IsFirmwareOnDeviceNewerThan(1, 63));
      Assert.Throws<Exception>(() => Device(0).IsFirmwareOnDeviceNewerThan(-1, 0));
    }

    [Fact]
    public void ADeviceWithOldFirmwareRefusesGatedCalls()
    {
      var old = Device(3);
      // DeviceNetMacId needs 1.40, and the exception carries both the device's version and the
      // required one.
      var ex = Assert.Throws<CmdNotSupportedByFwException>(() => old.DeviceNetMacId);
      Assert.Equal("1.30", ex.DeviceFwVersion.ToString());
      Assert.Equal("1.40", ex.MinRequiredFwVersion.ToString());
      Assert.Throws<CmdNotSupportedByFwException>(() => old.ReadMeasuredValues2Sensors(DataScaling.Normalized, out float f1, out float f2));

      old.SetDeviceAddress(AddressType.Driver, 0); // the same object, pointed at the new firmware and back
      Assert.Equal("1.63", old.FirmwareVersion.ToString());
      // The gate checks the version of the device the object now points at, so the call passes at
      // address 0 and fails again once the object is back at 3.
      old.ReadMeasuredValues2Sensors(DataScaling.Normalized, out float flow1, out float flow2);
      old.SetDeviceAddress(AddressType.Driver, 3);
      Assert.Throws<CmdNotSupportedByFwException>(() => old.ReadMeasuredValues2Sensors(DataScaling.Normalized, out flow1, out flow2));
    }
  }
}
