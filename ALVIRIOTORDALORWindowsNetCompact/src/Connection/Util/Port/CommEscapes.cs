namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    /// <summary>
    /// Extended function flags.  For more information, see EscapeCommFunction.
    /// </summary>
    internal enum CommEscapes : uint
    {
        /// <summary>
        /// Simulate XOFF receipt
        /// </summary>
        SETXOFF = 1,

        /// <summary>
        /// Simulate XON receipt
        /// </summary>
        SETXON = 2,

        /// <summary>
        /// Set RTS signal to assert RTS
        /// </summary>
        SETRTS = 3,

        /// <summary>
        /// Set RTS signal to reset RTS
        /// </summary>
        CLRRTS = 4,

        /// <summary>
        /// Set the DTR signal to assert DTR.
        /// </summary>
        SETDTR = 5,

        /// <summary>
        /// Set the DTR signal to reset DTR.
        /// </summary>
        CLRDTR = 6,

        /// <summary>
        /// Reset device if possible.
        /// </summary>
        RESETDEV = 7,

        /// <summary>
        /// Turn on break condition.
        /// </summary>
        SETBREAK = 8,

        /// <summary>
        /// Turn off break condition.
        /// </summary>
        CLRBREAK = 9
    }//end enum CommEscapes

}
