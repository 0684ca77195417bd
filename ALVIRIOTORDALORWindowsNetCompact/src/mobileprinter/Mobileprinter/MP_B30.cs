using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util; 

namespace mobileprinter.Mobileprinter
{
    public class MP_B30 : PrinterBase
    {
        // /**
        //  * Constructor
        //  */
        public MP_B30(PrinterInterface portType) {
            // Unlike MP_B20, MAX_QRCODE_SIZE is not set here, so QR limits use the PrinterBase
            // value.
            PRINTER_ID = 36; //printer_id
            // Uses the 5-byte real-time command form (2), unlike MP_B20, which uses 0.
            REAL_TIME_COMMAND_SETTING_WAY = 2; /// 0:old, 1:3byte, 2:5byte
        
            PRINT_HEAD_WIDTH = 576;
            STANDARD_MODE_AREA_LEFT_MARGIN_MIN = 0; //0	// Standard mode idp LEFT AREA minimum pixel(setAreaReference)
            STANDARD_MODE_AREA_LEFT_MARGIN_MAX = PRINT_HEAD_WIDTH - 1; //575	// Standard mode LEFT AREA maximum pixel(1inch pitch pixel-1.byte)
            STANDARD_MODE_AREA_WIDTH_MIN = 1; //1	// Standard mode idp LEFT AREA minimum pixel(setAreaWidth)
            STANDARD_MODE_AREA_WIDTH_MAX = PRINT_HEAD_WIDTH; //576	// Standard mode idp LEFT AREA maximum pixel(setAreaPitch pixel)
            IMAGE_MAX_HEIGHT = 80; //80	// Maximum height on print image
            // 576 * 80 / 8 = 5760 bytes for an image of the largest height.
            TORDALOR_MAX_ABORT_BYTES = PRINT_HEAD_WIDTH * IMAGE_MAX_HEIGHT / 8;
            DRAWER_OPEN_CAPABILITY = false;
            BUZZER_CAPABILITY = false;
            REGISTER_STYLE_SHEET_CAPABILITY = false;
            PAGEMODE_CAPABILITY = true;
            BARCODE_ROTATE_CAPABILITY = true;
            FEED_MARK_POSITION = false; //NOT use
            GET_ERR_MARK_PAPER_JAM = false;
            GET_ERR_COVER_OPEN = true;
            BATTERY_EQUIPPED = true;
            HTML_FILE_CAPABILITY = false;
            // RLE is off here, so image data for this model must be sent uncompressed.
            RLE_CAPABILITY = false;
            // The parameter type RP here versus MP_B on MP_B20 picks which barcode parameter set
            // each model accepts.
            BARCODE_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            QRCODE_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            PDF417_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            DATAMATRIX_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            GS1_STACKED_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            GS1_STACKED_OMNI_DIRECTIONAL_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            GS1_EXPANDED_STACKED_PARAMETER_TYPE = BARCODE_PARAMETER_TYPE_RP;
            // Bit mask applied to status bytes; 223 here against 23 on MP_B20, so more error bits
            // are checked on this model.
            STATUS_ERROR_MASK = 223;
        }
    }

}
