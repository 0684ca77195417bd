using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>Printer model name.</summary>
    public enum PrinterModel
    {

        /// <summary>MP-A40</summary>
        PRN_MODEL_MP_A40,
        /// <summary>MP-B30</summary>
        PRN_MODEL_MP_B30,
        /// <summary>MP-B20</summary>
        PRN_MODEL_MP_B20,
    }

    /// <summary>Printer interface type.</summary>
    public enum PrinterInterface
    {
        /// <summary>TCPIP interface</summary>
        PRN_IF_TCP = 1,
        /// <summary>Bluetooth</summary>
        PRN_IF_BT = 2,
        /// <summary>USB</summary>
        PRN_IF_USB = 3,
    }

    /// <summary>1bitCharacter font type.</summary>
    public enum CharacterType
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        CHAR_TYPE_FONT_CURRENT = -1,

        /// <summary>Font A</summary>
        CHAR_TYPE_FONT_A,

        /// <summary>Font B</summary>
        CHAR_TYPE_FONT_B
    }

    /// <summary>
    /// ALIGN_LEFT is 0, so an unset Alignment means left.
    /// </summary>
    public enum Alignment
    {
        ALIGN_LEFT,    // left margin alignment
        ALIGN_CENTER,    // center alignment
        ALIGN_RIGHT    // right margin alignment
    }

    public enum PrinterInformation
    {
        /// <summary>
        /// Numbers sit in blocks: 0-5, 50-59, 100-105, 301-306 and 351-356. A new entry must not
        /// reuse a number inside a block.
        /// </summary>
        GET_NV_MEM_CAP = 0,
        GET_NV_MEM_REM_CAP = 1,
        GET_NV_MEM_KEYCODE_LIST = 2,
        GET_REM_USER_MEM_CAP = 3,
        GET_REM_USER_MEM_CAP_DEFRAG = 4,
        GET_FUNC_SET_RESP = 5,

        /// <summary>[Response] printer model:VALUE</summary>
        GET_PRN_ID_MODEL = 50,

        /// <summary>[Response] printer type:VALUE ONE character(ASCII)</summary>
        GET_PRN_ID_TYPE = 51,

        /// <summary>[Response] ROM version:VALUE 3 characters</summary>
        GET_PRN_ID_ROM_VER = 52,

        /// <summary>[Response] FIRM version:VALUE 3 characters</summary>
        GET_PRN_ID_FIRM_VER_MAIN = 53,

        /// <summary>[Response] Manufacture:VALUE 3 characters</summary>
        GET_PRN_ID_MFR = 54,

        /// <summary>[Response] Model Name:VALUE 16 characters</summary>
        GET_PRN_ID_MODEL_NAME = 55,

        /// <summary>[Response] Firmware version:VALUE 3 characters</summary>
        GET_PRN_ID_FIRM_VER_BOOT = 56,

        /// <summary>[Response] Firmware checksum:VALUE bit[0-9]</summary>
        GET_PRN_ID_FIRM_CHECKSUM_BOOT = 57,

        /// <summary>[Response] Firmware checksum:VALUE bit[0-9]</summary>
        GET_PRN_ID_FIRM_CHECKSUM_MAIN = 58,

        /// <summary>[Response] Firmware checksum:VALUE bit[0-9]</summary>
        GET_PRN_ID_FIRM_CHECKSUM = 59,

        /// <summary>Number of line-feed[0-2048]</summary>
        GET_MAINT_NUM_FEED_LINE = 100,

        /// <summary>Drive count of each heater element for print head block</summary>
        GET_MAINT_NUM_HEAD_ACTIVE = 101,

        /// <summary>units of 100 hours[0 - 2048].</summary>
        GET_MAINT_DRIVE_TIME = 102,

        /// <summary>Number of line-feed [0-2048]</summary>
        GET_MAINT_NUM_FEED_LINE_INTEGRATION = 103,

        /// <summary>Drive count of each heater element for print head block.</summary>
        GET_MAINT_NUM_HEAD_ACTIVE_INTEGRATION = 104,

        /// <summary>units of 100 hours(0 - 2048).</summary>
        GET_MAINT_DRIVE_TIME_INTEGRATION = 105,

        /// <summary>Checksum of 24 Dot font download area.</summary>
        GET_HFONT_24_CHECKSUM = 301,

        /// <summary>ID of 24 Dot font download area.</summary>
        GET_HFONT_24_ID = 302,

        /// <summary>International character code of 12x24 Dot font.</summary>
        GET_HFONT_24_INT_CHAR = 303,

        /// <summary>Checksum of 16 Dot font download area.</summary>
        GET_HFONT_16_CHECKSUM = 304,

        /// <summary>ID of 16 Dot font download area.</summary>
        GET_HFONT_16_ID = 305,

        /// <summary>International character code of 16 Dot font .</summary>
        GET_HFONT_16_INT_CHAR = 306,

        /// <summary>Country code is described.</summary>
        GET_FFONT_LANG = 351,

        /// <summary>Standard Font ROM ID is indicated.</summary>
        GET_FFONT_STANDARD = 352,

        /// <summary>Corporate Font ROM ID is indicated.</summary>
        GET_FFONT_COMPANY = 353,

        /// <summary>Export ROM font check sum is indicated.</summary>
        GET_FFONT_CHECKSUM = 354,

        /// <summary>Obtain how bytes of Export ROM.</summary>
        GET_FFONT_DATA_SIZE = 355,

        /// <summary>Obtain Export ROM's ROM ID.</summary>
        GET_FFONT_ROM_ID = 356
    }

    public enum InternationalCharacterSet
	{
		INT_CHAR_SET_USA = 0,
		INT_CHAR_SET_FRANCE = 1,
		INT_CHAR_SET_GERMANY = 2,
		INT_CHAR_SET_UNITED_KINGDOM = 3,
		INT_CHAR_SET_DENMARK_1 = 4,
		INT_CHAR_SET_SWEDEN = 5,
		INT_CHAR_SET_ITALY = 6,
		INT_CHAR_SET_SPAIN_1 = 7,
		INT_CHAR_SET_JAPAN = 8,
		INT_CHAR_SET_NORWAY = 9,
		INT_CHAR_SET_DENMARK_2 = 10,
		INT_CHAR_SET_SPAIN_2 = 11,
		INT_CHAR_SET_LATIN_AMERICA = 12,
		/// <summary>
		/// Arabia jumps to 17, so 13 to 16 are not members, and casting them gives an unnamed
		/// value.
		/// </summary>
		INT_CHAR_SET_ARABIA = 17
	}
	
	public enum CharacterSet
	{
		CODEPAGE_437 = 0,
        CODEPAGE_KATAKANA = 1,
        CODEPAGE_850 = 2,
		CODEPAGE_860 = 3,
        CODEPAGE_863 = 4,
        CODEPAGE_865 = 5,
		CODEPAGE_857 = 13,
		CODEPAGE_737 = 14,
		CODEPAGE_1252 = 16,
		CODEPAGE_866 = 17,
		CODEPAGE_852 = 18,
		CODEPAGE_858 = 19,
		/// <summary>
		/// The members are out of value order: 864 is 37 while 855 is 34. Values are not the code
		/// page numbers, since 437 is 0, and gaps such as 6 to 12 are not members.
		/// </summary>
		CODEPAGE_864 = 37,
		CODEPAGE_855 = 34,
		CODEPAGE_1250 = 45,
		CODEPAGE_1251 = 46,
		CODEPAGE_1253 = 47,
		CODEPAGE_1254 = 48
	}

    /// <summary>Character scale</summary>
    public enum CharacterScale
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        CHAR_SCALE_CURRENT = -1,
        
        /// <summary>Double height</summary>
        CHAR_SCALE_X1 = 1,

        /// <summary>Triple height</summary>
        CHAR_SCALE_X2,

        /// <summary>4x height</summary>
        CHAR_SCALE_X3,

        /// <summary>5x height</summary>
        CHAR_SCALE_X4,

        /// <summary>6x height</summary>
        CHAR_SCALE_X5,

        /// <summary>7x height</summary>
        CHAR_SCALE_X6,

        /// <summary>8x height</summary>
        CHAR_SCALE_X7,

        /// <summary>8x height</summary>
        CHAR_SCALE_X8
    }

    /// <summary>rotation setting</summary>
    public enum Rotate
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        ROTATE_CURRENT = -1,

        /// <summary>Normal((default)</summary>
        ROTATE_NONE,

        /// <summary>Rotate 90 degrees to the right</summary>
        ROTATE_90_TO_RIGHT,

        /// <summary>rotate 180 degrees</summary>
        ROTATE_180,

        /// <summary>Rotate 90 degrees to the left</summary>
        ROTATE_90_TO_LEFT
    }

    /// <summary>Reverse character settings</summary>
    public enum Reverse
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        CHAR_REVERSE_CURRENT = 0,

        /// <summary>Reverse off (default)</summary>
        CHAR_REVERSE_OFF,

        /// <summary>Reverse on</summary>
        CHAR_REVERSE_ON
    }

    /// <summary>Character underline setting</summary>
    public enum Underline
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        CHAR_UNDERLINE_CURRENT = -1,

        /// <summary>No underline</summary>
        CHAR_UNDERLINE_NONE = 0,

        /// <summary>1-point underline</summary>
        CHAR_UNDERLINE_1DOT,

        /// <summary>2-point underline</summary>
        CHAR_UNDERLINE_2DOT
    }

    /// <summary>Character bold setting</summary>
    public enum Bold
    {
        /// <summary>Current setting</summary>
        /// <since>2.0.0</since>
        CHAR_BOLD_CURRENT = 0,

        /// <summary>Bold off</summary>
        CHAR_BOLD_OFF,

        /// <summary>Bold on</summary>
        CHAR_BOLD_ON
    }

    public enum TypeBarcode
    {
        /// <summary>
        /// Values run from 0 to 14 without gaps, in the order listed.
        /// </summary>
        TYPE_BARCODE_UPC_A = 0,
        TYPE_BARCODE_UPC_E = 1,
        TYPE_BARCODE_JAN13 = 2,
        TYPE_BARCODE_JAN8 = 3,
        TYPE_BARCODE_CODE39 = 4,
        TYPE_BARCODE_ITF = 5,
        TYPE_BARCODE_CODABAR = 6,
        TYPE_BARCODE_CODE128 = 7,
        TYPE_BARCODE_CODE93 = 8,
        TYPE_BARCODE_JAN13_ADDON2 = 9,
        TYPE_BARCODE_JAN13_ADDON5 = 10,
        TYPE_BARCODE_GS1_OMNI_DIRECTIONAL = 11,
        TYPE_BARCODE_GS1_TRUNCATED = 12,
        TYPE_BARCODE_GS1_LIMITED = 13,
        TYPE_BARCODE_GS1_EXPANDED = 14
    }
    public enum HriPositionBarcode
    {
        /// <summary>
        /// Each Font B entry is its Font A counterpart plus 3; for example, bottom is 2 for Font A
        /// and 5 for Font B. 0 prints no HRI.
        /// </summary>
        HRI_BARCODE_NONE = 0,
        HRI_BARCODE_TOP_FONT_A = 1,
        HRI_BARCODE_BOTTOM_FONT_A = 2,
        HRI_BARCODE_FONT_A = 3,
        HRI_BARCODE_TOP_FONT_B = 4,
        HRI_BARCODE_BOTTOM_FONT_B = 5,
        HRI_BARCODE_FONT_B = 6
    }
    public enum ModuleWidthBarcode
    {
        /// <summary>
        /// Each value equals the width in its name, and only 2 to 6 are defined.
        /// </summary>
        MODULE_WIDTH_BARCODE_2 = 2,
        MODULE_WIDTH_BARCODE_3 = 3,
        MODULE_WIDTH_BARCODE_4 = 4,
        MODULE_WIDTH_BARCODE_5 = 5,
        MODULE_WIDTH_BARCODE_6 = 6
    }
    public enum NwRatioBarcode
    {
        /// <summary>
        /// Values are indexes 0 to 2, not the ratios themselves.
        /// </summary>
        NWRATIO_BARCODE_1TO2 = 0,
        NWRATIO_BARCODE_1TO2_5 = 1,
        NWRATIO_BARCODE_1TO3 = 2
    }

    /// <summary>
    /// Gaps such as 17 to 19, 22, and 24 to 29 are not members, so test codes by name, not by
    /// range. SUCCESS is 0, so a default ErrorCode reads as success.
    /// </summary>
    public enum ErrorCode
    {
        // <summary> Success </summary>
        SUCCESS = 0,

        /// <summary> Invalid parameter </summary>
        ERR_PARAM = 1,

        /// <summary> Already connected </summary>
        ERR_OPENED = 2,

        /// <summary> Not connected </summary>
        ERR_NOT_OPENED = 3,

        /// <summary> TCPIP connection timeout </summary>
        ERR_TIMEOUT = 4,

        /// <summary> Printer is offline </summary>
        ERR_OFFLINE = 5,

        /// <summary> Port close failed </summary>
        ERR_CLOSE_FAIL = 6,

        /// <summary> Not monitor </summary>
        ERR_NOT_MONITORING = 7,

        /// <summary> Init Failure </summary>
        ERR_INIT_FAILED = 8,

        /// <summary> Data size is 0 </summary>
        ERR_DATA_SIZE_ZERO = 9,

        /// <summary> Exceeding data size </summary>
        ERR_OVER_MAX_DATA_SIZE = 10,

        /// <summary> Control code error </summary>
        ERR_INVALID_DATA = 11,

        /// <summary> State error </summary>
        ERR_INVALID_STATE = 12,

        /// <summary> Permission denied </summary>
        ERR_ACCESS = 13,

        /// <summary> Cancel </summary>
        ERR_CANCELED = 14,

        /// <summary> Write failure </summary>
        ERR_WRITE_FAULT = 15,

        /// <summary> Insufficient memory in printer </summary>
        ERR_WORKAREA_NO_MEMORY = 16,

        /// <summary> Invalid file </summary>
        ERR_FILE_INVALID = 20,

        /// <summary> Conversion error </summary>
        ERR_ENCODE_FAILED = 21,

        /// <summary> Not found in the printer closed</summary>
        ERR_NOT_FOUND = 23,

        /// <summary> Transaction forced termination </summary>
        ERR_TRANSACTION_STOPPED = 30,

        /// <summary> Printer status error </summary>
        ERR_PRINTER_STATUS_ERROR = 50,

        /// <summary> Unsupported Method Error </summary>
        ERR_UNSUPPORTED_METHOD = 100
    }

    public enum Dithering
    {
        DITHERING_DISABLE = 0,

        DITHERING_ERRORDIFFUSION = 1
    }

    public enum LogFileSize {
        /// <summary>
        /// Values are byte counts; 5 * 1024 * 1024 = 5,242,880 and 50 MB is 52,428,800. A size of
        /// 2048 MB or more would not fit in int.
        /// </summary>
        LOG_FILE_SIZE_1MB  = 1 * 1024 * 1024,
        LOG_FILE_SIZE_5MB  = 5 * 1024 * 1024,
        LOG_FILE_SIZE_10MB = 10 * 1024 * 1024,
        LOG_FILE_SIZE_50MB = 50 * 1024 * 1024
    }

    /// <summary>
    /// WiFiDiscoverer calls exactly one of these per search, on its monitor thread.
    /// DiscoveryFinished fires when the whole timeout runs out; DiscoveryCanceled fires after
    /// CancelDiscovery or an error.
    /// </summary>
    public interface DiscoveryHandler
    {
        void DiscoveryFinished();
        void DiscoveryCanceled();
    }

    public interface StatusCallbackHandler
    {
        void StatusChanged(PrinterStatus status);
    }

    public enum Type
	{
		/// <summary>
		/// These values differ from Type2Dcode for the same code; PDF417 is 6 here but 2 there.
		/// Casting between the two enums gives the wrong code.
		/// </summary>
		QRCode = 0,
		DataMatrix = 1,
		MaxiCode_mode2 = 2,
		MaxiCode_mode3 = 3,
		MaxiCode_mode4 = 4,
		MaxiCode_mode5 = 5,
		PDF417 = 6
	}

    /// <summary>printing direction</summary>
    public enum Direction
    {
        /// <summary>Left to right print</summary>
        DIRECTION_LEFT_TO_RIGHT,

        /// <summary>Bottom to top printing</summary>
        DIRECTION_BOTTOM_TO_TOP,

        /// <summary>Right to left print</summary>
        DIRECTION_RIGHT_TO_LEFT,

        /// <summary>Top to bottom printing</summary>
        DIRECTION_TOP_TO_BOTTOM
    }

    public delegate bool checkDataValidity(byte[] data);

    public enum ALVIRIO_CMD
    {
        /// <summary>
        /// Values are the standard ASCII control codes, such as ESC 0x1B and GS 0x1D. SP is the
        /// space character and NUL is zero.
        /// </summary>
        ESC = 0x1B,
        LF = 0x0A,
        FF = 0x0C,
        GS = 0x1D,
        DC2 = 0x12,
		HT = 0x09,
        CAN = 0x18,
        SP = 0x20,
        NUL = 0x00,
        FS = 0x1C,
        DLE = 0x10,
        DC4 = 0x14,
        RS = 0x1E,
        DC3 = 0x13
    }

	/// <summary>
	/// Values are implicit, from 0 for MODEL1 up to 39 for NONE. Inserting or reordering a member
	/// shifts every later value.
	/// </summary>
	public enum Mode2Dcode {
		MODE_2DCODE_QR_CODE_MODEL1,
		MODE_2DCODE_QR_CODE_MODEL2,
		MODE_2DCODE_DATA_MATRIX_10_10,
		MODE_2DCODE_DATA_MATRIX_12_12,
		MODE_2DCODE_DATA_MATRIX_14_14,
		MODE_2DCODE_DATA_MATRIX_16_16,
		MODE_2DCODE_DATA_MATRIX_18_18,
		MODE_2DCODE_DATA_MATRIX_20_20,
		MODE_2DCODE_DATA_MATRIX_22_22,
		MODE_2DCODE_DATA_MATRIX_24_24,
		MODE_2DCODE_DATA_MATRIX_26_26,
		MODE_2DCODE_DATA_MATRIX_32_32,
		MODE_2DCODE_DATA_MATRIX_36_36,
		MODE_2DCODE_DATA_MATRIX_40_40,
		MODE_2DCODE_DATA_MATRIX_44_44,
		MODE_2DCODE_DATA_MATRIX_48_48,
		MODE_2DCODE_DATA_MATRIX_52_52,
		MODE_2DCODE_DATA_MATRIX_64_64,
		MODE_2DCODE_DATA_MATRIX_72_72,
		MODE_2DCODE_DATA_MATRIX_80_80,
		MODE_2DCODE_DATA_MATRIX_88_88,
		MODE_2DCODE_DATA_MATRIX_96_96,
		MODE_2DCODE_DATA_MATRIX_104_104,
		MODE_2DCODE_DATA_MATRIX_120_120,
		MODE_2DCODE_DATA_MATRIX_132_132,
		MODE_2DCODE_DATA_MATRIX_144_144,
		MODE_2DCODE_DATA_MATRIX_8_18,
		MODE_2DCODE_DATA_MATRIX_8_32,
		MODE_2DCODE_DATA_MATRIX_12_26,
		MODE_2DCODE_DATA_MATRIX_12_36,
		MODE_2DCODE_DATA_MATRIX_16_36,
		MODE_2DCODE_DATA_MATRIX_16_48,
		MODE_2DCODE_DATA_MATRIX_AUTO,
		MODE_2DCODE_MAXI_CODE_2,
		MODE_2DCODE_MAXI_CODE_3,
		MODE_2DCODE_MAXI_CODE_4,
		MODE_2DCODE_MAXI_CODE_5,
		MODE_2DCODE_PDF417_STANDARD,
		MODE_2DCODE_PDF417_COMPACT,
		MODE_2DCODE_NONE
	}

	public enum TransactionFunction {
		TRANSACTION_START,
		TRANSACTION_PRINT,
		TRANSACTION_CLEAR
	}

	// module size for 2D-Code
	public enum ModuleSize2Dcode 
	{
		/// <summary>
		/// DEFAULT is -1, outside the 2 to 16 range. Every other value equals the size in its name.
		/// </summary>
		MODULE_SIZE_2DCODE_DEFAULT = -1,
		MODULE_SIZE_2DCODE_2 = 2,
		MODULE_SIZE_2DCODE_3 = 3,
		MODULE_SIZE_2DCODE_4 = 4,
		MODULE_SIZE_2DCODE_5 = 5,
		MODULE_SIZE_2DCODE_6 = 6,
		MODULE_SIZE_2DCODE_7 = 7,
		MODULE_SIZE_2DCODE_8 = 8,
		MODULE_SIZE_2DCODE_9 = 9,
		MODULE_SIZE_2DCODE_10 = 10,
		MODULE_SIZE_2DCODE_11 = 11,
		MODULE_SIZE_2DCODE_12 = 12,
		MODULE_SIZE_2DCODE_13 = 13,
		MODULE_SIZE_2DCODE_14 = 14,
		MODULE_SIZE_2DCODE_15 = 15,
		MODULE_SIZE_2DCODE_16 = 16
	}

	// Error correct level for 2D-Code
	public enum ErrorCorrect2Dcode 
	{
		/// <summary>
		/// The QR levels hold the character codes of their letters: L 76, M 77, Q 81, H 72. NONE
		/// shares 0 with PDF417_0, so the two cannot be told apart by value, and ToString of 0 may
		/// return either name.
		/// </summary>
		ERR_CORRECTION_2DCODE_QR_CODE_L = 76,
		ERR_CORRECTION_2DCODE_QR_CODE_M = 77,
		ERR_CORRECTION_2DCODE_QR_CODE_Q = 81,
		ERR_CORRECTION_2DCODE_QR_CODE_H = 72,
		ERR_CORRECTION_2DCODE_PDF417_0 = 0,
		ERR_CORRECTION_2DCODE_PDF417_1 = 1,
		ERR_CORRECTION_2DCODE_PDF417_2 = 2,
		ERR_CORRECTION_2DCODE_PDF417_3 = 3,
		ERR_CORRECTION_2DCODE_PDF417_4 = 4,
		ERR_CORRECTION_2DCODE_PDF417_5 = 5,
		ERR_CORRECTION_2DCODE_PDF417_6 = 6,
		ERR_CORRECTION_2DCODE_PDF417_7 = 7,
		ERR_CORRECTION_2DCODE_PDF417_8 = 8,
		ERR_CORRECTION_2DCODE_NONE = 0
	}

	public enum Type2Dcode {
		/// <summary>
		/// Numbering starts at 1, so default(Type2Dcode) is 0, which names no member.
		/// </summary>
		TYPE_2DCODE_QR_CODE = 1,
		TYPE_2DCODE_PDF417 = 2,
		TYPE_2DCODE_DATA_MATRIX = 3,
		TYPE_2DCODE_MAXI_CODE = 4,
		TYPE_2DCODE_GS1_STACKED = 5,
		TYPE_2DCODE_GS1_OMNI_DIRECTIONAL = 6,
		TYPE_2DCODE_GS1_EXPANDED_STACKED = 7
	}

	/// <summary>
	/// A single delegate shape serves every 2D code, so parameters that a code ignores must still
	/// be passed.
	/// </summary>
	public delegate byte[] GenerateCmd(
			byte[] data,
			// Particular parameters for 2D-Code
			Mode2Dcode mode2Dcode,
			ModuleSize2Dcode moduleSize,
			int moduleHeight, // Valid only in PDF417
			int col, // Valid only in PDF417
			int row, // Valid only in PDF417
			ErrorCorrect2Dcode errCorrect, // Error correct level
			mobileprinter.Mobileprinter.PrinterBase mPrinter // Variable of printer
	);
}
