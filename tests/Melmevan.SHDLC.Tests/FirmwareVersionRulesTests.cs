/*
 * Checks the firmware version gates of CmdNotSupportedByFwException against a fixed device version
 * of 1.40. Bounds are inclusive, a version that is too old reports the required minimum, and
 * invalid bounds throw a plain Exception.
 */
using System;
using Melmevan.SHDLC;
using Xunit;

namespace Melmevan.SHDLC.Tests
{
  /// <summary>
  /// The firmware version rules the gated SFC5xxx calls rest on: CmdNotSupportedByFwException's range checks through FirmwareVersion.
  /// </summary>
  public class FirmwareVersionRulesTests
  {
    /// <summary>
    /// The major part is compared first and the minor part only when the majors are equal.
    /// </summary>
    private static readonly FirmwareVersion Device = new FirmwareVersion(1, 40, false);

    [Fact]
    public void VersionsInRangePass()
    {
      // Equal versions pass both checks, because only a strictly older or strictly newer version
      // fails.
      CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(Device, 1, 40);
      CmdNotSupportedByFwException.ThrowIfFwVersionNewerThan(Device, 1, 40);
      CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange(Device, 0, 99, 2, 0);
    }

    [Fact]
    public void TooOldThrowsWithTheRequiredVersion()
    {
      // Only a minimum was given, so MaxAllowedFwVersion stays null, and the minor part is printed
      // with two digits.
      var ex = Assert.Throws<CmdNotSupportedByFwException>(() => CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(Device, 1, 41));
      Assert.Equal("1.41", ex.MinRequiredFwVersion.ToString());
      Assert.Null(ex.MaxAllowedFwVersion);
      Assert.Contains(">= 1.41", ex.Message);
      Assert.Contains("device: 1.40", ex.Message);
      // a higher major version outweighs a lower minor one
      Assert.Throws<CmdNotSupportedByFwException>(() => CmdNotSupportedByFwException.ThrowIfFwVersionOlderThan(Device, 2, 0));
    }

    [Fact]
    public void TooNewThrows()
    {
      // 1.40 lies above the 1.39 maximum, and a minor of 0 prints as "1.00".
      var ex = Assert.Throws<CmdNotSupportedByFwException>(() => CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange(Device, 1, 0, 1, 39));
      Assert.Contains("between 1.00 and 1.39", ex.Message);
      Assert.Throws<CmdNotSupportedByFwException>(() => CmdNotSupportedByFwException.ThrowIfFwVersionNewerThan(Device, 0, 99));
    }

    [Fact]
    public void InvalidParametersAreFatal()
    {
      // A call with neither bound is rejected.
      var none = Assert.Throws<Exception>(() => CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange(Device, null, null));
      Assert.Contains("Invalid parameters", none.Message);
      // a minimum above the maximum
      Assert.Throws<Exception>(() => CmdNotSupportedByFwException.ThrowIfFwVersionOutOfRange(Device, 1, 50, 1, 30));
    }
  }
}
