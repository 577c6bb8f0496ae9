using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Helper class for supplying the C# adaption layer from the driverDLL, i.e. for manipulating a physical SHDLC interface connection, regardless which devices are connected.
  /// </summary>
  public class ShdlcConnection
  {
    /// <summary>
    /// Event argument for the ScanForDevices-method progress event.
    /// </summary>
    public class ScanProgressEventArg : EventArgs
    {
      /// <summary>
      /// The fields are readonly and set only by the public constructor, so each event delivers a
      /// fixed snapshot of one polled address.
      /// </summary>
      private readonly byte _StartAddress;
      private readonly byte _StopAddress;
      private readonly byte _CurrentAddress;
      private readonly bool _AbortWhenFirstFound;
      private readonly DeviceListEntry? _CurrentDevice;

      /// <summary>
      /// Start address of the scan.
      /// </summary>
      public byte StartAddress
      {
        get { return _StartAddress; }
      }

      /// <summary>
      /// Stop address of the scan.
      /// </summary>
      public byte StopAddress
      {
        get { return _StopAddress; }
      }

      /// <summary>
      /// Currently polled address of the scan.
      /// </summary>
      public byte CurrentAddress
      {
        get { return _CurrentAddress; }
      }

      /// <summary>
      /// Flag indicating if the complete address range should be scanned, or the scan should be aborted whenever the first valid device was found.
      /// </summary>
      public bool AbortWhenFirstFound
      {
        get { return _AbortWhenFirstFound; }
      }

      /// <summary>
      /// Currently detected device, or a null reference, no device was detected yet, on the currently polled address.
      /// </summary>
      public DeviceListEntry? CurrentDevice
      {
        get { return _CurrentDevice; }
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="aStartAddress">Start address of the scan.</param>
      /// <param name="aStopAddress">Stop address of the scan.</param>
      /// <param name="aCurrentAddress">Currently polled address of the scan.</param>
      /// <param name="aAbortWhenFirstFound">Flag indicating if the complete address range should be scanned, or the scan should be aborted whenever the first valid device was found.</param>
      /// <param name="aCurrentDevice">Currently detected device, or a null reference, no device was detected yet, on the currently polled address.</param>
      public ScanProgressEventArg(byte aStartAddress, byte aStopAddress, byte aCurrentAddress, bool aAbortWhenFirstFound, DeviceListEntry? aCurrentDevice)
      {
        _StartAddress = aStartAddress;
        _StopAddress = aStopAddress;
        _CurrentAddress = aCurrentAddress;
        _AbortWhenFirstFound = aAbortWhenFirstFound;
        _CurrentDevice = aCurrentDevice;
      }
      
      /// <summary>
      /// Private constructor with null implementation.
      /// </summary>
      private ScanProgressEventArg()
      {
    }
  }

    /// <summary>
    /// Event handler for the ScanForDevices-method progress event.
    /// </summary>
    /// <param name="sender">Sender of the event, i.e. the device.</param>
    /// <param name="e">Parameters packed together in an event argument.</param>
    public delegate void ScanProgressEventHandler(object sender, ScanProgressEventArg e);

    /// <summary>
    /// Progress event handler for the ScanForDevices-method. This event can be used for showing progress bars, info texts a.s.o.
    /// </summary>
    public event ScanProgressEventHandler ScanProgress;

    /// <summary>
    /// Process-wide guard for UnpackDlls, shared by all connections. It is set only after every
    /// listed DLL has been written and loaded, so an exception part way through leaves it false and
    /// the next constructor tries again.
    /// </summary>
    private static bool _DllUnpacked = false;

    /// <summary>
    /// Stays 0 until OpenPort succeeds and is reset to 0 by ClosePort. Every driver call on this
    /// connection passes it.
    /// </summary>
    private uint _PortHandle;
    private byte _ComPort;
    private int _BaudRate;

    /// <summary>
    /// Port handle (as it was returned by the Open()-method.
    /// </summary>
    public uint PortHandle
    {
      get { return _PortHandle; }
    }

    /// <summary>
    /// Used baudrate to open the connection in bits/sec (of the last Open-call).
    /// </summary>
    public int BaudRate
    {
      get { return _BaudRate; }
    }

    /// <summary>
    /// Used COM port to open the connection (of the last Open-call).
    /// </summary>
    public byte ComPort
    {
      get { return _ComPort; }
    }

    /// <summary>
    /// Constructor of the connection class.
    /// </summary>
    public ShdlcConnection()
    {
      // The native driver is extracted and loaded here, before any ShdlcDriverDllAdapter call can
      // be made through this instance.
      UnpackDlls();
    }

    /// <summary>
    /// Open the connection to SHDLC device(s) via a specified serial port.
    /// </summary>
    /// <param name="port">Number of the serial port to open</param>
    /// <param name="baudRate">Baudrate to use</param>
    /// <param name="echoOn">Switch echo function on (true) / off (false)</param>
    public void Open(byte port, int baudRate, bool echoOn)
    {
      // For example, port 2, 115200 and echoOn true give "COM2, 115200, echoOn".
      string config = String.Format("COM{0}, {1}, {2}", port, baudRate, echoOn ? "echoOn" : "echoOff");
      this.Open(config);
      // These are assigned only after Open(config) returns, so a failed open keeps the previous
      // values. Open(string) and OpenPort never update them.
      _ComPort = port;
      _BaudRate = baudRate;
    }

    /// <summary>
    /// Open the connection to SHDLC device(s) via serial port with a configuration string: looks like Open(String "COM2, 115200, echoOn");
    /// </summary>
    /// <param name="portConfig">Port configuration string</param>
    public void Open(string portConfig)
    {
      OpenPort(PortType.Serial, portConfig);
    }

    /// <summary>
    /// Open the connection to SHDLC device(s) via a specified port type and port configuration.
    /// </summary>
    /// <param name="aPortType">Port type of the device(s) connection.</param>
    /// <param name="aPortConfig">Port configuration string - depends on the port type (e.g. "COM2, 115200, echoOn" for a RS232 serial connection.</param>
    public void OpenPort(PortType aPortType, string aPortConfig)
    {
      uint portHandle;
      // The error check comes before the assignment, so a failed open leaves _PortHandle
      // unchanged.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.OpenPort((byte)aPortType, aPortConfig, out portHandle));
      _PortHandle = portHandle;
    }

    /// <summary>
    /// Close the connection to SHDLC device(s).
    /// </summary>
    public void ClosePort()
    {
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.ClosePort(this.PortHandle));
      // The handle is cleared only after the driver confirmed the close. If the close fails, the
      // handle is kept and can be closed again.
      _PortHandle = 0;
    }

    /// <summary>
    /// Recheck and return the opened port type and port configuration.
    /// </summary>
    /// <param name="aPortType">The type of the port opened with the last OpenPort()-call.</param>
    /// <param name="aPortConfig">The configuration of the port opened with the last OpenPort()-call.</param>
    public void GetPortInformation(out PortType aPortType, out string aPortConfig)
    {
      // The capacity and the length of 1000 passed to the driver must stay equal.
      StringBuilder portConfigString = new StringBuilder(1000);
      byte portType;
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetPortInformation(this.PortHandle, out portType, portConfigString, 1000));
      aPortType = (PortType)portType;
      aPortConfig = portConfigString.ToString();
    }

    /// <summary>
    /// Translate an SHDLC port/driver error into an readable error code.
    /// </summary>
    /// <param name="aErrorCode">The error code to translate.</param>
    /// <returns>The string corresponding for the given error code.</returns>
    public string TranslateErrorCode(uint aErrorCode)
    {
      return ShdlcDriverDllAdapter.TranslateErrorCode(aErrorCode);
    }

    /// <summary>
    /// Lock the port.
    /// </summary>
    public void LockPort()
    {
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.LockPort(this.PortHandle));
    }

    /// <summary>
    /// Unlock the port.
    /// </summary>
    public void UnlockPort()
    {
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.UnlockPort(this.PortHandle));
    }

    /// <summary>
    /// Unicast SHDLC transmit/receive: Send command of specified slave and wait for the device's response (wait for max. responseTimeout)
    /// </summary>
    /// <param name="aSlaveAdr">Device address of the addressed device on the physical bus-line</param>
    /// <param name="aResponseTimeoutMs">Timeout for the device in milliseconds</param>
    /// <param name="aCommand">Command ID of the message to be sent</param>
    /// <param name="aTxData">Tx data buffer for the to-be-sent command (max. length 255)</param>
    /// <param name="aState">Response: Device state</param>
    /// <param name="aRxData">Rx data buffer for the device response</param>
    public void Transceive(byte aSlaveAdr, int aResponseTimeoutMs, byte aCommand, byte[] aTxData, out byte aState, out byte[] aRxData)
    {
      byte dataLength;
      // The receive buffer holds 255 bytes, the most a byte-sized dataLength can report. Only the
      // first dataLength bytes are copied out, and an empty response gives a zero-length array.
      byte[] rxData = new byte[255];
      // aTxData must not be null and should hold at most 255 bytes, because its length is passed
      // as a byte. The timeout is passed as uint, so it is expected to be non-negative.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.Transceive(this.PortHandle, aSlaveAdr, (uint)aResponseTimeoutMs, aCommand, aTxData, (byte)aTxData.Length, out aState, rxData, out dataLength));
      aRxData = new byte[dataLength];
      for(int i = 0; i < dataLength; i++)
      {
        aRxData[i] = rxData[i];
      }
    }

    /// <summary>
    /// Broadcast SHDLC transmit: Send command to all devices.
    /// </summary>
    /// <param name="aCommand">Command ID of the message to be sent</param>
    /// <param name="aTxData">Tx data buffer for the to-be-sent command (max. length 255)</param>
    public void TransmitBroadcast(byte aCommand, byte[] aTxData)
    {
      // The same length rule as Transceive applies: aTxData must be non-null, and its length is
      // sent as a byte.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.TransmitBroadcast(this.PortHandle, aCommand, aTxData, (byte)aTxData.Length));
    }

    /// <summary>
    /// Read device response of broadcast command (wait for max. responseTimeout)
    /// </summary>
    /// <param name="aSlaveAdr">Device address of the addressed device on the physical bus-line</param>
    /// <param name="aResponseTimeoutMs">Timeout for the device in milliseconds</param>
    /// <param name="aCmd">Used command ID of the former sent command</param>
    /// <param name="aState">Response: Device state</param>
    /// <param name="aRxData">Rx data buffer for the device response</param>
    public void GetBroadcastResponse(byte aSlaveAdr, int aResponseTimeoutMs, out byte aCmd, out byte aState, out byte[] aRxData)
    {
      byte dataLength;
      byte[] rxData = new byte[255];
      // The copy-out works as in Transceive: a 255-byte buffer, of which only dataLength bytes are
      // returned.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetBroadcastResponse(this.PortHandle, aSlaveAdr, (uint)aResponseTimeoutMs, out aCmd, out aState, rxData, out dataLength));
      aRxData = new byte[dataLength];
      for (int i = 0; i < dataLength; i++)
      {
        aRxData[i] = rxData[i];
      }
    }

    /// <summary>
    /// Scan for SHDLC devices by trying to read their productName, productCode, and serialNumber at all specified addresses and return the list of detected devices.
    /// The scan procedure will check reading of the product name, article code and serial number and continue, if no error occurred on all 3 commands on an address.
    /// As soon as on 1 or more of these 3 steps an error occurs, the function assumes no shdlc device is connected to the checked address on the bus, and the scan jumps to the next address. 
    /// </summary>
    /// <param name="aScanAdrStart">The first address which should be scanned</param>
    /// <param name="aScanAdrStop">The last address which should be scanned</param>
    /// <param name="aTimeoutMs">Specify a maximum time to wait for an answer on the product name request in milliseconds (the other two requests use twice this time)</param>
    /// <param name="aAbortWhenFirstFound">Flag indicating if the scan should be aborted whenever the first valid device was found.</param>
    /// <returns>List of addresses and information of all the connected slaves</returns>
    public List<DeviceListEntry> ScanForDevices(byte aScanAdrStart, byte aScanAdrStop, uint aTimeoutMs, bool aAbortWhenFirstFound)
    {
      // Returned empty when no address answers all three requests.
      List<DeviceListEntry> deviceList = new List<DeviceListEntry>();

      // These builders are reused for every address. Their capacity of 256 matches the size passed
      // to GetDeviceInfo.
      StringBuilder productName = new StringBuilder(256);        // get product name
      StringBuilder articleCode = new StringBuilder(256);        // get product code
      StringBuilder serialNumber = new StringBuilder(256);       // get serial number

      DeviceListEntry currentDevice;

      // Start equal to stop is allowed and scans exactly one address.
      if (aScanAdrStart > aScanAdrStop)
      {
        throw new Exception("ShdlcSlave.ScanForDevices: illegal parameter -> ScanStartAdr must be smaller or equal than ScanStopAdr.");
      }

      // The counter is an int, not a byte, so a stop address of 255 still ends the loop; a byte
      // would wrap from 255 to 0. For example, 250 to 255 polls six addresses.
      for (int adr = aScanAdrStart; adr <= aScanAdrStop; adr++)
      {
        // Info codes 1, 2 and 3 are the same codes the ProductName, ArticleCode and SerialNumber
        // properties use. A non-zero return is not thrown here; it only means no device at this
        // address.
        if (ShdlcDriverDllAdapter.GetDeviceInfo(PortHandle, (byte)adr, aTimeoutMs, 1, productName, 256) == 0)       // get product name
        {
          // The article code and serial number requests wait twice aTimeoutMs; for example, 100 ms
          // becomes 200 ms.
          if (ShdlcDriverDllAdapter.GetDeviceInfo(PortHandle, (byte)adr, 2 * aTimeoutMs, 2, articleCode, 256) == 0)    // get product code
          {
            if (ShdlcDriverDllAdapter.GetDeviceInfo(PortHandle, (byte)adr, 2 * aTimeoutMs, 3, serialNumber, 256) == 0) //get production serial number
            {
              // A new entry is created for each hit, so the list never shares an entry with the
              // builders reused above.
              currentDevice = new DeviceListEntry();
              currentDevice.DeviceAddress = (byte)adr;
              currentDevice.ProductName = productName.ToString();
              currentDevice.ArticleCode = articleCode.ToString();
              currentDevice.SerialNumber = serialNumber.ToString();
              deviceList.Add(currentDevice);

              // The event fires after the entry has been added and before any abort. Every polled
              // address raises exactly one progress event, with a device or with null.
              if (ScanProgress != null)
                ScanProgress(this, new ScanProgressEventArg(aScanAdrStart, aScanAdrStop, (byte)adr, aAbortWhenFirstFound, currentDevice));      // sends start address, stop address, current address, abort flag, and information about the currently found device
              // With the abort flag set, the returned list holds at most one entry.
              if (aAbortWhenFirstFound)
                break;
            }
            else if (ScanProgress != null)   // no serial number: no device found at this address
              ScanProgress(this, new ScanProgressEventArg(aScanAdrStart, aScanAdrStop, (byte)adr, aAbortWhenFirstFound, null));
          }
          else if (ScanProgress != null)     // no article code: no device found at this address
            ScanProgress(this, new ScanProgressEventArg(aScanAdrStart, aScanAdrStop, (byte)adr, aAbortWhenFirstFound, null));
        }
        else   //sends start address, stop address, current address, abort flag, and the currently found device (here: no device found -> null reference).
        {
          if (ScanProgress != null)
            ScanProgress(this, new ScanProgressEventArg(aScanAdrStart, aScanAdrStop, (byte)adr, aAbortWhenFirstFound, null));
        }
      }
      return deviceList;
    }

#region unpacking the DLL from the resource
    /// <summary>
    /// This method unpacks the 32/64bit ShdlcDriver.dll from the packaged resource files into a subdir named x64 (for 64bit) and x86 (for 32bit) and loads it.
    /// </summary>
    private static void UnpackDlls()
    {
      string[] listOfDllNames =
      { 
        "ShdlcDriver"
      };

      // The extraction and load run once per process while the flag stays set.
      if (!_DllUnpacked)
      {
        foreach (string driverDllName in listOfDllNames)
        {
          string dllFullName = driverDllName + ".dll";
          // Assembly.Location carries no trailing separator, so one is appended. The x64 or x86
          // subfolder is then added below it.
          string strDLLFolder = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "\\";

          // File.Delete does not throw when the file is absent, so this also passes on a first
          // run.
          File.Delete(strDLLFolder + "\\" + dllFullName);

          // The following decides if dll needs to be placed in a x64 or x86 folder:
          string bitsStr;
          Byte[] resourceAsBytes;
          // Check if we are running with 64 or 32 bit by using the size of IntPtr, which will be 8 with 64 bit - this chooses the x64 or x86 resource and creates a path for either 32 or 64 bit.
          if (IntPtr.Size == 8)
          {
            bitsStr = "x64\\";
            // The resource name is the DLL name plus a suffix, for example "ShdlcDriver_x64", and
            // it is written to "x64\\ShdlcDriver.dll".
            resourceAsBytes = (byte[])Resource.Resource.ResourceManager.GetObject(driverDllName + "_x64");
            Melmevan.FileIO.ResourceUpdater.UpdateResource(resourceAsBytes, bitsStr + dllFullName,
              Melmevan.FileIO.ResourceUpdater.StandardGovernors.COMPRESSED);
          }
          else
          {
            bitsStr = "x86\\";
            resourceAsBytes = (byte[])Resource.Resource.ResourceManager.GetObject(driverDllName + "_x86");
            Melmevan.FileIO.ResourceUpdater.UpdateResource(resourceAsBytes, bitsStr + dllFullName,
              Melmevan.FileIO.ResourceUpdater.StandardGovernors.COMPRESSED);
          }

          // The following loads the DLL
          KernelHelper.LoadLibrary(strDLLFolder + bitsStr + dllFullName);
        }
        // Set only after the loop completes for all DLL names.
        _DllUnpacked = true;
      }
    }
#endregion
 }
}
