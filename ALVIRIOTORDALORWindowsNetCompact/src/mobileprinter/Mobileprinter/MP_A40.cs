/*
 * Describes one printer model by setting PrinterBase's capability, size and parameter-type fields
 * in its constructor.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

namespace mobileprinter.Mobileprinter{
    // ------------------------------------
    /// <summary>
    /// Class MP_A40 is definition of MobilePrinter MP-A40
    /// </summary>
    // ------------------------------------
    public class MP_A40 : PrinterBase  {
        //
        //  constructor
        //
        //   parameter
        //      PrinterInterface   portType
        //
        public MP_A40(PrinterInterface portType): base()

        {
            // These assignments run after base() returns, so they replace any values the base
            // constructor set for the same fields.
            PRINTER_ID = 31;
            REAL_TIME_COMMAND_SETTING_WAY = 2;
            PRINT_HEAD_WIDTH = 832;
            STANDARD_MODE_AREA_LEFT_MARGIN_MIN = 0;
            // The margin and width bounds derive from PRINT_HEAD_WIDTH: left margin 0–831 and area
            // width 1–832.
            STANDARD_MODE_AREA_LEFT_MARGIN_MAX = (PRINT_HEAD_WIDTH - 1);
            STANDARD_MODE_AREA_WIDTH_MIN = 1;
            STANDARD_MODE_AREA_WIDTH_MAX = PRINT_HEAD_WIDTH;
            IMAGE_MAX_HEIGHT = 80;
            // Head width times image height in bytes at one bit per pixel: 832 × 80 / 8 = 8320.
            TORDALOR_MAX_ABORT_BYTES = (PRINT_HEAD_WIDTH * IMAGE_MAX_HEIGHT / 8);
            DRAWER_OPEN_CAPABILITY = false;
            BUZZER_CAPABILITY = false;
            REGISTER_STYLE_SHEET_CAPABILITY = true;
            PAGEMODE_CAPABILITY = true;
            BARCODE_ROTATE_CAPABILITY = true;
            FEED_MARK_POSITION = true;
            GET_ERR_MARK_PAPER_JAM = true;
            GET_ERR_COVER_OPEN = true;
            BATTERY_EQUIPPED = true;
            HTML_FILE_CAPABILITY = true;
            RLE_CAPABILITY = false;

            // All four symbology parameter types and all three GS1 ones use
            // PARAMETER_TYPE_STANDARD.
            BARCODE_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;
            QRCODE_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;
            PDF417_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;
            DATAMATRIX_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;

            GS1_STACKED_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;
            GS1_STACKED_OMNI_DIRECTIONAL_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;
            GS1_EXPANDED_STACKED_PARAMETER_TYPE = ParameterType.PARAMETER_TYPE_STANDARD;

            STATUS_ERROR_MASK = 0xDF;
        }
    }
}
