using System;

namespace Melmevan.SHDLC.SFC5xxx {
    /// <summary>
    /// Exception thrown when the SFC5xxx driver reports an error code.
    /// </summary>
    public class SFC5xxxException : Exception {
        /// <summary>
        /// Constructor: the message is the driver's text for the error code.
        /// </summary>
        /// <param name="aErrorCode">The error code returned by the driver.</param>
        public SFC5xxxException(uint aErrorCode) : base(SFC5xxxDriverDllAdapter.TranslateErrorCode(aErrorCode)) {
        }

        /// <summary>
        /// Throws an SFC5xxxException, if the given error code is not 0 (no error).
        /// </summary>
        /// <param name="aErrorCode">The error code returned by the driver.</param>
        public static void ThrowIfError(uint aErrorCode) {
            // Only 0 means success. Every other value throws, including codes the driver cannot
            // translate.
            if (aErrorCode != 0) {
                // The message comes from the driver's translation when the exception is built, so
                // it is only as specific as that text.
                throw new SFC5xxxException(aErrorCode);
            }
        }
    }
}
