using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility
{
    public static class Arrays
    {
        /// <summary>
        /// Copy of original[from..to); positions past the end of original are zero.
        /// </summary>
        public static byte[] copyOfRange(byte[] original, int from, int to)
        {
            byte[] copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(original.Length - from, copy.Length));
            return copy;
        }
    }
}
