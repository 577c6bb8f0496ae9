using System;
using System.Runtime;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Exception which can be thrown, if a command is going to be executed, which is not supported by the current FW version of the connected device.
  /// </summary>
  public class CmdNotSupportedByFwException : Exception
  {
    private FirmwareVersion _DeviceFwVersion;
    /// <summary>
    /// Nullable value type: no value means this side has no bound.
    /// </summary>
    private FirmwareVersion? _MinRequiredFwVersion;
    private FirmwareVersion? _MaxAllowedFwVersion;

    /// <summary>
    /// The current FW version of the connected device.
    /// </summary>
    public FirmwareVersion DeviceFwVersion
    {
      get { return _DeviceFwVersion; }
      protected set { _DeviceFwVersion = value; }
    }

    /// <summary>
    /// The min. required FW version for the command to be executed. May be a null reference, if there is no min. version.
    /// </summary>
    public FirmwareVersion? MinRequiredFwVersion
    {
      get { return _MinRequiredFwVersion; }
      protected set { _MinRequiredFwVersion = value; }
    }

    /// <summary>
    /// The max. allowed FW version for the command to be executed. May be a null reference, if there is no max. version.
    /// </summary>
    public FirmwareVersion? MaxAllowedFwVersion
    {
      get { return _MaxAllowedFwVersion; }
      protected set { _MaxAllowedFwVersion = value; }
    }

    /// <summary>
    /// Constructor initializing the exception for the requested FW version range.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMinFwVersion">The min. FW version supporting the desired command. Set to a null reference, if there is no minimum (only max given).</param>
    /// <param name="aMaxFwVersion">The max. FW version supporting the desired command. Set to a null reference, if there is no maximum (only min given).</param>
    public CmdNotSupportedByFwException(FirmwareVersion aDeviceFwVersion, FirmwareVersion? aMinFwVersion, FirmwareVersion? aMaxFwVersion)
      : base(CreateExceptionMessage(aDeviceFwVersion, aMinFwVersion, aMaxFwVersion))
    {
      // The message is already fixed by the base constructor, so changing these values later does
      // not change it.
      DeviceFwVersion = aDeviceFwVersion;
      MinRequiredFwVersion = aMinFwVersion;
      MaxAllowedFwVersion = aMaxFwVersion;
    }

    /// <summary>
    /// Helper method for creating the corresponding exception message, including step, if any of the passed version is a null reference.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMinFwVersion">The min. FW version supporting the desired command. Set to a null reference, if there is no minimum (only max given).</param>
    /// <param name="aMaxFwVersion">The max. FW version supporting the desired command. Set to a null reference, if there is no maximum (only min given).</param>
    /// <returns>The created and corresponding string.</returns>
    private static string CreateExceptionMessage(FirmwareVersion aDeviceFwVersion, FirmwareVersion? aMinFwVersion, FirmwareVersion? aMaxFwVersion)
    {
      string ret;
      if ((aMinFwVersion != null) && (aMaxFwVersion == null))
      {
        ret = "The requested command is supported only with firmware versions >= " + aMinFwVersion;
      }
      else if ((aMinFwVersion == null) && (aMaxFwVersion != null))
      {
        ret = "The requested command is supported only with firmware versions <= " + aMaxFwVersion;
      }
      else if ((aMinFwVersion != null) && (aMaxFwVersion != null))
      {
        ret = "The requested command is supported only with firmware versions between " + aMinFwVersion + " and " + aMaxFwVersion;
      }
      else
      {
        // ThrowIfFwVersionOutOfRange never gets here, but the public constructor can. The throw
        // happens while the base constructor's argument is built, so no
        // CmdNotSupportedByFwException is created.
        throw new Exception("Fatal error: Invalid parameters passed to CmdNotSupportedByFwException.CreateExceptionMessage().");
      }
      // This suffix is added in all three message forms, so the device version always appears in
      // the message.
      ret += " (firmware version on the device: " + aDeviceFwVersion + ").";
      return ret;
    }

    /// <summary>
    /// Helper method for checking if the FW version of the device is within the desired range, and throws the corresponding exception, if not.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMinFwVersion">The min. FW version supporting the desired command. Set to a null reference, if there is no minimum (only max given).</param>
    /// <param name="aMaxFwVersion">The max. FW version supporting the desired command. Set to a null reference, if there is no maximum (only min given).</param>
    public static void ThrowIfFwVersionOutOfRange(FirmwareVersion aDeviceFwVersion, FirmwareVersion? aMinFwVersion, FirmwareVersion? aMaxFwVersion)
    {
      // Passing no bound at all is a caller error, so it throws a plain Exception rather than this
      // type. It is checked first because CreateExceptionMessage cannot build a message for that
      // case either.
      if ((aMinFwVersion == null) && (aMaxFwVersion == null))
      {
        throw new Exception("Fatal error: Invalid parameters passed to CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange().");
      }
      if ((aMinFwVersion != null) && (aMaxFwVersion != null))
      {
        // A minimum newer than its maximum leaves an empty range. It is rejected here, before the
        // device is compared, so a wrong range is reported as a caller error and not as an
        // unsupported command.
        if (aMinFwVersion.Value.IsNewerThan(aMaxFwVersion.Value))
        {
          throw new Exception("Fatal error: Invalid parameters passed to CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange().");
        }
      }

      if (aMinFwVersion != null)
      {
        // The lower bound is inclusive: with a minimum of 1.2, a device at 1.2 passes and one at
        // 1.1 throws.
        if (aDeviceFwVersion.IsOlderThan(aMinFwVersion.Value))
        {
          // Both bounds are passed on, even when only one is violated, so the message shows the
          // whole supported range.
          throw new CmdNotSupportedByFwException(aDeviceFwVersion, aMinFwVersion, aMaxFwVersion);
        }
      }

      if (aMaxFwVersion != null)
      {
        // The upper bound is inclusive too: with a maximum of 2.0, a device at 2.0 passes and one
        // at 2.1 throws.
        if (aDeviceFwVersion.IsNewerThan(aMaxFwVersion.Value))
        {
          throw new CmdNotSupportedByFwException(aDeviceFwVersion, aMinFwVersion, aMaxFwVersion);
        }
      }
    }

    /// <summary>
    /// Helper method for checking if the FW version of the device is within the desired range, and throws the corresponding exception, if not.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMinMajor">The min. FW version supporting the desired command (major version).</param>
    /// <param name="aMinMinor">The min. FW version supporting the desired command (minor version).</param>
    /// <param name="aMaxMajor">The max. FW version supporting the desired command (major version).</param>
    /// <param name="aMaxMinor">The max. FW version supporting the desired command (minor version).</param>
    public static void ThrowIfFwVersionOutOfRange(FirmwareVersion aDeviceFwVersion, uint aMinMajor, uint aMinMinor, uint aMaxMajor, uint aMaxMinor)
    {
      // Both bounds are always given here, so the check that the minimum is not newer than the
      // maximum always runs.
      ThrowIfFwVersionOutOfRange(aDeviceFwVersion, new FirmwareVersion(aMinMajor, aMinMinor, false), new FirmwareVersion(aMaxMajor, aMaxMinor, false));
    }

    /// <summary>
    /// Helper method for checking if the FW version of the device is within the desired range, and throws the corresponding exception, if not.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMinMajor">The min. FW version supporting the desired command (major version).</param>
    /// <param name="aMinMinor">The min. FW version supporting the desired command (minor version).</param>
    public static void ThrowIfFwVersionOlderThan(FirmwareVersion aDeviceFwVersion, uint aMinMajor, uint aMinMinor)
    {
      // With only a minimum, the message reads ">=" followed by that version.
      ThrowIfFwVersionOutOfRange(aDeviceFwVersion, new FirmwareVersion(aMinMajor, aMinMinor, false), null);
    }

    /// <summary>
    /// Helper method for checking if the FW version of the device is within the desired range, and throws the corresponding exception, if not.
    /// </summary>
    /// <param name="aDeviceFwVersion">The current FW version of the device.</param>
    /// <param name="aMaxMajor">The max. FW version supporting the desired command (major version).</param>
    /// <param name="aMaxMinor">The max. FW version supporting the desired command (minor version).</param>
    public static void ThrowIfFwVersionNewerThan(FirmwareVersion aDeviceFwVersion, uint aMaxMajor, uint aMaxMinor)
    {
      // With only a maximum, the message reads "<=" followed by that version.
      ThrowIfFwVersionOutOfRange(aDeviceFwVersion, null, new FirmwareVersion(aMaxMajor, aMaxMinor, false));
    }
  }
}
