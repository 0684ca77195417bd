using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    /// <summary>
    /// Event flags that specify which events to listen for.
    /// </summary>
    [Flags]
    internal enum CommEventFlags : uint
    {
        /// <summary>
        /// No notification events
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Received a character and placed it in the input buffer.
        /// </summary>
        RXCHAR = 0x0001,

        /// <summary>
        /// Received the character specified by the EventChar property 
        /// in the DCB structure.
        /// </summary>
        RXFLAG = 0x0002,

        /// <summary>
        /// Transmitted a character and the transmit buffer is empty.
        /// </summary>
        TXEMPTY = 0x0004,

        /// <summary>
        /// Detected a change in the CTS line.
        /// </summary>
        CTS = 0x0008,

        /// <summary>
        /// Detected a change in the DSR line.
        /// </summary>
        DSR = 0x0010,

        /// <summary>
        /// Detected a change in the RLSD line.
        /// </summary>
        RLSD = 0x0020,

        /// <summary>
        /// Received a break signal.
        /// </summary>
        BREAK = 0x0040,

        /// <summary>
        /// Detected an error (overrun, parity, or framing).
        /// </summary>
        ERR = 0x0080,

        /// <summary>
        /// Detected a ring indicator.
        /// </summary>
        RING = 0x0100,

        /// <summary>
        /// Detected a printer error. 
        /// </summary>
        PERR = 0x0200,

        /// <summary>
        /// Received by an 80x86 device driver, but not used. 
        /// </summary>
        RX80FULL = 0x0400,

        /// <summary>
        /// Event 1 was detected.  This is the provider-specific event. 
        /// This event has special meaning when used with a modem. 
        /// A modem can use event 1 to indicate that a ring was detected 
        /// even if the ring was too short to activate the ring indicator.
        /// </summary>
        EVENT1 = 0x0800,

        /// <summary>
        /// Event 2 was detected.  This is the provider-specific event. 
        /// </summary>
        EVENT2 = 0x1000,

        /// <summary>
        /// Power supervision.
        /// </summary>
        POWER = 0x2000,

        /// <summary>
        /// All of the events above.
        /// </summary>
        ALL = 0x3FFF
    }//end enum CommEventFlags

}
