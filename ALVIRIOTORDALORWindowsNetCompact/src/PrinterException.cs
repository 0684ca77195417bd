using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// Class of extended exception
    /// </summary>
    public class PrinterException : Exception
    {
        /// <summary>
        /// Set once in the constructor, so callers can branch on the code instead of parsing the
        /// message text.
        /// </summary>
        private ErrorCode errorCode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="cause">Exception message</param>
        public PrinterException(ErrorCode code, String cause)
            : base(cause)
        {
            errorCode = code;
        }

        /// <summary>
        /// Get error code
        /// </summary>
        /// <returns>Error code</returns>
        public ErrorCode GetErrorCode()
        {
            return errorCode;
        }
    }
}
