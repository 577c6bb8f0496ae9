using System;
using System.Collections.Generic;
using System.Text;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Main class for communicating with shdlc devices: Implements the main attributes and functions, as well as FW update.
  /// </summary>
  public class ShdlcDevice
  {

    /// <summary>
    /// Current SHDLC connection object (class ShdlcConnection).
    /// </summary>
    protected ShdlcConnection _Connection;

    /// <summary>
    /// Physical bus-address of the device.
    /// </summary>
    protected byte _SlaveAddr;

    /// <summary>
    /// Current software version of the device, or null reference, if version info has not been read out, yet, or was last invalidated.
    /// </summary>
    private FirmwareVersion? _CurrentFwVersion;

    #region Broadcast functions

    /// <summary>
    /// Broadcast set baudrate. Some special handling is implemented for the baud rate change broadcast function (see the return value for details).
    /// </summary>
    /// <param name="aConnection">Current SHDLC connection object (class ShdlcConnection).</param>
    /// <param name="aDevicesToGetResponse">List of devices to get a response ("ack"-frame) after setting baud rate</param>
    /// <param name="aDeviceResponse">Dictionary with slave adresses and error codes (0 = no error). Will be empty if no responses from slaves were expected.</param>
    /// <param name="aBaudrate">New baudrate</param>
    /// <returns>True, if [1] the set-broadcast command went through, [2] all slaves responded without an error (if aDevicesToGetResponse is empty, this parameter will only be evaluated for marking problems in [1]).</returns>
    public static bool BroadcastSetBaudrate(ShdlcConnection aConnection, int[] aDevicesToGetResponse, out Dictionary<int, int> aDeviceResponse, int aBaudrate)
    {
      int tempResponse;                           // Stores the error level returned by the driver for each device
      bool BaudratesWereSetSuccesfully = true;    // True, if all devices responded without an error

      // Assigned before the early return, so the out parameter is always set. It stays empty when
      // the broadcast itself fails.
      aDeviceResponse = new Dictionary<int, int>();

      // Mode 1 with address 0 sends the broadcast. The per-device reads below use mode 2 with baud
      // rate 0. The last argument sits where SetBaudrate passes its update-driver flag.
      if (ShdlcDriverDllAdapter.SetBaudrate(aConnection.PortHandle, 1, 0, System.Convert.ToUInt32(aBaudrate), 1) != 0)    // Send the new baud rate to all slave addresses without expecting a response.
      {
        return false;  // Fault while trying to set the new baud rates.
      }

      foreach (int devToGetResponse in aDevicesToGetResponse)         // Get the response of each device which is expected to answer.
      {
        // The range check runs only after the broadcast has gone out and earlier responses have
        // been read. An invalid address throws mid-way, and the responses collected so far are
        // lost to the caller.
        if ((devToGetResponse < 0) || (devToGetResponse > 254))
        {
          throw new Exception("ShdlcDevice.BroadcastSetBaudrate: one of the device addresses is out of range [0...254].");
        }
        tempResponse = System.Convert.ToInt32(ShdlcDriverDllAdapter.SetBaudrate(aConnection.PortHandle, 2, System.Convert.ToByte(devToGetResponse), 0, 0));
          
        if (tempResponse != 0)                          // a device reported an error: mark the result as failed, but continue with the other devices.
          BaudratesWereSetSuccesfully = false;
        // Dictionary.Add throws on a duplicate key, so an address listed twice throws after its
        // second response has been read.
        aDeviceResponse.Add(devToGetResponse, tempResponse);
      }
      // An empty aDevicesToGetResponse returns true as soon as the broadcast succeeds.
      return BaudratesWereSetSuccesfully;
    }

    #endregion

    /// <summary>
    /// Firmware updater function.
    /// Pass the path of the .hex-file with the firmware, so it can be uploaded to the connected device.
    /// Attention! You must not disconnect the device from power while updating.
    /// </summary>
    /// <param name="aHexFilePath">Filename and path of the hex file</param>
    /// <param name="aMicrocontroller">Type of microcontroller the hex file was compiled for</param>
    /// <param name="aCallback">Callback that will be called periodically to inform the caller about the progress of the current firmware download</param>
    public void UpdateFirmware(string aHexFilePath, Microcontroller aMicrocontroller, FwUpdateCallback aCallback)
    {
      // The cache is cleared before the update starts, so the next FirmwareVersion read queries
      // the device even when the update throws.
      _CurrentFwVersion = null;

      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.UpdateFirmware(_Connection.PortHandle, _SlaveAddr, aHexFilePath, 
        System.Convert.ToUInt32(aMicrocontroller), aCallback, 0));
    }

    /// <summary>
    /// Emergency firmware updater function. This function is reserved for emergency use only. Normally just call "UpdateFirmware".
    /// In case the device rejects the firmware update, this updater can be used to update the firmware anyway.
    /// </summary>
    /// <param name="aHexFilePath">Filename and path of the hex file</param>
    /// <param name="aMicrocontroller">Type of microcontroller the hex file was compiled for</param>
    /// <param name="aCallback">Callback that will be called periodically to inform the caller about the progress of the current firmware download</param>
    public void UpdateFirmwareEmergency(string aHexFilePath, Microcontroller aMicrocontroller, FwUpdateCallback aCallback)
    {
      _CurrentFwVersion = null;

      // The final argument 1 selects the emergency path; UpdateFirmware passes 0.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.UpdateFirmware(_Connection.PortHandle, _SlaveAddr, aHexFilePath, 
        System.Convert.ToUInt32(aMicrocontroller), aCallback, 1));
    }

    #region Constructor

    /// <summary>
    /// Hidden so that every instance is built with a connection and a checked address.
    /// </summary>
    private ShdlcDevice() { }

    /// <summary>
    /// Constructor for SHDLC-devices.
    /// </summary>
    /// <param name="aConnection">Already initialized connection object to the device</param>
    /// <param name="aSlaveAddr">The device's address which should be establishes</param>
    public ShdlcDevice(ShdlcConnection aConnection, int aSlaveAddr)
    {
      // Valid addresses are 0 to 254. Both checks run before any field is assigned.
      if ((aSlaveAddr < 0) || (aSlaveAddr > 254))
      {
        throw new Exception("ShdlcDevice.ShdlcDevice: the device address which should be set is out of range [0...254].");
      }
      if (aConnection == null)
      {
        throw new Exception("ShdlcDevice.ShdlcDevice: invalid connection (null reference).");
      }

      _Connection = aConnection;
      _SlaveAddr = (byte)aSlaveAddr;
    }
    #endregion

    /// <summary>
    /// Translate a shdlc error code into an readable error code.
    /// </summary>
    /// <param name="aErrorCode">The error code to translate.</param>
    /// <returns>The string corresponding for the given error code.</returns>
    public virtual string TranslateErrorCode(uint aErrorCode)
    {
      return ShdlcDriverDllAdapter.TranslateErrorCode(aErrorCode);
    }


#region Getters/setters of device information / basic command set of shdlc devices
    /// <summary>
    /// Read out the current device state (temporary device states like end of measurement etc.).
    /// </summary>
    /// <param name="aClearAfterRead">Flag indicating if the current state should be reset to normal state after this read action.</param>
    /// <param name="aLastError">The last error occured while communicating with the device (may be no error).</param>
    /// <returns>The current state of the device.</returns>
    public uint GetErrorState(bool aClearAfterRead, out byte aLastError)
    {
      uint errorState;
      byte lastError;
      // Only bit 0 is used, and it requests clearing after the read.
      byte flags = (byte)(aClearAfterRead ? 0x01 : 0x00);
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceErrorState(_Connection.PortHandle, _SlaveAddr, flags, out errorState, out lastError));
      aLastError = lastError;
      return errorState;
    }

    /// <summary>
    /// Read out the product type of the device.
    /// </summary>
    public ProductType ProductType
    {
      get
      {
        StringBuilder productType = new StringBuilder(256);    // get product type 
        // Info code 0 reads the product type, with a fixed timeout of 500 ms.
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 500, 0, productType, 256));
        ProductType ret;
        // The reply is parsed as hex, so "1A" gives 26. An empty or non-hex reply makes uint.Parse
        // throw a FormatException.
        uint productTypeNr = uint.Parse(productType.ToString(), System.Globalization.NumberStyles.HexNumber);
        
        // The ProductType enum must have uint as its underlying type. Enum.IsDefined throws an
        // ArgumentException for a value of another integral type.
        if (Enum.IsDefined(typeof(ProductType), productTypeNr))
        {
          ret = (ProductType)productTypeNr;
        }
        else
        {
          throw new Exception("ShdlcDevice.ProductType: ProductType enum is missing an entry for the product type code of the connected device.");
        }
        return ret;
      }
    }

    /// <summary>
    /// Return sub-type of device.
    /// </summary>
    public int ProductSubType
    {
      get
      {
        byte productSubType;
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetProductSubType(this._Connection.PortHandle, this._SlaveAddr, out productSubType));
        return productSubType;
      }
    }

    /// <summary>
    /// Read out / write the article code of the device.
    /// </summary>
    public string ArticleCode
    {
      get
      {
        StringBuilder articleCode = new StringBuilder(256);        // get product code
        // Code 2 is the article code, matching the code ScanForDevices uses. The same 500 ms
        // timeout applies to all three info properties.
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 500, 2, articleCode, 256));
        return articleCode.ToString();
      }
      set
      {
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 2, value));
      }
    }

    /// <summary>
    /// Read out / write the product name of the device.
    /// </summary>
    public string ProductName
    {
      get
      {
        StringBuilder productName = new StringBuilder(256);        // get product name
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 500, 1, productName, 256));
        return productName.ToString();
      }
      set
      {
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 1, value));
      }
    }

    /// <summary>
    /// Read out / write the serial number of the device.
    /// </summary>
    public string SerialNumber
    {
      get
      {
        StringBuilder serialNumber = new StringBuilder(256);        // get serial number
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 500, 3, serialNumber, 256));
        return serialNumber.ToString();
      }
      set
      {
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetDeviceInfo(this._Connection.PortHandle, this._SlaveAddr, 3, value));
      }
    }

    /// <summary>
    /// Get current version of the device.
    /// </summary>
    public DeviceVersion Version
    {
      get
      {
        // Cleared first, so a failed read leaves no stale cached version.
        _CurrentFwVersion = null;

        DeviceVersion ret;
        byte fwMaj, fwMin;
        byte hwMaj, hwMin;
        byte shdlcMaj, shdlcMin;
        byte debug;
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetVersionNbr(this._Connection.PortHandle, this._SlaveAddr, out fwMaj, out fwMin, out debug, out hwMaj, out hwMin, out shdlcMaj, out shdlcMin));
        ret.FwMajor = fwMaj;
        ret.FwMinor = fwMin;
        ret.HwMajor = hwMaj;
        ret.HwMinor = hwMin;
        ret.ShdlcMajor = shdlcMaj;
        ret.ShdlcMinor = shdlcMin;
        if (debug == 0)
          ret.FwDebugState = false;
        else
          ret.FwDebugState = true;

        // Refreshes the cache that the FirmwareVersion property reads.
        _CurrentFwVersion = new FirmwareVersion(fwMaj, fwMin, (debug != 0));

        return ret;
      }
    }

    /// <summary>
    /// Get current software version of the device.
    /// </summary>
    public FirmwareVersion FirmwareVersion
    {
      get
      {
        // The cached value is used until it is cleared by Reset, a firmware update, the Version
        // getter, or setting the driver address alone.
        if (_CurrentFwVersion == null)
        {
          byte fwMaj, fwMin;
          byte hwMaj, hwMin;
          byte shdlcMaj, shdlcMin;
          byte devModeDebug;
          ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetVersionNbr(this._Connection.PortHandle, this._SlaveAddr, out fwMaj, out fwMin, out devModeDebug, out hwMaj, out hwMin, out shdlcMaj, out shdlcMin));
          _CurrentFwVersion = new FirmwareVersion(fwMaj, fwMin, (devModeDebug != 0));
        }
        // Non-null here, because it was either cached or just assigned.
        return _CurrentFwVersion.Value;
      }
    }

    /// <summary>
    /// Read out system up-time counter.
    /// </summary>
    public int SystemUpTime
    {
      get
      {
        uint sysUpTime;
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetSystemUpTime(this._Connection.PortHandle, this._SlaveAddr, out sysUpTime));
        // Convert.ToInt32 throws an OverflowException for counter values above 2147483647.
        return System.Convert.ToInt32(sysUpTime);
      }
    }


    /// <summary>
    /// Read out/ set current 16b reply delay of device.
    /// </summary>
    public virtual ushort ReplyDelay
    {
      get
      {
        ushort replyDelay;
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetReplyDelay(this._Connection.PortHandle, this._SlaveAddr, out replyDelay));
        return replyDelay;
      }
      set
      {
        ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetReplyDelay(this._Connection.PortHandle, this._SlaveAddr, value));
      }
    }
#endregion

    /// <summary>
    /// Reset SHDLC device.
    /// </summary>
    public void Reset()
    {
      _CurrentFwVersion = null;

      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.DeviceReset(this._Connection.PortHandle, this._SlaveAddr));
    }

    /// <summary>
    /// Set the device/driver physical bus-address.
    /// </summary>
    /// <param name="aAddressToSet">The address type (DriverAddress or DeviceAddress or both) to set the address on.</param>
    /// <param name="aSlaveAdr">The new address of the device (max. value 254).</param>
    public void SetDeviceAddress(AddressType aAddressToSet, int aSlaveAdr)
    {
      // The range is checked before any state or device change.
      if ((aSlaveAdr < 0) || (aSlaveAdr > 254))
      {
        throw new Exception("ShdlcDevice.SetDeviceAddress: the device address which should be set is out of range [0...254].");
      }

      switch (aAddressToSet)
      {
        case AddressType.Driver:
          // Only the local target address changes; the device is not contacted. The cached version
          // is dropped because the address may now reach another device.
          _SlaveAddr = (byte)aSlaveAdr;
          _CurrentFwVersion = null;
          break;
        case AddressType.Device:
          // The command goes to the current address, and _SlaveAddr is kept. Later calls still
          // target the old address until the driver address is changed too.
          ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetDeviceAddress(_Connection.PortHandle, 0, _SlaveAddr, (byte)aSlaveAdr));
          break;
        case AddressType.DriverAndDevice:
          ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetDeviceAddress(_Connection.PortHandle, 0, _SlaveAddr, (byte)aSlaveAdr));
          // Updated only after the device accepted its new address, because a throw above skips
          // this line.
          _SlaveAddr = (byte)aSlaveAdr;
          break;
        default:
          throw new Exception("ShdlcDevice.SetDeviceAddress: unknown AddressType enum value.");
      }
    }

    /// <summary>
    /// Get the device/driver physical bus-address.
    /// </summary>
    /// <param name="aAddressToGet">The address type (DriverAddress or DeviceAddress to get the address from.</param>
    /// <returns>The address from the given address type (0..254).</returns>
    public int GetDeviceAddress(AddressType aAddressToGet)
    {
      switch (aAddressToGet)
      {
        case AddressType.Driver:
          return _SlaveAddr;
        case AddressType.Device:
          byte deviceAddr;
          ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetDeviceAddress(this._Connection.PortHandle, this._SlaveAddr, out deviceAddr));
          return deviceAddr;
        case AddressType.DriverAndDevice:
          // One return value cannot carry both addresses, so only Driver or Device is accepted.
          throw new Exception("ShdlcDevice.GetDeviceAddress: can not read driver and device address (only enum values Driver and Device allowed).");
        default:
          throw new Exception("ShdlcDevice.GetDeviceAddress: unknown AddressType enum value.");
      }
    }

    /// <summary>
    /// Switch device back to state, as it was delivered
    /// </summary>
    public void FactoryReset()
    {
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.FactoryReset(_Connection.PortHandle, _SlaveAddr));
    }

    /// <summary>
    /// Get current baud rate of device.
    /// </summary>
    /// <returns>Current baud rate in bits/sec.</returns>
    public int GetBaudrate()
    {
      uint baudrate;
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetBaudrate(this._Connection.PortHandle, this._SlaveAddr, out baudrate));
      // Convert.ToInt32 throws an OverflowException above 2147483647.
      return System.Convert.ToInt32(baudrate);
    }

    /// <summary>
    /// Set the baud rate of device/driver.
    /// </summary>
    /// <param name="aBaudRate">New baud rate in bits/sec.</param>
    /// <param name="aUpdateDll">Flag indicating if the driver should be updated after the baud rate has been set on the device.</param>
    public void SetBaudrate(int aBaudRate, bool aUpdateDll)
    {
      byte updateDll = (byte)(aUpdateDll ? 1 : 0);
      // Mode 0 sets the rate on this one device, unlike the broadcast modes 1 and 2.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetBaudrate(this._Connection.PortHandle, 0, this._SlaveAddr, (uint)aBaudRate, updateDll));
    }

    /// <summary>
    /// Get current access level.
    /// </summary>
    /// <returns>Current access level.</returns>
    public int GetAccessLevel()
    {
      byte accessLevel;
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetAccessLevel(this._Connection.PortHandle, this._SlaveAddr, out accessLevel));
      return accessLevel;
    }

    /// <summary>
    /// Get current access level and results of NVRAM integrity check.
    /// </summary>
    /// <param name="aVolatileInfo">Returns the results of NVRAM integrity check.</param>
    /// <returns>Current access level.</returns>
    public int GetAccessLevel(out bool aVolatileInfo)
    {
      byte accessLevel, volatileInfo;
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.GetAccessLevelAdv(this._Connection.PortHandle, this._SlaveAddr, out accessLevel, out volatileInfo));
      // Any non-zero byte counts as true.
      aVolatileInfo = (volatileInfo == 0) ? false : true;
      return accessLevel;
    }
    /// <summary>
    /// Set a new access level.
    /// </summary>
    /// <param name="aAccessLevel">The access level to set.</param>
    /// <param name="aPassword">The device's password for the requested access level.</param>
    public void SetAccessLevel(int aAccessLevel, ulong aPassword)
    {
      // Convert.ToByte throws an OverflowException outside 0 to 255.
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetAccessLevel(this._Connection.PortHandle, this._SlaveAddr, System.Convert.ToByte(aAccessLevel), aPassword));
    }
    
    /// <summary>
    /// Set a new access level and control over NVRAM content.
    /// </summary>
    /// <param name="aAccessLevel">The access level to set.</param>
    /// <param name="aVolatileInfo">Control over NVRAM content.</param>
    /// <param name="aPassword">The device's password for the requested access level.</param>
    public void SetAccessLevel(int aAccessLevel, bool aVolatileInfo, ulong aPassword)
    {
      byte volatileInfo = (byte)(aVolatileInfo ? 0x01 : 0x00);
      ShdlcException.ThrowIfError(ShdlcDriverDllAdapter.SetAccessLevelAdv(this._Connection.PortHandle, this._SlaveAddr, System.Convert.ToByte(aAccessLevel), volatileInfo, aPassword));
    }

    	#region Device version handling

    /// <summary>
    /// Check if the connected device has a newer FW version than specified.
    /// </summary>
    /// <param name="aMajor">Major version to be compared with the version of the device's FW.</param>
    /// <param name="aMinor">Minor version to be compared with the version of the device's FW.</param>
    /// <returns>True, if the FW version of the device is newer than aMajor.aMinor, false otherwise.</returns>
    public bool IsFirmwareOnDeviceNewerThan(int aMajor, int aMinor)
    {
      // Negatives are rejected before the uint casts, where -1 would become 4294967295.
      if ((aMajor < 0) || (aMinor < 0))
      {
        throw new Exception("Fatal error: Invalid parameters passed to ShdlcDevice::IsFirmwareOnDeviceNewerThan().");
      }

      // This may use the cached version without querying the device.
      return (this.FirmwareVersion.IsNewerThan((uint)aMajor, (uint)aMinor));
    }
    #endregion
}
}
