using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

namespace mobileprinter.Mobileprinter
{
    public class MP_B20 : PrinterBase
    {
        // /**
        //  * Constructor
        //  */
        public MP_B20(PrinterInterface portType) {
            // Upper byte limit used by _Mode2Dcode for QR modes on this model.
            MAX_QRCODE_SIZE = 1725;
            PRINTER_ID = 33; //printer_id
            // Selects the real-time command form; per the notes, 0 is the old form, 1 the 3-byte
            // and 2 the 5-byte one.
            REAL_TIME_COMMAND_SETTING_WAY = 0; /// 0:old, 1:3byte, 2:5byte
        
            PRINT_HEAD_WIDTH = 384;
            STANDARD_MODE_AREA_LEFT_MARGIN_MIN = 0; //0	// Standard mode idp LEFT AREA minimum pixel(setAreaReference)
            // The left margin range is 0 to 383, one less than the head width, so a margin never
            // starts past the last dot.
            STANDARD_MODE_AREA_LEFT_MARGIN_MAX = PRINT_HEAD_WIDTH - 1; //383	// Standard mode LEFT AREA maximum pixel(1inch pitch pixel-1.byte)
            STANDARD_MODE_AREA_WIDTH_MIN = 1; //1	// Standard mode idp LEFT AREA minimum pixel(setAreaWidth)
            STANDARD_MODE_AREA_WIDTH_MAX = PRINT_HEAD_WIDTH; //384	// Standard mode idp LEFT AREA maximum pixel(setAreaPitch pixel)
            IMAGE_MAX_HEIGHT = 80; //80	// Maximum height on print image
            // Dot rows packed 8 pixels per byte: 384 * 80 / 8 = 3840 bytes.
            TORDALOR_MAX_ABORT_BYTES = PRINT_HEAD_WIDTH * IMAGE_MAX_HEIGHT / 8;
            DRAWER_OPEN_CAPABILITY = false;
            BUZZER_CAPABILITY = false;
            REGISTER_STYLE_SHEET_CAPABILITY = false;
            PAGEMODE_CAPABILITY = false;
            BARCODE_ROTATE_CAPABILITY = false;
            FEED_MARK_POSITION = false; //NOT use
            GET_ERR_MARK_PAPER_JAM = false;
            GET_ERR_COVER_OPEN = false;
            BATTERY_EQUIPPED = true;
            HTML_FILE_CAPABILITY = false;
            RLE_CAPABILITY = true;
            BARCODE_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            QRCODE_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            PDF417_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            DATAMATRIX_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            GS1_STACKED_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            GS1_STACKED_OMNI_DIRECTIONAL_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            GS1_EXPANDED_STACKED_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_MP_B;
            STATUS_ERROR_MASK = 23;
        }
    }
}
