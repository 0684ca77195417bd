using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    /// <summary>
    /// Modem status flags.
    /// </summary>
    [Flags]
    internal enum CommModemStatusFlags : uint
    {
        /// <summary> The CTS (clear-to-send) signal is on.
        /// </summary>
        MS_CTS_ON = 0x0010,

        /// <summary>The DSR (data-set-ready) signal is on.
        /// </summary>
        MS_DSR_ON = 0x0020,

        /// <summary>The ring indicator signal is on.
        /// </summary>
        MS_RING_ON = 0x0040,

        /// <summary>The carrier is detected.
        /// </summary>
        MS_RLSD_ON = 0x0080
    }//end enum CommModemStatusFlags

}
