/*
 * Turns a two-dimensional code mode into the fixed grid size and the allowed range of data length
 * for that mode, all chosen once in the constructor. The QR range depends on the printer passed
 * in, and every other range is a constant in the code. Afterwards the object only answers
 * questions: getRow and getCol give the grid numbers, and isSizeValid checks a data length against
 * the inclusive range. Row and column use three kinds of value: -1 for modes with no grid size, 0
 * for the automatic DataMatrix mode, and the two numbers from the mode's name for fixed DataMatrix
 * sizes.
 */
using mobileprinter.Mobileprinter;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter {
    public class _Mode2Dcode
    {
        /// <summary>
        /// Grid size for the mode: -1 for QR, MaxiCode, PDF417, NONE and unknown modes, 0 for
        /// DataMatrix AUTO, and otherwise the numbers in the mode's name.
        /// </summary>
        private int row;
        private int col;
        /// <summary>
        /// Inclusive limits on data length used by isSizeValid; both are 0 for NONE, and the
        /// minimum is 1 for most modes.
        /// </summary>
        private int dataSizeMin;
        private int dataSizeMax;

        /// <summary>
        /// The printer is read only in the QR and default branches, for its MAX_QRCODE_SIZE; every
        /// other mode ignores it.
        /// </summary>
        public _Mode2Dcode(Mode2Dcode mode, mobileprinter.Mobileprinter.PrinterBase mPrinter)
        {
            switch (mode)
            {
                // Both QR models share one range taken from the printer, so with an MP_B20, which
                // sets MAX_QRCODE_SIZE to 1725, valid lengths are 1 to 1725.
                case Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL1:
                case Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = mPrinter.MAX_QRCODE_SIZE;
                    break;
                // Square DataMatrix sizes give equal row and col, and every DataMatrix mode, fixed
                // or automatic, shares the range 1 to 3116, so the chosen grid does not narrow the
                // size check.
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_10_10:
                    row = 10;
                    col = 10;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_12_12:
                    row = 12;
                    col = 12;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_14_14:
                    row = 14;
                    col = 14;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_16_16:
                    row = 16;
                    col = 16;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_18_18:
                    row = 18;
                    col = 18;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_20_20:
                    row = 20;
                    col = 20;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_22_22:
                    row = 22;
                    col = 22;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_24_24:
                    row = 24;
                    col = 24;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_26_26:
                    row = 26;
                    col = 26;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_32_32:
                    row = 32;
                    col = 32;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_36_36:
                    row = 36;
                    col = 36;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_40_40:
                    row = 40;
                    col = 40;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_44_44:
                    row = 44;
                    col = 44;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_48_48:
                    row = 48;
                    col = 48;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_52_52:
                    row = 52;
                    col = 52;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_64_64:
                    row = 64;
                    col = 64;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_72_72:
                    row = 72;
                    col = 72;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_80_80:
                    row = 80;
                    col = 80;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_88_88:
                    row = 88;
                    col = 88;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_96_96:
                    row = 96;
                    col = 96;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_104_104:
                    row = 104;
                    col = 104;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_120_120:
                    row = 120;
                    col = 120;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_132_132:
                    row = 132;
                    col = 132;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_144_144:
                    row = 144;
                    col = 144;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                // Rectangular DataMatrix modes keep the first number of the name in row and the
                // second in col, e.g. 8 and 18.
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_8_18:
                    row = 8;
                    col = 18;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_8_32:
                    row = 8;
                    col = 32;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_12_26:
                    row = 12;
                    col = 26;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_12_36:
                    row = 12;
                    col = 36;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_16_36:
                    row = 16;
                    col = 36;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_16_48:
                    row = 16;
                    col = 48;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                // AUTO is the only mode that leaves row and col at 0 instead of -1 or a real size.
                case Mode2Dcode.MODE_2DCODE_DATA_MATRIX_AUTO:
                    row = 0;
                    col = 0;
                    dataSizeMin = 1;
                    dataSizeMax = 3116;
                    break;
                // MaxiCode 2 and 3 are the only modes with a minimum above 1: 16 to 141 for mode 2
                // and 13 to 138 for mode 3.
                case Mode2Dcode.MODE_2DCODE_MAXI_CODE_2:
                    row = -1;
                    col = -1;
                    dataSizeMin = 16;
                    dataSizeMax = 141;
                    break;
                case Mode2Dcode.MODE_2DCODE_MAXI_CODE_3:
                    row = -1;
                    col = -1;
                    dataSizeMin = 13;
                    dataSizeMax = 138;
                    break;
                case Mode2Dcode.MODE_2DCODE_MAXI_CODE_4:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = 138;
                    break;
                case Mode2Dcode.MODE_2DCODE_MAXI_CODE_5:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = 138;
                    break;
                // Standard and compact PDF417 share the range 1 to 499.
                case Mode2Dcode.MODE_2DCODE_PDF417_STANDARD:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = 499;
                    break;
                case Mode2Dcode.MODE_2DCODE_PDF417_COMPACT:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = 499;
                    break;
                // With both limits at 0, isSizeValid accepts only a length of exactly 0 for this
                // mode.
                case Mode2Dcode.MODE_2DCODE_NONE:
                    row = -1;
                    col = -1;
                    dataSizeMin = 0;
                    dataSizeMax = 0;
                    break;
                // Any mode not listed falls back to the QR range from the printer, with no grid
                // size.
                default:
                    row = -1;
                    col = -1;
                    dataSizeMin = 1;
                    dataSizeMax = mPrinter.MAX_QRCODE_SIZE;
                    break;
            }
        }

        /// <summary>
        /// Returns the value chosen in the constructor; callers must tell -1 (no grid) apart from 0
        /// (automatic).
        /// </summary>
        public int getRow()
        {
            return row;
        }

        public int getCol()
        {
            return col;
        }

        /// <summary>
        /// Both ends are inclusive: for MaxiCode 3 a length of 12 fails, 13 and 138 pass, and 139
        /// fails. Negative lengths fail for every mode, because each minimum is 0 or more.
        /// </summary>
        public bool isSizeValid(int size)
        {
            if (size < dataSizeMin || size > dataSizeMax)
            {
                return false;
            }
            return true;
        }
    }
}
