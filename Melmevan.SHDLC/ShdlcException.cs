using System;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Exception thrown when the SHDLC driver reports an error code.
  /// </summary>
  public class ShdlcException : Exception
  {
    private readonly uint _ErrorCode;

    /// <summary>
    /// The error code returned by the driver.
    /// </summary>
    public uint ErrorCode
    {
      get { return _ErrorCode; }
    }

    /// <summary>
    /// Constructor: the message is the driver's text for the error code.
    /// </summary>
    /// <param name="aErrorCode">The error code returned by the driver.</param>
    public ShdlcException(uint aErrorCode)
      : base(ShdlcDriverDllAdapter.TranslateErrorCode(aErrorCode))
    {
      _ErrorCode = aErrorCode;
    }

    /// <summary>
    /// Throws a ShdlcException, if the given error code is not 0 (no error).
    /// </summary>
    /// <param name="aErrorCode">The error code returned by the driver.</param>
    public static void ThrowIfError(uint aErrorCode)
    {
      // Only 0 counts as success. Every other code throws, including codes the driver has no text
      // for.
      if (aErrorCode != 0)
      {
        throw new ShdlcException(aErrorCode);
      }
    }
  }
}
