using System;
using System.Collections.Generic;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility
{
    /// <summary>
    /// Maps 7-bit data to Code 93 symbol values. The 47 values are the digits (0-9), the letters
    /// (10-35), '-' '.' ' ' '$' '/' '+' '%' (36-42) and the shift symbols ($) (%) (/) (+) (43-46);
    /// every other ASCII character is a shift symbol followed by a letter (full ASCII).
    /// </summary>
    public static class Code93Table
    {
        private const string CHARACTERS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        private const byte SHIFT_DOLLAR = 43;
        private const byte SHIFT_PERCENT = 44;
        private const byte SHIFT_SLASH = 45;
        private const byte SHIFT_PLUS = 46;

        /// <summary>
        /// The characters that are written with a shift symbol, each followed by the letter that
        /// pairs with it; 0 (NUL) is (%)U.
        /// </summary>
        private static readonly Dictionary<byte, byte[]> FullAsciiMap = new Dictionary<byte, byte[]>();

        static Code93Table()
        {
            FullAsciiMap.Add(0, Pair(SHIFT_PERCENT, 'U'));
            for (int c = 1; c <= 26; c++)
            {
                FullAsciiMap.Add((byte)c, Pair(SHIFT_DOLLAR, (char)('A' + c - 1)));
            }
            AddRange(27, "ABCDE", SHIFT_PERCENT);
            AddRange('!', "ABC", SHIFT_SLASH);
            AddRange('&', "FGHIJ", SHIFT_SLASH);
            AddRange(',', "L", SHIFT_SLASH);
            AddRange(':', "Z", SHIFT_SLASH);
            AddRange(';', "FGHIJ", SHIFT_PERCENT);
            AddRange('@', "V", SHIFT_PERCENT);
            AddRange('[', "KLMNO", SHIFT_PERCENT);
            AddRange('`', "W", SHIFT_PERCENT);
            AddRange('a', "ABCDEFGHIJKLMNOPQRSTUVWXYZ", SHIFT_PLUS);
            AddRange('{', "PQRST", SHIFT_PERCENT);
        }

        private static void AddRange(int first, string letters, byte shift)
        {
            for (int i = 0; i < letters.Length; i++)
            {
                FullAsciiMap.Add((byte)(first + i), Pair(shift, letters[i]));
            }
        }

        private static byte[] Pair(byte shift, char letter)
        {
            return new byte[] { shift, (byte)CHARACTERS.IndexOf(letter) };
        }

        /// <summary>
        /// Returns the symbol values for data; throws ArgumentException for a byte above 127.
        /// </summary>
        public static byte[] getEncodedCmd(byte[] data)
        {
            List<byte> encoded = new List<byte>();
            foreach (byte b in data)
            {
                byte[] pair;
                int index = CHARACTERS.IndexOf((char)b);
                if (b < 128 && index >= 0)
                {
                    encoded.Add((byte)index);
                }
                else if (FullAsciiMap.TryGetValue(b, out pair))
                {
                    encoded.AddRange(pair);
                }
                else
                {
                    throw new ArgumentException(String.Format("Code 93 can not encode 0x{0:x2}", b));
                }
            }
            return encoded.ToArray();
        }
    }
}
