/*
 * Turns an HriPositionBarcode value into two numbers fixed at construction. The position is a code
 * from 0 to 3. The size is 0 for the font A variants and 1 for the font B variants.
 * HRI_BARCODE_NONE and any unlisted value give 0 and 0.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// Class of human readable character position on barcode
    /// </summary>
    public class _HriPositionBarcode
    {
        private int position;
        private int size;

        public _HriPositionBarcode(HriPositionBarcode hp)
        {
            switch (hp)
            {
                case HriPositionBarcode.HRI_BARCODE_NONE:
                    position = 0;
                    size = 0;
                    break;
                case HriPositionBarcode.HRI_BARCODE_TOP_FONT_A:
                    position = 1;
                    size = 0;
                    break;
                case HriPositionBarcode.HRI_BARCODE_BOTTOM_FONT_A:
                    position = 2;
                    size = 0;
                    break;
                // Variants naming neither TOP nor BOTTOM share position 3. For example,
                // HRI_BARCODE_FONT_B yields position 3 and size 1, while HRI_BARCODE_TOP_FONT_B
                // yields 1 and 1.
                case HriPositionBarcode.HRI_BARCODE_FONT_A:
                    position = 3;
                    size = 0;
                    break;
                case HriPositionBarcode.HRI_BARCODE_TOP_FONT_B:
                    position = 1;
                    size = 1;
                    break;
                case HriPositionBarcode.HRI_BARCODE_BOTTOM_FONT_B:
                    position = 2;
                    size = 1;
                    break;
                case HriPositionBarcode.HRI_BARCODE_FONT_B:
                    position = 3;
                    size = 1;
                    break;
                default:
                    position = 0;
                    size = 0;
                    break;
            }
        }

        /// <summary>
        /// Get position of HRI on barcode
        /// </summary>
        /// <returns>Character value</returns>
        public int getPosition()
        {
            return position;
        }

        /// <summary>
        /// Get HRI size of barcode
        /// </summary>
        /// <returns>Character value</returns>
        public int getSize()
        {
            return size;
        }
    }
}
