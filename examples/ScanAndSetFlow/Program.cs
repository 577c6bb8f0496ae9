/*
 * Takes an optional port configuration and setpoint from the command line, opens an SHDLC
 * connection, scans the bus and prints every device that answers. The first device in the scan
 * result gets the setpoint in physical units. Its identity and measured flow are then printed and
 * the port is closed. Exit code 1 means the port could not be opened or no device answered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Melmevan.SHDLC;
using Melmevan.SHDLC.SFC5xxx;

namespace Melmevan.SHDLC.Examples
{
  /// <summary>
  /// Opens a port, lists the devices on the bus, sets a setpoint on the first one and prints its flow.
  /// Usage: ScanAndSetFlow ["COM1, 115200, echoOn" [setpoint in physical units]]
  /// </summary>
  public static class Program
  {
    public static int Main(string[] aArgs)
    {
      string portConfig = aArgs.Length > 0 ? aArgs[0] : "COM1, 115200, echoOn";
      // The invariant culture makes "12.5" parse the same on every locale. A malformed value
      // throws before the port is opened.
      float setpoint = aArgs.Length > 1 ? float.Parse(aArgs[1], CultureInfo.InvariantCulture) : 50f;

      var connection = new ShdlcConnection();
      try
      {
        connection.Open(portConfig);
      }
      catch (ShdlcException ex)
      {
        Console.Error.WriteLine("Can't open \"" + portConfig + "\": " + ex.Message);
        return 1;
      }

      List<DeviceListEntry> devices = connection.ScanForDevices(0, 254, 100, false);
      foreach (DeviceListEntry entry in devices)
      {
        Console.WriteLine("Device at address " + entry.DeviceAddress + ": " + entry.ProductName + ", article " + entry.ArticleCode
          + ", serial number " + entry.SerialNumber);
      }
      if (devices.Count == 0)
      {
        Console.Error.WriteLine("No device found on " + portConfig + ".");
        // The port is already open here, so it is closed before the early return.
        connection.ClosePort();
        return 1;
      }

      var device = new SFC5xxxDevice(connection, devices[0].DeviceAddress);
      Console.WriteLine("Product name: " + device.ProductName);
      Console.WriteLine("Serial number: " + device.SerialNumber);
      Console.WriteLine("Firmware version: " + device.FirmwareVersion);
      device.SetSetpoint(setpoint, DataScaling.Physical);
      Console.WriteLine("Setpoint: " + setpoint.ToString(CultureInfo.InvariantCulture));
      Console.WriteLine("Measured flow: " + device.ReadMeasuredValue(DataScaling.Physical).ToString(CultureInfo.InvariantCulture));
      connection.ClosePort();
      return 0;
    }
  }
}
