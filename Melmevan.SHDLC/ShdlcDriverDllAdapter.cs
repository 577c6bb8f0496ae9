/*
 * Declares the native bindings for the SHDLC driver. ShortFormAttribute attaches a display string
 * to enum fields, to be read back via reflection. KernelHelper wraps the kernel32 LoadLibrary
 * call, which ShdlcConnection uses to load the unpacked driver library from an x64 or x86
 * subfolder chosen by pointer size. ShdlcDriverDllAdapter declares the cdecl entry points of
 * ShdlcDriver.dll with ANSI strings. Each entry point returns a uint status that callers either
 * pass to ShdlcException.ThrowIfError or, as in the device scan, compare against 0 for success.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Text;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Attribute with a description to an enum entry with a "short form" string, which can be read out via reflection.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ShortFormAttribute : Attribute
  {
    /// <summary>
    /// Readonly and assigned only in the constructor, so the text is fixed where the attribute is
    /// applied; it is stored exactly as passed, including null.
    /// </summary>
    private readonly string _ShortFormString;

    /// <summary>
    /// The "short form" string (e.g. to be displayed in GUIs) for an enum entry containing this attribut. May return no string (empty), if not set for the enum entry in question.
    /// </summary>
    public string ShortFormString
    {
      get { return _ShortFormString; }
    }

    /// <summary>
    /// Constructor for the short form attribut, for convenient reading with reflection.
    /// </summary>
    /// <param name="aShortForm">the short form to be set</param>
    public ShortFormAttribute(string aShortForm)
    {
      _ShortFormString = aShortForm;
    }
  }

  /// <summary>
  /// Helper class for loading dlls from kernel32.
  /// </summary>
  public class KernelHelper
  {
    /// <summary>
    /// SetLastError = true makes the runtime save the Win32 error code right after the call, which
    /// is what GetLastError below reads; on failure LoadLibrary returns IntPtr.Zero.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern IntPtr LoadLibrary(string path);

    /// <summary>
    /// The error code of the last LoadLibrary call on this thread, as the runtime saved it right after the call.
    /// </summary>
    public static uint GetLastError()
    {
      // Only meaningful when called on the same thread directly after LoadLibrary; the int from
      // Marshal is reinterpreted as uint without range checks.
      return (uint)Marshal.GetLastWin32Error();
    }
  }
  /// <summary>
  /// Adapter class for the raw functions provided by the ShdlcDriver.dll.
  /// </summary>
  internal static class ShdlcDriverDllAdapter
  {
    /// <summary>
    /// Declared as IntPtr instead of string so the marshaller does not take ownership of and free
    /// the native text; TranslateErrorCode below copies it instead.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TranslateErrorCode")]
    private static extern IntPtr TranslateErrorCode_IntPtr(uint aErrorCode);
    /// <summary>
    /// The port type is the PortType enum cast to byte; ShdlcConnection stores the handle only
    /// after the status has passed ThrowIfError.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint OpenPort(byte aPortType, string aPortConfig, out uint aPortHandle);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ClosePort(uint aPortHandle);
    /// <summary>
    /// The StringBuilder serves as an ANSI output buffer; the only caller passes capacity 1000 with
    /// the same value as aStringMaxSize.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetPortInformation(uint aPortHandle, out byte aPortType, StringBuilder aPortConfig, uint aStringMaxSize);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint LockPort(uint aPortHandle);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint UnlockPort(uint aPortHandle);
    /// <summary>
    /// The caller allocates a 255-byte aRxData and then copies only the first aRxDataLength bytes
    /// the driver reports; the Tx length is passed separately because the native side receives only
    /// a pointer.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint Transceive(uint aPortHandle, byte aSlaveAdr, uint aResponseTimeoutMs, byte aCommand, [In] byte[] aTxData,
      byte aTxDataLength, out byte aState, [Out] byte[] aRxData, out byte aRxDataLength);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint TransmitBroadcast(uint aPortHandle, byte aCommand, [In] byte[] aTxData, byte aTxDataLength);
    /// <summary>
    /// Uses the same receive-buffer convention as Transceive, and also returns the command ID
    /// carried in the response.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetBroadcastResponse(uint aPortHandle, byte aSlaveAdr, uint aResponseTimeoutMs, out byte aCommand,
      out byte aState, [Out] byte[] aRxData, out byte aRxDataLength);
    /// <summary>
    /// Info type codes as used by the callers: 0 gives a hex product-type string, 1 the product
    /// name, 2 the article code, and 3 the serial number; every caller passes a buffer capacity of
    /// 256.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetDeviceInfo(uint aPortHandle, byte aSlaveAdr, uint aResponseTimeoutMs, byte aInfoType, StringBuilder aInfo,
      uint aStringMaxSize);
    /// <summary>
    /// Uses the same info type codes 1 to 3 as GetDeviceInfo, but the text is sent to the device.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetDeviceInfo(uint aPortHandle, byte aSlaveAdr, byte aInfoType, string aInfo);
    /// <summary>
    /// Modes as used by the callers: 0 sets one device, 1 broadcasts the rate with address 0 and
    /// update flag 1, and 2 collects one address's acknowledgement with rate 0 and flag 0.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetBaudrate(uint aPortHandle, byte aMode, byte aSlaveAdr, uint aBaudrate, byte aUpdateDll);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetBaudrate(uint aPortHandle, byte aSlaveAdr, out uint aBaudrate);
    /// <summary>
    /// aEmergency is 0 for UpdateFirmware and 1 for UpdateFirmwareEmergency; the callback is
    /// invoked during this call to report progress.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint UpdateFirmware(uint aPortHandle, byte aSlaveAdr, string aHexFilePath, uint aMicrocontroller,
      FwUpdateCallback aCallback, byte aEmergency);
    /// <summary>
    /// Bit 0x01 of aFlags requests that the state be cleared after it is read.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetDeviceErrorState(uint aPortHandle, byte aSlaveAdr, byte aFlags, out uint aErrorState, out byte aLastError);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetProductSubType(uint aPortHandle, byte aSlaveAdr, out byte aProductSubType);
    /// <summary>
    /// A nonzero aFwDebug is turned into the debug flag of FirmwareVersion and DeviceVersion.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetVersionNbr(uint aPortHandle, byte aSlaveAdr, out byte aFwMajor, out byte aFwMinor, out byte aFwDebug,
      out byte aHwMajor, out byte aHwMinor, out byte aShdlcMajor, out byte aShdlcMinor);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetSystemUpTime(uint aPortHandle, byte aSlaveAdr, out uint aSystemUpTime);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetReplyDelay(uint aPortHandle, byte aSlaveAdr, out ushort aReplyDelay);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetReplyDelay(uint aPortHandle, byte aSlaveAdr, ushort aReplyDelay);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint DeviceReset(uint aPortHandle, byte aSlaveAdr);
    /// <summary>
    /// ShdlcDevice always passes mode 0 here, together with its current address and the new one.
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetDeviceAddress(uint aPortHandle, byte aMode, byte aSlaveAdr, byte aNewSlaveAdr);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetDeviceAddress(uint aPortHandle, byte aSlaveAdr, out byte aDeviceAdr);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint FactoryReset(uint aPortHandle, byte aSlaveAdr);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetAccessLevel(uint aPortHandle, byte aSlaveAdr, out byte aAccessLevel);
    /// <summary>
    /// A nonzero aVolatileInfo becomes true in ShdlcDevice.GetAccessLevel(out bool).
    /// </summary>
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint GetAccessLevelAdv(uint aPortHandle, byte aSlaveAdr, out byte aAccessLevel, out byte aVolatileInfo);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetAccessLevel(uint aPortHandle, byte aSlaveAdr, byte aAccessLevel, ulong aPassword);
    [DllImport("ShdlcDriver.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint SetAccessLevelAdv(uint aPortHandle, byte aSlaveAdr, byte aAccessLevel, byte aVolatileInfo, ulong aPassword);

    /// <summary>
    /// Translate an SHDLC port/driver error code into a readable text.
    /// </summary>
    /// <param name="aErrorCode">The error code to translate.</param>
    /// <returns>The text of the driver for the given error code.</returns>
    public static string TranslateErrorCode(uint aErrorCode)
    {
      // Marshal.PtrToStringAnsi copies the native text into a managed string, and returns null if
      // the driver hands back a null pointer.
      return Marshal.PtrToStringAnsi(TranslateErrorCode_IntPtr(aErrorCode));
    }
  }
}
