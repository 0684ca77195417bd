/*
 * Maps each TypeBarcode value to the printer's barcode settings: a command character, a data
 * length range, a module height range and a validation delegate. _TypeBarcode picks these once in
 * its constructor. Callers then check the data with isSizeValid and isDataValid, the latter
 * invoking the chosen Strategy method. Strategy holds the per-symbology character checks; each
 * logs the first rejected byte as two hex digits and returns false.
 */
using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    public class _TypeBarcode
    {
        /// <summary>
        /// Character code for the type, stored as an int; the two JAN13 add-on types share 'W'.
        /// </summary>
        int mValue;
        int moduleHeightMin;
        int moduleHeightMax;
        int dataSizeMin;
        int dataSizeMax;
        /// <summary>
        /// Chosen per type in the constructor and called by isDataValid; the field is public, so a
        /// caller can replace it after construction.
        /// </summary>
        public checkDataValidity strategy;

        public _TypeBarcode(TypeBarcode type, ModuleWidthBarcode moduleWidth)
        {
            // All types allow heights up to 255; the four GS1 types tie the minimum to the module
            // width.
            switch (type) {
                case TypeBarcode.TYPE_BARCODE_UPC_A:
                    mValue = 'A';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 11;
                    dataSizeMax = 12;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_UPC_E:
                    mValue = 'B';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 11;
                    dataSizeMax = 12;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_JAN13:
                    mValue = 'C';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 12;
                    dataSizeMax = 13;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_JAN8:
                    mValue = 'D';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 7;
                    dataSizeMax = 8;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_CODE39:
                    mValue = 'E';
                    strategy = Strategy.CODE39_checkDataValidity;
                    dataSizeMin = 1;
                    dataSizeMax = 150;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_ITF:
                    mValue = 'F';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 2;
                    dataSizeMax = 150;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_CODABAR:
                    mValue = 'G';
                    strategy = Strategy.CODABAR_checkDataValidity;
                    dataSizeMin = 3;
                    dataSizeMax = 150;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_CODE128:
                    mValue = 'I';
                    strategy = Strategy.CODE128_checkDataValidity;
                    dataSizeMin = 2;
                    dataSizeMax = 150;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_CODE93:
                    mValue = 'H';
                    strategy = Strategy.CODE93_checkDataValidity;
                    dataSizeMin = 1;
                    dataSizeMax = 150;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_JAN13_ADDON2:
                    // The two add-on types differ only in length range: 14 to 15 bytes here, and
                    // 17 to 18 for ADDON5.
                    mValue = 'W';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 14;
                    dataSizeMax = 15;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_JAN13_ADDON5:
                    mValue = 'W';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 17;
                    dataSizeMax = 18;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_GS1_OMNI_DIRECTIONAL:
                    mValue = 'K';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 13;
                    dataSizeMax = 13;
                    // The minimum height scales with the width's int value; for example, a width
                    // of numeric value 2 gives a minimum of 66.
                    moduleHeightMin = 33 * (int)moduleWidth;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_GS1_TRUNCATED:
                    mValue = 'L';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 13;
                    dataSizeMax = 13;
                    // The factor is 13 here, 10 for LIMITED and 34 for EXPANDED; a width value of
                    // 3 gives 39, 30 and 102.
                    moduleHeightMin = 13 * (int)moduleWidth;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_GS1_LIMITED:
                    mValue = 'M';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 13;
                    dataSizeMax = 13;
                    moduleHeightMin = 10 * (int)moduleWidth;
                    moduleHeightMax = 255;
                    break;
                case TypeBarcode.TYPE_BARCODE_GS1_EXPANDED:
                    mValue = 'N';
                    strategy = Strategy.GS1_EXPANDED_checkDataValidity;
                    dataSizeMin = 2;
                    dataSizeMax = 255;
                    moduleHeightMin = 34 * (int)moduleWidth;
                    moduleHeightMax = 255;
                    break;
                // Unrecognised types fall back to the same settings as UPC-A.
                default:
                    mValue = 'A';
                    strategy = Strategy.NUMBERS_checkDataValidity;
                    dataSizeMin = 11;
                    dataSizeMax = 12;
                    moduleHeightMin = 1;
                    moduleHeightMax = 255;
                    break;
            }
        }

        public int getmValue()
        {
            return mValue;
        }

        public int getModuleHeightMin()
        {
            return moduleHeightMin;
        }

        public int getModuleHeightMax()
        {
            return moduleHeightMax;
        }

        public bool isSizeValid(byte[] data)
        {
            // Inclusive at both ends; for example, JAN8 accepts 7 or 8 bytes, and the GS1
            // omnidirectional type exactly 13.
            return (data.Length >= dataSizeMin && data.Length <= dataSizeMax);
        }

        public bool isDataValid(byte[] data)
        {
            return strategy(data);
        }

        
    }

    public static class Strategy
    {
        private static readonly string TAG = typeof(Strategy).Name;

        /// <summary>
        /// Only ASCII digits 0x30 to 0x39 pass; an empty array passes because the loop has nothing
        /// to reject.
        /// </summary>
        static public bool NUMBERS_checkDataValidity(byte[] data)
        {
            foreach (byte b in data) {
                if (b < '0' || b > '9'){
                    Utility.Logging.e(TAG, "", String.Format("invalid char: {0:x2}", b));
                    return false;
                }
            }
            return true;
        }

        static public bool CODE39_checkDataValidity(byte[] data)
        {
            // Accepts digits, uppercase A to Z and the seven symbols space $ % + - . /; lowercase
            // letters fail.
            foreach (byte b in data) {
                if (' ' != b && '$' != b && '%' != b && '+' != b && '-' != b && '.' != b && '/' != b
                    ) {
                    if ('0' > b || b > '9') {
                        if ('A' > b || b > 'Z') {
                            Utility.Logging.e(TAG, "", String.Format("invalid char: {0:x2}", b));
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        static public bool CODE93_checkDataValidity(byte[] data)
        {
            foreach (byte b in data) {
                // Any 7-bit ASCII byte passes; bytes of 128 and above fail.
                if (b > 127) {
                    Utility.Logging.e(TAG, "", String.Format("invalid char: {0:x2}", b));
                    return false;
                }
            }
            return true;
        }

        static public bool CODE128_checkDataValidity(byte[] data)
        {
            // Accepts every input, so for this type only isSizeValid bounds the data.
            return true;
        }

        static public bool CODABAR_checkDataValidity(byte[] data)
        {

            // Reads data[0] and the last byte directly, so it needs at least two bytes. The
            // CODABAR range of 3 to 150 in _TypeBarcode guarantees this when isSizeValid is
            // checked first.
            int i = 0;
            if (data[i] != 'A' && data[i] != 'B' && data[i] != 'C' && data[i] != 'D') {
                Utility.Logging.e(TAG, "", String.Format("invalid start char: {0:x2}", data[i]));
                return false;
            }
            i++;

            // Inner bytes, from index 1 to Length - 2, may be digits or + . / : $ -. For example,
            // A12-3B passes, while A12*3B fails at the asterisk.
            for (; i < (data.Length - 1); i++) {
                if ('0' > data[i] || data[i] > '9') {
                    if ('+' != data[i] && '.' != data[i] &&
                    '/' != data[i] && ':' != data[i] && '$' != data[i] && '-' != data[i]) {
                        Utility.Logging.e(TAG, "", String.Format("invalid data: {0:x2}", data[i]));
                        return false;
                    }
                }
            }

            // After the loop, i equals Length - 1, so this tests the stop character, which must
            // also be A, B, C or D.
            if (data[i] != 'A' && data[i] != 'B' && data[i] != 'C' && data[i] != 'D') {
                Utility.Logging.e(TAG, "", String.Format("invalid end char: {0:x2}", data[i]));
                return false;
            }
            return true;
        }

        static public bool GS1_EXPANDED_checkDataValidity(byte[] data)

        {
            foreach (byte b in data) {
                // The accepted bytes are space to double quote (0x20 to 0x22), % to ? (0x25 to
                // 0x3F), A to Z, underscore, and a to { (0x61 to 0x7B). So #, $, @, [ \ ] ^ and
                // the backquote all fail.
                if (' ' > b || b > '"') {
                    if ('%' > b || b > '?') {
                        if ('A' > b || b > 'Z') {
                            if ('_' != b) {
                                if ('a' > b || b > '{') {
                                    Utility.Logging.e(TAG, "", String.Format("invalid char: {0:x2}", b));
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }        
    }
}
