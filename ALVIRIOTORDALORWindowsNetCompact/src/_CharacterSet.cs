/*
 * Turns a CharacterSet value into a pair: a number returned by getIntValue and an encoding name
 * returned by getCodePage. Both are fixed when the object is built. Unlisted values fall back to
 * the pair for CODEPAGE_437. The constructor also fills the static notsupported list, so that list
 * is empty until the first instance exists and is shared by every instance.
 */
using System;
using System.Collections.Generic;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// Class of character set
    /// </summary>
    public class _CharacterSet
    {
        /// <summary>
        /// The numbers are not contiguous: 0 to 5, then 13, 14, 16 to 19, 34, 37 and 45 to 48. For
        /// example, CODEPAGE_857 yields 13 with ibm857.
        /// </summary>
        private int intValue;
        private string strCodePage;

        public static List<CharacterSet> notsupported = new List<CharacterSet>();

        /// <summary>
        /// These are the encoding names getCodePage returns, with their mixed letter case kept as
        /// written. CODEPAGE_KATAKANA maps to shift_jis.
        /// </summary>
        private String CODEPAGE_437 = "IBM437";
        private String CODEPAGE_KATAKANA = "shift_jis";
        private String CODEPAGE_850 = "ibm850";
        private String CODEPAGE_860 = "IBM860";
        private String CODEPAGE_863 = "IBM863";
        private String CODEPAGE_865 = "IBM865";
        private String CODEPAGE_857 = "ibm857";
        private String CODEPAGE_737 = "ibm737";
        private String CODEPAGE_1252 = "windows-1252";
        private String CODEPAGE_866 = "cp866";
        private String CODEPAGE_852 = "ibm852";
        private String CODEPAGE_858 = "IBM00858";
        private String CODEPAGE_864 = "IBM864";
        private String CODEPAGE_855 = "IBM855";
        private String CODEPAGE_1250 = "windows-1250";
        private String CODEPAGE_1251 = "windows-1251";
        private String CODEPAGE_1253 = "windows-1253";
        private String CODEPAGE_1254 = "windows-1254";

        public _CharacterSet(CharacterSet chr)
        {
            switch (chr)
            {
                case CharacterSet.CODEPAGE_437:
                    intValue = 0;
                    strCodePage = CODEPAGE_437;
                    break;
                case CharacterSet.CODEPAGE_KATAKANA:
                    intValue = 1;
                    strCodePage = CODEPAGE_KATAKANA;
                    break;
                case CharacterSet.CODEPAGE_850:
                    intValue = 2;
                    strCodePage = CODEPAGE_850;
                    break;
                case CharacterSet.CODEPAGE_860:
                    intValue = 3;
                    strCodePage = CODEPAGE_860;
                    break;
                case CharacterSet.CODEPAGE_863:
                    intValue = 4;
                    strCodePage = CODEPAGE_863;
                    break;
                case CharacterSet.CODEPAGE_865:
                    intValue = 5;
                    strCodePage = CODEPAGE_865;
                    break;
                case CharacterSet.CODEPAGE_857:
                    intValue = 13;
                    strCodePage = CODEPAGE_857;
                    break;
                case CharacterSet.CODEPAGE_737:
                    intValue = 14;
                    strCodePage = CODEPAGE_737;
                    break;
                case CharacterSet.CODEPAGE_1252:
                    intValue = 16;
                    strCodePage = CODEPAGE_1252;
                    break;
                case CharacterSet.CODEPAGE_866:
                    intValue = 17;
                    strCodePage = CODEPAGE_866;
                    break;
                case CharacterSet.CODEPAGE_852:
                    intValue = 18;
                    strCodePage = CODEPAGE_852;
                    break;
                case CharacterSet.CODEPAGE_858:
                    intValue = 19;
                    strCodePage = CODEPAGE_858;
                    break;
                case CharacterSet.CODEPAGE_864:
                    intValue = 34;
                    strCodePage = CODEPAGE_864;
                    break;
                case CharacterSet.CODEPAGE_855:
                    intValue = 37;
                    strCodePage = CODEPAGE_855;
                    break;
                case CharacterSet.CODEPAGE_1250:
                    intValue = 45;
                    strCodePage = CODEPAGE_1250;
                    break;
                case CharacterSet.CODEPAGE_1251:
                    intValue = 46;
                    strCodePage = CODEPAGE_1251;
                    break;
                case CharacterSet.CODEPAGE_1253:
                    intValue = 47;
                    strCodePage = CODEPAGE_1253;
                    break;
                case CharacterSet.CODEPAGE_1254:
                    intValue = 48;
                    strCodePage = CODEPAGE_1254;
                    break;
                // Any CharacterSet value not listed above, such as one cast from an out-of-range
                // integer, gets the same pair as CODEPAGE_437: 0 and IBM437.
                default:
                    intValue = 0;
                    strCodePage = CODEPAGE_437;
                    break;
            }
            // Each construction appends the same eleven character sets. CODEPAGE_KATAKANA, 1252,
            // 864, 1250, 1251, 1253 and 1254 are never added. The list is static, so each new
            // instance appends the eleven again.
            notsupported.Add(CharacterSet.CODEPAGE_437);
            notsupported.Add(CharacterSet.CODEPAGE_850);
            notsupported.Add(CharacterSet.CODEPAGE_860);
            notsupported.Add(CharacterSet.CODEPAGE_863);
            notsupported.Add(CharacterSet.CODEPAGE_865);
            notsupported.Add(CharacterSet.CODEPAGE_857);
            notsupported.Add(CharacterSet.CODEPAGE_737);
            notsupported.Add(CharacterSet.CODEPAGE_866);
            notsupported.Add(CharacterSet.CODEPAGE_852);
            notsupported.Add(CharacterSet.CODEPAGE_858);
            notsupported.Add(CharacterSet.CODEPAGE_855);
        }

        /// <summary>
        /// Get integer value of character set
        /// </summary>
        /// <returns>Character set value</returns>
        public int getIntValue()
        {
            return intValue;
        }

        /// <summary>
        /// Get encoding code page of character set
        /// </summary>
        /// <returns>Encoding code page</returns>
        public String getCodePage()
        {
            return strCodePage;
        }
    }
}
