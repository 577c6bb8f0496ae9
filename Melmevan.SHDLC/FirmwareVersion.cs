using System;
using System.Runtime.InteropServices;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Firmware version of a device (major.minor, and if it is a debug build).
  /// </summary>
  public struct FirmwareVersion
  {
    /// <summary>
    /// The fields are readonly. default(FirmwareVersion) is version 0.00, not a debug build.
    /// </summary>
    private readonly uint _Major;
    private readonly uint _Minor;
    private readonly bool _Debug;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aMajor">Major version.</param>
    /// <param name="aMinor">Minor version.</param>
    /// <param name="aDebug">True for a debug build of the firmware.</param>
    public FirmwareVersion(uint aMajor, uint aMinor, bool aDebug)
    {
      _Major = aMajor;
      _Minor = aMinor;
      _Debug = aDebug;
    }

    /// <summary>
    /// Check if this version is newer than aMajor.aMinor.
    /// </summary>
    /// <param name="aMajor">Major version to compare with.</param>
    /// <param name="aMinor">Minor version to compare with.</param>
    /// <returns>True, if this version is newer.</returns>
    public bool IsNewerThan(uint aMajor, uint aMinor)
    {
      // The comparison is strict, so 1.40 is not newer than 1.40. The major version decides first,
      // so 2.01 is newer than 1.99. The debug flag is never compared.
      return (_Major > aMajor) || ((_Major == aMajor) && (_Minor > aMinor));
    }

    /// <summary>
    /// Check if this version is newer than another one.
    /// </summary>
    /// <param name="aVersion">Version to compare with.</param>
    /// <returns>True, if this version is newer.</returns>
    public bool IsNewerThan(FirmwareVersion aVersion)
    {
      // This compares only major and minor, so two versions that differ only in the debug flag are
      // neither newer nor older than each other.
      return IsNewerThan(aVersion._Major, aVersion._Minor);
    }

    /// <summary>
    /// Check if this version is older than aMajor.aMinor.
    /// </summary>
    /// <param name="aMajor">Major version to compare with.</param>
    /// <param name="aMinor">Minor version to compare with.</param>
    /// <returns>True, if this version is older.</returns>
    public bool IsOlderThan(uint aMajor, uint aMinor)
    {
      // This is also strict, so a version equal to aMajor.aMinor is neither older nor newer.
      return (_Major < aMajor) || ((_Major == aMajor) && (_Minor < aMinor));
    }

    /// <summary>
    /// Check if this version is older than another one.
    /// </summary>
    /// <param name="aVersion">Version to compare with.</param>
    /// <returns>True, if this version is older.</returns>
    public bool IsOlderThan(FirmwareVersion aVersion)
    {
      return IsOlderThan(aVersion._Major, aVersion._Minor);
    }

    /// <summary>
    /// The version as text, e.g. "1.40".
    /// </summary>
    public override string ToString()
    {
      // The minor is padded to two digits: minor 4 prints as "1.04" and minor 40 as "1.40". Minor
      // 4 and minor 40 are therefore different versions.
      return _Major + "." + _Minor.ToString("00");
    }
  }

  /// <summary>
  /// Firmware, hardware and SHDLC protocol versions of a device.
  /// </summary>
  public struct DeviceVersion
  {
    /// <summary>
    /// Firmware major version.
    /// </summary>
    public byte FwMajor;

    /// <summary>
    /// Firmware minor version.
    /// </summary>
    public byte FwMinor;

    /// <summary>
    /// True for a debug build of the firmware.
    /// </summary>
    public bool FwDebugState;

    /// <summary>
    /// Hardware major version.
    /// </summary>
    public byte HwMajor;

    /// <summary>
    /// Hardware minor version.
    /// </summary>
    public byte HwMinor;

    /// <summary>
    /// SHDLC protocol major version.
    /// </summary>
    public byte ShdlcMajor;

    /// <summary>
    /// SHDLC protocol minor version.
    /// </summary>
    public byte ShdlcMinor;
  }

  /// <summary>
  /// Product types of SHDLC devices, by the code that the device reports as its device info 0 (a hex string).
  /// </summary>
  public enum ProductType : uint
  {
    /// <summary>
    /// SFC5xxx mass flow controller.
    /// </summary>
    SFC5xxx = 0x00050000,
  }

  /// <summary>
  /// Microcontroller a firmware hex file was compiled for.
  /// </summary>
  public enum Microcontroller
  {
    /// <summary>
    /// STM32 microcontroller of the SFC5xxx.
    /// </summary>
    STM32 = 0,
  }

  /// <summary>
  /// Callback that the driver calls during a firmware update to report the progress of the download.
  /// </summary>
  /// <param name="aProgressPercent">Progress of the download in percent (0..100).</param>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate void FwUpdateCallback(uint aProgressPercent);
}
