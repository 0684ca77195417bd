using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    /// <summary>
    /// Error flags.  For more information, see ClearCommError.
    /// </summary>
    [Flags]
    internal enum CommErrorFlags : uint
    {
        /// <summary>
        /// Character Rx queue overflow
        /// </summary>
        RXOVER = 0x1,

        /// <summary>
        /// Input buffer overflow.  Either there is no room in the input 
        /// buffer, or a character was received after the end of file (EOF) 
        /// character.
        /// </summary>
        OVERRUN = 0x2,

        /// <summary>
        /// Parity error
        /// </summary>
        RXPARITY = 0x4,

        /// <summary>
        /// Framing error
        /// </summary>
        FRAME = 0x8,

        /// <summary>
        /// Break detected
        /// </summary>
        BREAK = 0x10,

        /// <summary>
        /// Tx queue is full
        /// </summary>
        TXFULL = 0x0100,

        /// <summary>
        /// Time-out waiting for CTS.
        /// </summary>
        PTO = 0x200,

        /// <summary>
        /// I/O error
        /// </summary>
        IOE = 0x400,

        /// <summary>
        /// DCB not set
        /// </summary>
        DNS = 0x800,

        /// <summary>
        /// Function not supported
        /// </summary>
        OOP = 0x1000,

        /// <summary>
        /// System has issued a MODE command to the comm port
        /// </summary>
        MODE = 0x8000
    }//end enum CommErrorFlags

}
