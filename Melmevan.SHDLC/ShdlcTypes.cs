using System;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// A device found on the bus by ShdlcConnection.ScanForDevices.
  /// </summary>
  public struct DeviceListEntry
  {
    /// <summary>
    /// Bus address of the device.
    /// </summary>
    public byte DeviceAddress;

    /// <summary>
    /// Product name of the device.
    /// </summary>
    public string ProductName;

    /// <summary>
    /// Article code of the device.
    /// </summary>
    public string ArticleCode;

    /// <summary>
    /// Serial number of the device.
    /// </summary>
    public string SerialNumber;
  }

  /// <summary>
  /// Type of the port an SHDLC connection is opened on.
  /// </summary>
  public enum PortType
  {
    /// <summary>
    /// Serial port (RS232 / RS485), configured like "COM2, 115200, echoOn".
    /// </summary>
    Serial = 0,
  }

  /// <summary>
  /// Which address ShdlcDevice.SetDeviceAddress and GetDeviceAddress act on.
  /// </summary>
  public enum AddressType
  {
    /// <summary>
    /// The address the driver sends to (the address of the ShdlcDevice object).
    /// </summary>
    Driver,

    /// <summary>
    /// The address stored in the device.
    /// </summary>
    Device,

    /// <summary>
    /// Both the device's and the driver's address.
    /// </summary>
    DriverAndDevice,
  }
}
