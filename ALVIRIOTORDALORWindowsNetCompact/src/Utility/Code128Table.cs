/*
 * Builds Code 128 lookup tables and uses them to turn a byte command into a sequence of Code 128
 * symbol values. A static constructor fills six public dictionaries once, before any member is
 * first used: a text-keyed map and a byte-keyed map for each of sets A, B and C. getEncodedCmd
 * reads only the byte-keyed maps. It walks the input once. Brace escapes choose the active map or
 * emit a start, switch, shift or function value, and every other byte is looked up in the active
 * map. Apart from that active map, its only state is a one-shot shift flag and the growing output
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility
{
    public class Code128Table
    {
        /// <summary>
        /// Text-keyed set A table, mapping one-character strings to symbol values. Unlike
        /// CodeAByteMap it holds only four control characters: tab, line feed, form feed and
        /// carriage return map to 73, 74, 76 and 77. Printable characters from space to underscore
        /// map to 0 through 63. The field is public, static and assignable, so any change a caller
        /// makes is seen by every later reader in the process.
        /// </summary>
        public static Dictionary<String, Byte> CodeAStringMap = new Dictionary<string, byte>();
        /// <summary>
        /// Byte-keyed set A table read by getEncodedCmd. Bytes 0x00 to 0x1F map to 64 to 95, and
        /// bytes 32 to 95 map to 0 to 63, giving 96 keys in all. Bytes from 96 up, lowercase
        /// letters included, are absent, so they make getEncodedCmd throw while set A is active.
        /// </summary>
        public static Dictionary<Byte, Byte> CodeAByteMap = new Dictionary<byte, byte>();

        /// <summary>
        /// Text-keyed set B table. Space through tilde map to their character code minus 32, so "~"
        /// gives 126 - 32 = 94. It has no control characters and no entry for byte 127.
        /// </summary>
        public static Dictionary<String, Byte> CodeBStringMap = new Dictionary<string, byte>();
        /// <summary>
        /// Byte-keyed set B table. Bytes 32 to 127 map to 0 to 95 by subtracting 32; for example
        /// 'b' (98) gives 66. Control bytes below 32 are absent, so in set B they can only be
        /// written after a SHIFT escape, which sends the next byte to set A.
        /// </summary>
        public static Dictionary<Byte, Byte> CodeBByteMap = new Dictionary<byte, byte>();

        /// <summary>
        /// Text-keyed set C table. It holds tab, line feed, form feed, carriage return and every
        /// character from space to "c", each mapped to its own character code; for example "A"
        /// gives 65. No key is longer than one character.
        /// </summary>
        public static Dictionary<String, Byte> CodeCStringMap = new Dictionary<string, byte>();
        /// <summary>
        /// Byte-keyed set C table. Every byte value from 0 to 99 maps to itself, and nothing above
        /// 99 is present. The input byte is therefore the pair value itself, not digit text. The
        /// single byte 12 encodes as symbol 12, while the characters '1' (49) and '2' (50) encode
        /// as two symbols, 49 and 50.
        /// </summary>
        public static Dictionary<Byte, Byte> CodeCByteMap = new Dictionary<byte, byte>();
        /// <summary>
        /// Runs once, before the first access to any static member, and fills all six maps in
        /// ascending key order. Dictionary.Add throws on a duplicate key. Adding any key twice here
        /// would therefore make type initialization fail and leave the class unusable for the rest
        /// of the process, instead of quietly overwriting a value.
        /// </summary>
        static Code128Table()
        {
            // Control bytes 0x00 to 0x1F go into set A at 64 plus the byte, so 0x00 gives 64 and
            // 0x1F gives 95. Set B gets no entry for any of them.
            CodeAByteMap.Add(0x00, 64);
            // Set C gets the same control bytes at their own value, which starts its 0 to 99
            // identity range.
            CodeCByteMap.Add(0x00, 0);
            CodeAByteMap.Add(0x01, 65);
            CodeCByteMap.Add(0x01, 1);
            CodeAByteMap.Add(0x02, 66);
            CodeCByteMap.Add(0x02, 2);
            CodeAByteMap.Add(0x03, 67);
            CodeCByteMap.Add(0x03, 3);
            CodeAByteMap.Add(0x04, 68);
            CodeCByteMap.Add(0x04, 4);
            CodeAByteMap.Add(0x05, 69);
            CodeCByteMap.Add(0x05, 5);
            CodeAByteMap.Add(0x06, 70);
            CodeCByteMap.Add(0x06, 6);
            CodeAByteMap.Add(0x07, 71);
            CodeCByteMap.Add(0x07, 7);
            CodeAByteMap.Add(0x08, 72);
            CodeCByteMap.Add(0x08, 8);
            // Only four control characters get text keys: tab, line feed, form feed and carriage
            // return, and only in sets A and C. Tab goes to 73 in A (64 + 9) and to 9 in C.
            CodeAStringMap.Add("\t", 73);
            CodeCStringMap.Add("\t", 9);
            CodeAByteMap.Add(0x09, 73);
            CodeCByteMap.Add(0x09, 9);
            CodeAStringMap.Add("\n", 74);
            CodeCStringMap.Add("\n", 10);
            CodeAByteMap.Add(0x0A, 74);
            CodeCByteMap.Add(0x0A, 10);
            CodeAByteMap.Add(0x0B, 75);
            CodeCByteMap.Add(0x0B, 11);
            CodeAStringMap.Add("\f", 76);
            CodeCStringMap.Add("\f", 12);
            CodeAByteMap.Add(0x0C, 76);
            CodeCByteMap.Add(0x0C, 12);
            // Carriage return, byte 0x0D, follows the same rule in both the text and byte maps: 64
            // + 13 = 77 in set A and 13 in set C.
            CodeAStringMap.Add("\r", 77);
            CodeCStringMap.Add("\r", 13);
            CodeAByteMap.Add(0x0D, 77);
            CodeCByteMap.Add(0x0D, 13);
            CodeAByteMap.Add(0x0E, 78);
            CodeCByteMap.Add(0x0E, 14);
            CodeAByteMap.Add(0x0F, 79);
            CodeCByteMap.Add(0x0F, 15);
            CodeAByteMap.Add(0x10, 80);
            CodeCByteMap.Add(0x10, 16);
            CodeAByteMap.Add(0x11, 81);
            CodeCByteMap.Add(0x11, 17);
            CodeAByteMap.Add(0x12, 82);
            CodeCByteMap.Add(0x12, 18);
            CodeAByteMap.Add(0x13, 83);
            CodeCByteMap.Add(0x13, 19);
            CodeAByteMap.Add(0x14, 84);
            CodeCByteMap.Add(0x14, 20);
            CodeAByteMap.Add(0x15, 85);
            CodeCByteMap.Add(0x15, 21);
            CodeAByteMap.Add(0x16, 86);
            CodeCByteMap.Add(0x16, 22);
            CodeAByteMap.Add(0x17, 87);
            CodeCByteMap.Add(0x17, 23);
            CodeAByteMap.Add(0x18, 88);
            CodeCByteMap.Add(0x18, 24);
            CodeAByteMap.Add(0x19, 89);
            CodeCByteMap.Add(0x19, 25);
            CodeAByteMap.Add(0x1A, 90);
            CodeCByteMap.Add(0x1A, 26);
            CodeAByteMap.Add(0x1B, 91);
            CodeCByteMap.Add(0x1B, 27);
            CodeAByteMap.Add(0x1C, 92);
            CodeCByteMap.Add(0x1C, 28);
            CodeAByteMap.Add(0x1D, 93);
            CodeCByteMap.Add(0x1D, 29);
            CodeAByteMap.Add(0x1E, 94);
            CodeCByteMap.Add(0x1E, 30);
            // 0x1F closes set A's control range at 95, the highest value set A uses. Together with
            // 0 to 63 for space through underscore, set A covers symbol values 0 to 95 with no
            // gaps.
            CodeAByteMap.Add(0x1F, 95);
            CodeCByteMap.Add(0x1F, 31);

            // These locals are reused by every following block. strVal and byteVal0 hold the same
            // character as text and as a byte; codeValue is the value for sets A and B, and
            // codeValue2 the value for set C. Each block must assign every local it adds, or it
            // would add a stale value left by the block above.
            String strVal = " ";
            Byte byteVal0 = 32;
            Byte codeValue;
            codeValue = 0;
            Byte codeValue2 = 32;
            // From space through underscore, sets A and B share one value: the character code
            // minus 32. Space gives 32 - 32 = 0.
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            // Set C stores the character code itself instead, so space is 32 there.
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "!";
            byteVal0 = 33;
            codeValue = 1;
            codeValue2 = 33;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "\"";
            byteVal0 = 34;
            codeValue = 2;
            codeValue2 = 34;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);
            
            strVal = "#";
            byteVal0 = 35;
            codeValue = 3;
            codeValue2 = 35;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "$";
            byteVal0 = 36;
            codeValue = 4;
            codeValue2 = 36;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "%";
            byteVal0 = 37;
            codeValue = 5;
            codeValue2 = 37;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "&";
            byteVal0 = 38;
            codeValue = 6;
            codeValue2 = 38;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "'";
            byteVal0 = 39;
            codeValue = 7;
            codeValue2 = 39;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "(";
            byteVal0 = 40;
            codeValue = 8;
            codeValue2 = 40;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ")";
            byteVal0 = 41;
            codeValue = 9;
            codeValue2 = 41;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "*";
            byteVal0 = 42;
            codeValue = 10;
            codeValue2 = 42;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "+";
            byteVal0 = 43;
            codeValue = 11;
            codeValue2 = 43;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ",";
            byteVal0 = 44;
            codeValue = 12;
            codeValue2 = 44;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "-";
            byteVal0 = 45;
            codeValue = 13;
            codeValue2 = 45;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ".";
            byteVal0 = 46;
            codeValue = 14;
            codeValue2 = 46;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "/";
            byteVal0 = 47;
            codeValue = 15;
            codeValue2 = 47;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            // '0' is byte 48, so sets A and B give 48 - 32 = 16 and set C gives 48. Set C does not
            // pair digits here; each digit byte is its own symbol.
            strVal = "0";
            byteVal0 = 48;
            codeValue = 16;
            codeValue2 = 48;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "1";
            byteVal0 = 49;
            codeValue = 17;
            codeValue2 = 49;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "2";
            byteVal0 = 50;
            codeValue = 18;
            codeValue2 = 50;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "3";
            byteVal0 = 51;
            codeValue = 19;
            codeValue2 = 51;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "4";
            byteVal0 = 52;
            codeValue = 20;
            codeValue2 = 52;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "5";
            byteVal0 = 53;
            codeValue = 21;
            codeValue2 = 53;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "6";
            byteVal0 = 54;
            codeValue = 22;
            codeValue2 = 54;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "7";
            byteVal0 = 55;
            codeValue = 23;
            codeValue2 = 55;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "8";
            byteVal0 = 56;
            codeValue = 24;
            codeValue2 = 56;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "9";
            byteVal0 = 57;
            codeValue = 25;
            codeValue2 = 57;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ":";
            byteVal0 = 58;
            codeValue = 26;
            codeValue2 = 58;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ";";
            byteVal0 = 59;
            codeValue = 27;
            codeValue2 = 59;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "<";
            byteVal0 = 60;
            codeValue = 28;
            codeValue2 = 60;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "=";
            byteVal0 = 61;
            codeValue = 29;
            codeValue2 = 61;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = ">";
            byteVal0 = 62;
            codeValue = 30;
            codeValue2 = 62;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "?";
            byteVal0 = 63;
            codeValue = 31;
            codeValue2 = 63;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "@";
            byteVal0 = 64;
            codeValue = 32;
            codeValue2 = 64;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            // Uppercase letters follow the same rule. 'A' (65) is 33 in sets A and B and 65 in set
            // C, which is the 33 that 'A' produces in set B in getEncodedCmd.
            strVal = "A";
            byteVal0 = 65;
            codeValue = 33;
            codeValue2 = 65;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "B";
            byteVal0 = 66;
            codeValue = 34;
            codeValue2 = 66;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "C";
            byteVal0 = 67;
            codeValue = 35;
            codeValue2 = 67;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "D";
            byteVal0 = 68;
            codeValue = 36;
            codeValue2 = 68;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "E";
            byteVal0 = 69;
            codeValue = 37;
            codeValue2 = 69;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "F";
            byteVal0 = 70;
            codeValue = 38;
            codeValue2 = 70;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "G";
            byteVal0 = 71;
            codeValue = 39;
            codeValue2 = 71;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "H";
            byteVal0 = 72;
            codeValue = 40;
            codeValue2 = 72;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "I";
            byteVal0 = 73;
            codeValue = 41;
            codeValue2 = 73;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "J";
            byteVal0 = 74;
            codeValue = 42;
            codeValue2 = 74;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "K";
            byteVal0 = 75;
            codeValue = 43;
            codeValue2 = 75;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "L";
            byteVal0 = 76;
            codeValue = 44;
            codeValue2 = 76;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "M";
            byteVal0 = 77;
            codeValue = 45;
            codeValue2 = 77;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "N";
            byteVal0 = 78;
            codeValue = 46;
            codeValue2 = 78;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "O";
            byteVal0 = 79;
            codeValue = 47;
            codeValue2 = 79;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "P";
            byteVal0 = 80;
            codeValue = 48;
            codeValue2 = 80;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "Q";
            byteVal0 = 81;
            codeValue = 49;
            codeValue2 = 81;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "R";
            byteVal0 = 82;
            codeValue = 50;
            codeValue2 = 82;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "S";
            byteVal0 = 83;
            codeValue = 51;
            codeValue2 = 83;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "T";
            byteVal0 = 84;
            codeValue = 52;
            codeValue2 = 84;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "U";
            byteVal0 = 85;
            codeValue = 53;
            codeValue2 = 85;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "V";
            byteVal0 = 86;
            codeValue = 54;
            codeValue2 = 86;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "W";
            byteVal0 = 87;
            codeValue = 55;
            codeValue2 = 87;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "X";
            byteVal0 = 88;
            codeValue = 56;
            codeValue2 = 88;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "Y";
            byteVal0 = 89;
            codeValue = 57;
            codeValue2 = 89;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "Z";
            byteVal0 = 90;
            codeValue = 58;
            codeValue2 = 90;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "[";
            byteVal0 = 91;
            codeValue = 59;
            codeValue2 = 91;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "\\";
            byteVal0 = 92;
            codeValue = 60;
            codeValue2 = 92;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "]";
            byteVal0 = 93;
            codeValue = 61;
            codeValue2 = 93;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "^";
            byteVal0 = 94;
            codeValue = 62;
            codeValue2 = 94;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            // Underscore (95) is the last key shared by sets A and B, at 95 - 32 = 63.
            strVal = "_";
            byteVal0 = 95;
            codeValue = 63;
            codeValue2 = 95;
            CodeAStringMap.Add(strVal, codeValue);
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeAByteMap.Add(byteVal0, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            // From the grave accent on, set A gets no entries. Only set B (96 - 32 = 64) and set C
            // (96) receive keys.
            strVal = "`";
            byteVal0 = 96;
            codeValue = 64;
            codeValue2 = 96;
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);
            
            strVal = "a";
            byteVal0 = 97;
            codeValue = 65;
            codeValue2 = 97;
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "b";
            byteVal0 = 98;
            codeValue = 66;
            codeValue2 = 98;
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            strVal = "c";
            byteVal0 = 99;
            codeValue = 67;
            codeValue2 = 99;
            CodeBStringMap.Add(strVal, codeValue);
            CodeCStringMap.Add(strVal, codeValue2);
            CodeBByteMap.Add(byteVal0, codeValue);
            CodeCByteMap.Add(byteVal0, codeValue2);

            // Set C stops after 'c' (99), the largest pair value, so from 'd' (100) on only set B
            // gets keys. These blocks leave codeValue2 unassigned because they never read it.
            strVal = "d";
            byteVal0 = 100;
            codeValue = 68;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "e";
            byteVal0 = 101;
            codeValue = 69;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "f";
            byteVal0 = 102;
            codeValue = 70;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "g";
            byteVal0 = 103;
            codeValue = 71;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);


            strVal = "h";
            byteVal0 = 104;
            codeValue = 72;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "i";
            byteVal0 = 105;
            codeValue = 73;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "j";
            byteVal0 = 106;
            codeValue = 74;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "k";
            byteVal0 = 107;
            codeValue = 75;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "l";
            byteVal0 = 108;
            codeValue = 76;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "m";
            byteVal0 = 109;
            codeValue = 77;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "n";
            byteVal0 = 110;
            codeValue = 78;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "o";
            byteVal0 = 111;
            codeValue = 79;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "p";
            byteVal0 = 112;
            codeValue = 80;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "q";
            byteVal0 = 113;
            codeValue = 81;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "r";
            byteVal0 = 114;
            codeValue = 82;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "s";
            byteVal0 = 115;
            codeValue = 83;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "t";
            byteVal0 = 116;
            codeValue = 84;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "u";
            byteVal0 = 117;
            codeValue = 85;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "v";
            byteVal0 = 118;
            codeValue = 86;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "w";
            byteVal0 = 119;
            codeValue = 87;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "x";
            byteVal0 = 120;
            codeValue = 88;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "y";
            byteVal0 = 121;
            codeValue = 89;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "z";
            byteVal0 = 122;
            codeValue = 90;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "{";
            byteVal0 = 123;
            codeValue = 91;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "|";
            byteVal0 = 124;
            codeValue = 92;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "}";
            byteVal0 = 125;
            codeValue = 93;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            strVal = "~";
            byteVal0 = 126;
            codeValue = 94;
            CodeBStringMap.Add(strVal, codeValue);
            CodeBByteMap.Add(byteVal0, codeValue);

            // Byte 127 gets only a set B byte-map entry, value 95, and no text key. It is the last
            // entry added, and it extends set B's byte map to cover 32 through 127.
            byteVal0 = 127;
            codeValue = 95;
            CodeBByteMap.Add(byteVal0, codeValue);

        }
        /// <summary>
        /// Converts raw command bytes into Code 128 symbol values. Brace escapes select the code
        /// set or insert a special symbol, and every other byte is looked up in the map of the
        /// current set. The input must begin with an escape that selects a set. For example, "{BAb"
        /// gives 104, 33, 66, followed by the stop value 106. Any byte that cannot be encoded throws
        /// ArgumentException, and no partial result is returned.
        /// </summary>
        public static byte[] getEncodedCmd(byte[] raw)
        {
            // mode starts as a fresh empty map that matches none of the three static maps by
            // reference. The switch below uses that to tell that no set has been chosen yet.
            // Lookups in it find nothing, so a data byte that comes after an escape but before any
            // set selection still throws.
            Dictionary<Byte, Byte> mode = new Dictionary<byte, byte>();
            // Set by a SHIFT escape and cleared only when the next data byte is looked up, so it
            // stays set across any escapes placed between the two.
            bool shifted = false;
            // Collects boxed Byte values in output order. Every Add in this method passes a Byte,
            // and the copy at the end relies on that.
            ArrayList encoded = new ArrayList();
            // Null or one-byte input is rejected before the loop. A two-byte input such as "{A"
            // passes and returns 103 and 106.
            if (raw == null || raw.Length < 2)
            {
                throw new ArgumentException("Invalid command length");
            }
            // i is declared outside the loop for two reasons: the escape branch advances it by one
            // to consume the escape letter, and the copy loop below reuses it.
            int i = 0;
            for (; i < raw.Length; i++)
            {
                // A brace starts a two-byte escape. The byte after it picks the action in the
                // switch, and the loop's own increment then moves past that byte.
                if (raw[i] == '{')
                {
                    i++;
                    // A brace as the last byte has nothing to select, so the method throws here
                    // instead of reading past the end of the array.
                    if (raw.Length <= i)
                    {
                        throw new ArgumentException("Invalid end character: {");
                    }
                    // Every mode test below compares dictionary references, not contents. That
                    // works only because mode is ever assigned just the three static maps or the
                    // initial placeholder.
                    switch (raw[i])
                    {
                        // SHIFT is only allowed while set A or set B is active. It does not change
                        // the mode; only the next data byte is looked up in the other of the two.
                        case (Byte)'S':
                            if (mode == CodeAByteMap || mode == CodeBByteMap)
                            {
                                // The 98 is added at once, and the flag decides the next byte's
                                // set later. In set B this is how a control byte gets in: "{B{S"
                                // followed by 0x0D gives 104, 98, 77. Likewise "{A{Sa" gives 103,
                                // 98, 65, 106.
                                encoded.Add((Byte)98);//SHIFT
                                shifted = true;
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'S': Invalid start code.");
                            }
                            break;
                        // Selecting set A emits a start value when no set is active yet and a
                        // switch value otherwise. For example, "{B" then "{A" gives 104, then 101.
                        case (Byte)'A':
                            if (mode != CodeAByteMap)
                            {
                                // mode still names the previous set at this point, which is why
                                // this test has to run before mode is reassigned below.
                                if (mode == CodeBByteMap || mode == CodeCByteMap)
                                {
                                    encoded.Add((Byte)101);//CODE_A
                                }
                                else
                                {
                                    encoded.Add((Byte)103);//CODE_START_A
                                }
                                // From here on, mode points at set A's byte map, and data lookups
                                // use it until the next set escape.
                                mode = CodeAByteMap;
                            }
                            else
                            {
                                // Asking for the set that is already active throws instead of
                                // emitting a redundant switch, so "{A{A" fails.
                                throw new ArgumentException("case (Byte)'A': Start code is already A");
                            }
                            break;
                        // Set B follows the same pattern: 104 to start, and 100 to switch from A
                        // or C. For example, "{A" then "{B" gives 103, 100.
                        case (Byte)'B':
                            if (mode != CodeBByteMap)
                            {
                                if (mode == CodeAByteMap || mode == CodeCByteMap)
                                {
                                    encoded.Add((Byte)100);//CODE_B
                                }
                                else
                                {
                                    encoded.Add((Byte)104);//CODE_START_B
                                }
                                mode = CodeBByteMap;
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'B': Start code is already B");
                            }
                            break;
                        // Set C uses 105 to start and 99 to switch. After "{C", each data byte
                        // must be a pair value from 0 to 99, so "{C" followed by the bytes 12 and
                        // 34 gives 105, 12, 34, 106.
                        case (Byte)'C':
                            if (mode != CodeCByteMap)
                            {
                                if (mode == CodeAByteMap || mode == CodeBByteMap)
                                {
                                    encoded.Add((Byte)99);//CODE_C
                                }
                                else
                                {
                                    encoded.Add((Byte)105);//CODE_START_C
                                }
                                mode = CodeCByteMap;
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'C': Start code is already C");
                            }
                            break;
                        // FNC1 is accepted in any set, but not before a set is selected.
                        case (Byte)'1':
                            if (mode == CodeAByteMap || mode == CodeBByteMap || mode == CodeCByteMap)
                            {
                                encoded.Add((Byte)102);//FNC1
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'1': Invalid start code.");
                            }
                            break;
                        // FNC2 (97) is accepted only in sets A and B. In set C, or before any set
                        // is selected, it throws.
                        case (Byte)'2':
                            if (mode == CodeAByteMap || mode == CodeBByteMap)
                            {
                                encoded.Add((Byte)97);//FNC2
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'2': Invalid start code.");
                            }
                            break;
                        // FNC3 is 96 and follows the same rule as FNC2.
                        case (Byte)'3':
                            if (mode == CodeAByteMap || mode == CodeBByteMap)
                            {
                                encoded.Add((Byte)96);//FNC3
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'3': Invalid start code.");
                            }
                            break;
                        // FNC4 has no single value. It emits 101 (the same value as the switch to
                        // A) while set A is active, and 100 (the same value as the switch to B)
                        // while set B is active. In set C or before any set, it throws.
                        case (Byte)'4':
                            if (mode == CodeAByteMap)
                            {
                                encoded.Add((Byte)101);//FNC4
                            }
                            else if (mode == CodeBByteMap)
                            {
                                encoded.Add((Byte)100);//FNC4
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'4': Invalid code.");
                            }
                            break;
                        // A doubled brace writes a literal '{' and needs set B, because only set
                        // B's table holds byte 123. It adds 123 - 32 = 91 directly instead of
                        // looking it up. In set A or C, or before a set is selected, it throws.
                        case (byte)'{':
                            if (mode == CodeBByteMap)
                            {
                                encoded.Add((Byte)91);//Left curly brace
                            }
                            else
                            {
                                throw new ArgumentException("case (Byte)'{': Invalid code.");
                            }
                            break;
                    }
                }
                else
                {
                    // A data byte at index 0 or 1 means the input did not open with a two-byte
                    // escape. For example, "x{A" throws here at once.
                    if (i < 2)
                    {
                        throw new ArgumentException("Invalid start code. first 2 Byte should be start code.");
                    }

                    // The lookup uses the map of the current set, or right after SHIFT the other of
                    // sets A and B. Bytes outside that set throw,
                    // and so do digits above 99 in set C, with the offending byte shown in hex.
                    Dictionary<Byte, Byte> map = shifted ? (mode == CodeAByteMap ? CodeBByteMap : CodeAByteMap) : mode;
                    // Clearing the flag right after the map is chosen limits a SHIFT to one byte.
                    // In "{A{Sab", 'a' comes from set B (65), but 'b' is then looked up in set A,
                    // where it is absent, so the method throws.
                    shifted = false;
                    // The map fields are public and assignable, so the selected map could be null.
                    // Both that case and a missing key end in the throw below.
                    if (map != null && map.ContainsKey(raw[i]))
                    {
                        // The table value is added as it is. In set C it equals the input byte; in
                        // sets A and B it is the byte minus 32, or, for set A control bytes, the
                        // byte plus 64.
                        encoded.Add(map[raw[i]]);
                    }
                    else { 
                        throw new ArgumentException(string.Format("No corresponding value: {0:x2}", raw[i]));
                    }
                }
            }

            // The stop value is appended after every encoded sequence, including one made only
            // of escapes.
            encoded.Add((Byte)106);//STOP
            // The list is copied into an array of the same length, so the result length is the
            // number of values emitted, stop value included. No check symbol is placed between the
            // data and the stop value.
            byte[] data = new byte[encoded.Count];
            for (i = 0; i < data.Length; i++)
            {
                // Each element is unboxed with a cast to Byte. The cast succeeds only because
                // every Add above passed a Byte; adding an int or another numeric type would make
                // it throw InvalidCastException.
                data[i] = (Byte)encoded[i];
            }
            // The caller receives a new array each call, separate from the list and from the
            // static maps.
            return data;
        }
    }
}
