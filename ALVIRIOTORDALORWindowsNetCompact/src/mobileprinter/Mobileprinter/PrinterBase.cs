/*
 * Builds the byte command sequences for a family of mobile printers and holds the value ranges and
 * per-model settings those commands rely on. Subclasses inherit the constants and fill in the
 * public per-model fields, and the create methods each return a new byte array without sending
 * anything; callers pass the result to their own transport. Multi-byte numbers are written low
 * byte first (value % 256, then value / 256), while single-byte parameters are plain casts that
 * keep only the low 8 bits. The only state a method both reads and writes is textScale, in
 * createSetCharacterFormattingCmd. Invalid alignment, failed barcode table encoding and errors
 * while copying encoded text are logged under TAG with the client address, then raised as
 * PrinterException with an ErrorCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace mobileprinter.Mobileprinter
{

    /// <summary>
    /// Basic class inherited by each printer family classes.
    /// </summary>
    public abstract class PrinterBase{

        /// <summary>
        /// 右スペース最小値
        /// </summary>
        public const int RIGHT_SPACE_MIN = 0;

        /// <summary>
        /// 右スペース最大値
        /// </summary>
        public const int RIGHT_SPACE_MAX = 255;

        /// <summary>
        /// 紙送りライン数最小値
        /// </summary>
        public const int FEED_LINE_MIN = 0;
	
        /// <summary>
        /// 紙送りライン数最大値
        /// </summary>
        public const int FEED_LINE_MAX = 255;
	
        /// <summary>
        /// 紙送りドット最小値
        /// </summary>
        public const int FEED_LINE_DOT_MIN = -48;
	
        /// <summary>
        /// 紙送りドット最大値
        /// </summary>
        public const int FEED_LINE_DOT_MAX = 8192;
	
        /// <summary>
        /// マーク紙の頭出し送りドット最小値
        /// </summary>
        public const int MARK_POSITION_FEED_MIN = -48;
	
        /// <summary>
        /// マーク紙の頭出し送りドット最大値
        /// </summary>
        public const int MARK_POSITION_FEED_MAX = 255;
	
        /// <summary>
        /// ページモード幅ドット最小値
        /// </summary>
        public const int PAGEMODE_WIDTH_DOT_MIN = 0;
	
        /// <summary>
        /// ページモード幅ドット最大値
        /// </summary>
        public const int PAGEMODE_WIDTH_DOT_MAX = 2399;
	
        /// <summary>
        /// ページモード高さドット最小値
        /// </summary>
        public const int PAGEMODE_HEIGHT_DOT_MIN = 0;
	
        /// <summary>
        /// ページモード高さドット最大値
        /// </summary>
        public const int PAGEMODE_HEIGHT_DOT_MAX = 2399;
	
        /// <summary>
        /// ページモード印字幅ドット最小値
        /// </summary>
        public const int PAGEMODE_PRINT_WIDTH_DOT_MIN = 1;
	
        /// <summary>
        /// ページモード印字幅ドット最大値
        /// </summary>
        public const int PAGEMODE_PRINT_WIDTH_DOT_MAX = 2400;
	
        /// <summary>
        /// ページモード印字高さドット最小値
        /// </summary>
        public const int PAGEMODE_PRINT_HEIGHT_DOT_MIN = 1;
	
        /// <summary>
        /// ページモード印字高さドット最大値
        /// </summary>
        public const int PAGEMODE_PRINT_HEIGHT_DOT_MAX = 2400;
	
        /// <summary>
        /// 印字開始位置縦座標ドット最小値
        /// </summary>
        public const int PAGEMODE_VERTICAL_POSITION_MIN = 0;
	
        /// <summary>
        /// 印字開始位置縦座標ドット最大値
        /// </summary>
        public const int PAGEMODE_VERTICAL_POSITION_MAX = 2399;

        /// <summary>
        /// 長方形ドット最大値
        /// </summary>
        public const int RECTANGLE_DOT_MAX = 2400;
	
        /// <summary>
        /// 長方形の線の太さドット最小値
        /// </summary>
        public const int RECTANGLE_THICKNESS_MIN = 2;
	
        /// <summary>
        /// 長方形の線の太さドット最大値
        /// </summary>
        public const int RECTANGLE_THICKNESS_MAX = 40;
	
        /// <summary>
        /// 始点(X)ドット最小値
        /// </summary>
        public const int RECTANGLE_START_X_MIN = 0;
	
        /// <summary>
        /// 始点(X)ドット最大値
        /// </summary>
        public const int RECTANGLE_START_X_MAX = RECTANGLE_DOT_MAX-5;
	
        /// <summary>
        /// 始点(Y)ドット最小値
        /// </summary>
        public const int RECTANGLE_START_Y_MIN = 0;
	
        /// <summary>
        /// 始点(Y)ドット最大値
        /// </summary>
        public const int RECTANGLE_START_Y_MAX = RECTANGLE_DOT_MAX-5;
	
        /// <summary>
        /// 幅ドット最小値
        /// </summary>
        public const int RECTANGLE_WIDTH_MIN = RECTANGLE_THICKNESS_MIN*2;
	
        /// <summary>
        /// 幅ドット最大値
        /// </summary>
        public const int RECTANGLE_WIDTH_MAX = RECTANGLE_DOT_MAX;
	
        /// <summary>
        /// 高さドット最小値
        /// </summary>
        public const int RECTANGLE_HEIGHT_MIN = RECTANGLE_THICKNESS_MIN*2;
	
        /// <summary>
        /// 高さドット最大値
        /// </summary>
        public const int RECTANGLE_HEIGHT_MAX = RECTANGLE_DOT_MAX;

        /// <summary>
        /// 行間隔最小値
        /// </summary>
        public const int LINE_SPACING_MIN = 0;
	
        /// <summary>
        /// 行間隔最大値
        /// </summary>
        public const int LINE_SPACING_MAX = 255;

        /// <summary>
        /// 印字開始位置最小値
        /// </summary>
        public const int HORIZONTAL_POSITION_MIN = 0;
	
        /// <summary>
        /// 印字開始位置最大値
        /// </summary>
        public const int HORIZONTAL_POSITION_MAX = 2399;

        /// <summary>
        /// ロゴ画像幅最小値
        /// </summary>
        public const int LOGO_IMAGE_SIZE_WIDTH_MIN = 1;
	
        /// <summary>
        /// ロゴ画像幅最大値
        /// </summary>
        public const int LOGO_IMAGE_SIZE_WIDTH_MAX = 8192;
	
        /// <summary>
        /// ロゴ画像高さ最小値
        /// </summary>
        public const int LOGO_IMAGE_SIZE_HEIGHT_MIN = 1;
	
        /// <summary>
        /// ロゴ画像高さ最大値
        /// </summary>
        public const int LOGO_IMAGE_SIZE_HEIGHT_MAX = 2304;

        /// <summary>
        /// ロゴデータサイズ最大値
        /// </summary>
        public const int LOGO_DATA_SIZE_MAX = 917490;

        /// <summary>
        /// ロゴ画像登録番号最小値
        /// </summary>
        public const int LOGO_IMAGE_REGNUM_MIN = 0;
	
        /// <summary>
        /// ロゴ画像登録番号最大値
        /// </summary>
        public const int LOGO_IMAGE_REGNUM_MAX = 99;

        /// <summary>
        /// スタイルシート登録番号最小値
        /// </summary>
        public const int STYLE_SHEET_REGNUM_MIN = 1;
	
        /// <summary>
        /// スタイルシート登録番号最大値
        /// </summary>
        public const int STYLE_SHEET_REGNUM_MAX = 4;

        /// <summary>
        /// スタイルシートのファイルサイズ
        /// </summary>
        public const int STYLE_SHEET_FILE_SIZE = 1024*1024;

        /// <summary>
        /// 最大対応画像の幅ドット
        /// </summary>
        public const int MAX_IMAGE_WIDTH_PIXELS = 2400;

        /// <summary>
        /// 最大対応画像の高さドット
        /// </summary>
        public const int MAX_IMAGE_HEIGHT_PIXELS = 4095;

        /// <summary>
        /// バーコード印字時の１モジュールの高さデフォルト値
        /// </summary>
        public const int BARCODE_MODULE_HEIGHT_DEFAULT = 162;

        /// <summary>
        /// ユーロ記号(UNICODE+20AC)
        /// </summary>
        public const string UNICODE_EURO = "\x20AC";
	
        /// <summary>
        /// ユーロ記号(コード128)
        /// </summary>
        public const int ALVIRIO_EURO_CODE_EUROPE = 0x80;

        /// <summary>
        /// ユーロ記号(コード94)
        /// </summary>
        public const int ALVIRIO_EURO_CODE_JAPAN = 0x80;

        /// <summary>
        /// 印字コマンドパラメータのドキュメント仕様上の長さ
        /// printText(String text)等のテキスト長が印字コマンドパラメータのドキュメント仕様上どの程度の要素数(桁数など)になるのかを格納
        /// </summary>
        public const int TORDALOR_MAX_TEXT_LENGTH = 3840;

        /// <summary>
        /// RasterX値の上限
        /// </summary>
        public const int RASTER_X_LIMIT = 2400;

        /// <summary>
        /// RasterY値の上限
        /// </summary>
        public const int RASTER_Y_LIMIT = 2400;

        public const int REAL_TIME_COMMAND_SETTING_NONE = 0;
        public const int REAL_TIME_COMMAND_SETTING_COMMAND = 1;
        public const int REAL_TIME_COMMAND_SETTING_FUNCTION_SETTING = 2;
        /// <summary>
        /// Packed character scale that persists across createSetCharacterFormattingCmd calls: the
        /// low nibble holds the vertical enum value minus 1 and the high nibble holds the
        /// horizontal enum value minus 1.
        /// </summary>
        public byte textScale;
        /// <summary>
        /// No code in this class assigns these per-model fields, so they keep the default 0 or
        /// false values unless other code sets them.
        /// </summary>
        public byte PRINTER_ID;
        public int REAL_TIME_COMMAND_SETTING_WAY;
        public int STANDARD_MODE_AREA_LEFT_MARGIN_MIN;
        public int STANDARD_MODE_AREA_LEFT_MARGIN_MAX;
        public int STANDARD_MODE_AREA_WIDTH_MIN;
        public int STANDARD_MODE_AREA_WIDTH_MAX;
        public int PRINT_HEAD_WIDTH;
        public int IMAGE_MAX_HEIGHT;
        public int TORDALOR_MAX_ABORT_BYTES;
        public bool DRAWER_OPEN_CAPABILITY;
        public bool BUZZER_CAPABILITY;
        public bool REGISTER_STYLE_SHEET_CAPABILITY;
        public bool PAGEMODE_CAPABILITY;
        public bool BARCODE_ROTATE_CAPABILITY;
        public bool FEED_MARK_POSITION;
        public bool GET_ERR_MARK_PAPER_JAM;
        public bool GET_ERR_COVER_OPEN;
        public bool BATTERY_EQUIPPED;
        public bool HTML_FILE_CAPABILITY;
        public bool RLE_CAPABILITY;
        public int BARCODE_PARAMETER_TYPE;
        public int QRCODE_PARAMETER_TYPE;
        public int PDF417_PARAMETER_TYPE;
        public int DATAMATRIX_PARAMETER_TYPE;
        public int GS1_STACKED_PARAMETER_TYPE;
        public int GS1_STACKED_OMNI_DIRECTIONAL_PARAMETER_TYPE;
        public int GS1_EXPANDED_STACKED_PARAMETER_TYPE;

        public const int BARCODE_PARAMETER_TYPE_RP = 1;
        public const int BARCODE_PARAMETER_TYPE_MP_B = 2;

        public const int PAPER_WIDTH_CONSTANT = 0;
        public const int PAPER_WIDTH_VARIABLE_RP = 1;

        private const int COMMAND_RESPONSE_FUNCTION_SETTING = 2000;
        /// <summary>
        /// The 3, 0 after the first three bytes is a two-byte count that matches the three bytes
        /// that follow it.
        /// </summary>
        private byte[] REAL_TIME_COMMAND = new byte[] { (byte)ALVIRIO_CMD.GS, 40, 68, 3, 0, 20, 1, 1 };
        public byte CLOSE_RESPONSE_CMD = 0x8A;
        public int CLOSE_RESPONSE_TIMEOUT = 3000;
        private byte[] RESPONSE_FUNCTION_SETTING = new byte[] { (byte)ALVIRIO_CMD.DC2, 108, 0 };
        private const byte ENABLE_SELECT_REAL_TIME_COMMAND = 0x04;
        /// <summary>
        /// Initial value of five bytes; not referenced by any method in this class.
        /// </summary>
        private byte[] mChangeFunctionSetting = new byte[] { (byte)ALVIRIO_CMD.DC2, 0x077, 0x00D, 0x000, 0x000 };
        /// <summary>
        /// QRコードの最大文字数
        /// </summary>
        public int MAX_QRCODE_SIZE = 7089;

        // mask for status check.
        protected int STATUS_ERROR_MASK = 0x009F;

        // a tag.
        public static readonly string TAG = typeof(PrinterBase).Name;

        /// <summary>
        /// 印字状態・エラー状態をプリンタに要求するコマンド(自動通知命令／期待値モード)を返す
        /// </summary>
        /// <param name="cmd">グループコード("j"or"J")</param>
        /// <returns>コマンド値</returns>
        public byte[] createAutoStatusResponseCmd(byte cmd)
        {
            // Three-byte command: the GS value, 97, then the caller's group code byte unchanged.
            return new byte[]{(byte)ALVIRIO_CMD.GS, 97, cmd};
        }

        /// <summary>
        /// 印字状態・エラー状態をプリンタに要求するコマンド(実行バイト数要求命令／ステータス送信命令)を返す
        /// </summary>
        /// <param name="cmd">状態種別コード("J"or"j")</param>
        /// <returns>コマンド値</returns>

        public byte[] createExecutionResponseRequestCmd(byte cmd)
        {
            // Same three-byte shape as createAutoStatusResponseCmd, but led by DC2 and 113.
            return new byte[]{(byte)ALVIRIO_CMD.DC2, 113, cmd};
        }

        /// <summary>
        /// プリンタに印字文字コードセットと印字する文字を送るコマンドを返す
        /// </summary>
        /// <param name="cp">文字コードセット</param>
        /// <param name="ic">国際言語セット</param>
        /// <param name="encoded">文字エンコード済み文字列</param>
        /// <returns>コマンド値</returns>
        public byte[] createPrintTextCmd(CharacterSet cp, InternationalCharacterSet ic, byte[] encoded, Transporter transporter, string clientAddress, int debugDispSize)
        {
            // Collects boxed bytes in an ArrayList. Every Add casts to byte because the unboxing
            // cast in the final copy loop would throw InvalidCastException on a boxed int.
            System.Collections.ArrayList cmds = new System.Collections.ArrayList();

            // character コードセット切替
            cmds.Add((byte)ALVIRIO_CMD.ESC);
            // The code-set byte is the enum value of cp cast directly, so the enum values must be
            // the printer's own code numbers.
            cmds.Add((byte)'t');
            cmds.Add((byte)cp);

            // international 言語切替
            cmds.Add((byte)ALVIRIO_CMD.ESC);
            cmds.Add((byte)'R');
            cmds.Add((byte)ic);

            // 拡張コードページ切替
            cmds.Add((byte)ALVIRIO_CMD.FS);
            cmds.Add((byte)'C');
            // Only the katakana code page selects 1 here. Every other code page sends 0.
            if (cp == CharacterSet.CODEPAGE_KATAKANA)
            {
                cmds.Add((byte)1);
            }
            else
            {
                cmds.Add((byte)0);
            }

            // フォントスタイル切替 プロポーショナル／フォントA
            cmds.Add((byte)ALVIRIO_CMD.FS);
            // Two-byte command with no parameter. The encoded text follows it directly.
            cmds.Add((byte)'.');

            // エンコード済み文字列転送
            try
            {
                // Hex dump of at most debugDispSize bytes, only at log level 2 or higher. For
                // example, with 10 encoded bytes and debugDispSize 4, it logs four "XX " pairs
                // followed by "...".
                if (Logging.getLogLevel() >= 2)
                {
                    System.Text.StringBuilder dbgSb = new System.Text.StringBuilder();
                    int dispSize = encoded.Length > debugDispSize ? debugDispSize : encoded.Length;
                    for (int i = 0; i < dispSize; i++)
                    {
                        dbgSb.Append(string.Format("{0:X2} ", encoded[i]));
                    }
                    if (encoded.Length > debugDispSize)
                    {
                        dbgSb.Append("...");
                    }
                    Logging.i(TAG, clientAddress, "Encode text: " + dbgSb.ToString());
                }
                // The bytes are appended as given, with no terminator or length prefix, so the
                // caller decides what ends the line.
                foreach (byte b in encoded)
                {
                    cmds.Add(b);
                }
            }
            catch (Exception e)
            {
                // Any exception in the try block lands here, including a NullReferenceException
                // from a null encoded array. Each one is reported as ERR_ENCODE_FAILED.
                String message = "Encode not support! " + e;
                Logging.e(TAG, clientAddress, message);
                throw new PrinterException(ErrorCode.ERR_ENCODE_FAILED, message);
            }

            // Unboxes the list into a plain byte array. Its length is the 11 prefix bytes plus
            // encoded.Length.
            byte[] result = new byte[cmds.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)cmds[i];
            }
            return result;
        }

        /// <summary>
        /// バーコードメディアタグアプリケーション起動コマンドを返す
        /// </summary>
        /// <returns>コマンド値</returns>
        public byte[] createTagProcessingStartedCmd()
        {
          // Fixed three-byte command that takes no parameters.
          return  new byte[]{(byte)ALVIRIO_CMD.GS, 123, 48};
        }

        /// <summary>
        /// 紙送りを行うコマンドを返す
        /// </summary>
        /// <param name="cmd">改行コード</param>
        /// <returns>コマンド値</returns>
        public byte[] createPaperFeedCmd(byte cmd)
        {
          // The single parameter byte is passed through unchanged.
          return new byte[]{(byte)ALVIRIO_CMD.ESC, 100, cmd};
        }

        /// <summary>
        /// 紙送りを行うコマンドを返す
        /// </summary>
        /// <param name="dotlines">紙送りライン数</param>
        /// <returns>コマンド値</returns>
        public byte[] createPaperFeedCmd(int dotlines)
        {
            // Splits a feed longer than one byte can hold into repeated 3-byte commands of at most
            // 255 each, all placed in one array.
            int cmdlen = 3;
            int maxlines = 255;
            // Ceiling division. 600 gives 600/255 = 2 with remainder 90, so loop = 3. 510 gives
            // exactly 2. 0 gives 0 and an empty array.
            int loop = dotlines / maxlines + (dotlines % maxlines == 0 ? 0 : 1);
            byte[] b = new byte[loop * cmdlen];

            for (int i = 0; i < loop; i++)
            {
                b[i * cmdlen] = (byte)ALVIRIO_CMD.ESC;
                b[i * cmdlen + 1] = 74;
                // Every chunk except the last is 255. The last chunk is also 255 when dotlines
                // divides evenly by 255; otherwise it carries the remainder. For 600 the bytes are
                // 255, 255, 90.
                if (i < loop - 1 || dotlines % maxlines == 0)
                {
                    b[i * cmdlen + 2] = 255;
                }
                else
                {
                    b[i * cmdlen + 2] = (byte)(dotlines % maxlines);
                }
            }
            return b;
        }

        /// <summary>
        /// 逆方向への紙送りを行うコマンドを返す
        /// </summary>
        /// <param name="dotlines">紙送りライン数</param>
        /// <returns>コマンド値</returns>
        public byte[] createReverseDirectionPaperFeedCmd(int dotlines)
        {
            // The sign of dotlines is dropped by Math.Abs, so -30 and 30 both send 30. Only the
            // low 8 bits survive the cast, so 300 becomes 44.
            return new byte[]{(byte)ALVIRIO_CMD.ESC, 106, (byte)Math.Abs(dotlines)};
        }

        /// <summary>
        /// カッター位置への紙送りを行う
        /// </summary>
        /// <param name="m">起点位置</param>
        /// <param name="n">送り量</param>
        /// <returns>コマンド値</returns>
        public byte[] createPaperFeedToCutPositionCmd(byte m, byte n)
        {
            // Both bytes go through unchanged. This method does no range checking.
            return new byte[]{(byte)ALVIRIO_CMD.GS, 86, m, n};
        }

        /// <summary>
        /// マーク紙の頭出しを行うコマンドを返す
        /// </summary>
        /// <param name="dotLines">頭出しドット数</param>
        /// <returns>コマンド値</returns>
        public byte[] createHeadOfMarkPaperCmd(int dotLines)
        {
            // Encodes a signed offset as a sign flag plus a magnitude. For -20, cmd[4] = 1 and
            // cmd[5] = 20. For 20, cmd[4] = 0 and cmd[5] = 20.
            int minus;
            if (dotLines < 0) minus = 1; else minus = 0;
            // The first two bytes form a separate command that goes ahead of the GS 65 sequence.
            // The magnitude must fit in one byte, which the MARK_POSITION_FEED range -48..255
            // respects.
            byte[] cmd = {(byte)ALVIRIO_CMD.GS, (byte)ALVIRIO_CMD.FF, (byte)ALVIRIO_CMD.GS, 65, 0, 0};
            cmd[4] = (byte)minus;
            cmd[5] = (byte)Math.Abs(dotLines);
            return cmd;
        }

        /// <summary>
        /// 登録画像を印字するコマンドを返す
        /// </summary>
        /// <param name="regNum">登録番号</param>
        /// <returns>コマンド値</returns>
        public byte[] createPrintLogoCmd(int regNum)
        {
            // Turns the registration number into two ASCII digits. For 7 this gives '0' and '7';
            // for 42 it gives '4' and '2'. Only 0..99 (LOGO_IMAGE_REGNUM_MIN..MAX) give two real
            // digits.
            int hi = regNum / 10 + '0';
            int lo = regNum % 10 + '0';
            // The 6, 0 at indices 3 and 4 is a low/high count equal to the six bytes that follow,
            // indices 5 through 10.
            byte[] us = {(byte)ALVIRIO_CMD.GS, (byte)'(', (byte)'L', 6, 0,
            (byte)'0', (byte)'E', 0, 0, 1, 1};
            us[7] = (byte)hi;
            us[8] = (byte)lo;
            return us;
        }

        /// <summary>
        /// バーコードを印字するコマンドを返す
        /// </summary>
        /// <param name="type">バーコード種類</param>
        /// <param name="binary">バーコードデータ</param>
        /// <param name="moduleWidth">モジュール幅</param>
        /// <param name="moduleHeight">モジュール高さ</param>
        /// <param name="hri">文字列印字位置</param>
        /// <param name="nwRatio">細太比</param>
        /// <returns>コマンド値</returns>
        public byte[] createPrintBarcodeCmd(TypeBarcode type, byte[] binary, ModuleWidthBarcode moduleWidth, int moduleHeight, HriPositionBarcode hri, NwRatioBarcode nwRatio, string clientAddress)
        {
            byte[] cmd;
            // Picks the printer's barcode type code from both the symbology and the module width,
            // so the same type can produce different codes.
            _TypeBarcode barcodeType = new _TypeBarcode(type, moduleWidth);

            // Needs 18 bytes for six three-byte setting commands, 1 data-length byte and the data.
            // The JAN13 add-on types need one more byte for the separate add-on length.
            if (type == TypeBarcode.TYPE_BARCODE_JAN13_ADDON2 || type == TypeBarcode.TYPE_BARCODE_JAN13_ADDON5)
            {
                cmd = new byte[19 + binary.Length + 1];
            }
            else if (type == TypeBarcode.TYPE_BARCODE_CODE128)
            {
                // CODE128 data is converted through Code128Table first, and the array is sized
                // from the converted length, which can differ from the input length.
                try
                {
                    binary = Code128Table.getEncodedCmd(binary);
                    cmd = new byte[19 + binary.Length];
                }
                catch (ArgumentException e)
                {
                    String message = "Data is invalid: " + e;
                    Logging.e(TAG, clientAddress, message);
                    // The PrinterException carries only e.Message; the full exception text goes to
                    // the log.
                    throw new PrinterException(ErrorCode.ERR_INVALID_DATA, e.Message);
                }
            }
            else if (type == TypeBarcode.TYPE_BARCODE_CODE93)
            {
                try
                {
                    binary = Code93Table.getEncodedCmd(binary);
                    cmd = new byte[19 + binary.Length];
                }
                catch (ArgumentException e)
                {
                    String message = "Data is invalid: " + e;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_INVALID_DATA, e.Message);
                }
            }
            else
            {
                cmd = new byte[19 + binary.Length];
            }

            // The HRI choice gives two values: a position byte for GS 'H' and a size byte for GS
            // 'f'.
            _HriPositionBarcode position = new _HriPositionBarcode(hri);
            int index = 0;
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'H';
            cmd[index++] = (byte)position.getPosition();
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'f';
            cmd[index++] = (byte)position.getSize();
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'h';
            // Single-byte casts. A moduleHeight above 255 keeps only its low 8 bits; the default
            // of 162 fits.
            cmd[index++] = (byte)moduleHeight;
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'w';
            cmd[index++] = (byte)moduleWidth;
            cmd[index++] = (byte)ALVIRIO_CMD.DC2;
            cmd[index++] = (byte)':';
            cmd[index++] = (byte)nwRatio;
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'k';
            cmd[index++] = (byte)barcodeType.getmValue();
            // The add-on digits are the last 2 bytes of binary. For 15 bytes the output is 13, the
            // first 13 bytes, 2, then the last 2 bytes, filling the 35-byte array.
            if (type == TypeBarcode.TYPE_BARCODE_JAN13_ADDON2)
            {
                cmd[index++] = (byte)(binary.Length - 2);
                int i = 0;
                for (; i < binary.Length - 2; i++)
                {
                    cmd[index++] = binary[i];
                }
                cmd[index++] = 2;
                for (; i < binary.Length; i++)
                {
                    cmd[index++] = binary[i];
                }
            }
            else if (type == TypeBarcode.TYPE_BARCODE_JAN13_ADDON5)
            {
                // Same layout as the two-digit add-on, but the add-on is the last 5 bytes. With 18
                // bytes of data, the main part has 13.
                cmd[index++] = (byte)(binary.Length - 5);
                int i = 0;
                for (; i < binary.Length - 5; i++)
                {
                    cmd[index++] = binary[i];
                }
                cmd[index++] = 5;
                for (; i < binary.Length; i++)
                {
                    cmd[index++] = binary[i];
                }
            }
            else
            {
                // The length is a single byte, so one call can describe at most 255 data bytes.
                cmd[index++] = (byte)(binary.Length);
                for (int i = 0; i < binary.Length; i++)
                {
                    cmd[index++] = binary[i];
                }
            }
            return cmd;
        }

        /// <summary>
        /// スタンダードモード設定バーコード回転を指示する
        /// </summary>
        /// <param name="rotate">回転指示</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetStandardModeBarcodeDirectionCmd(Rotate rotate)
        {
            // Sends the Rotate enum value as the parameter byte directly, so its values must match
            // the printer's codes.
            byte[] cmd = new byte[3];
            cmd[0] = (byte)ALVIRIO_CMD.GS;
            cmd[1] = (byte)'j';
            cmd[2] = (byte)rotate;
            return cmd;
        }

        /// <summary>
        /// ページモード長方形を印字するコマンドを返す
        /// </summary>
        /// <param name="startX">始点(X)</param>	
        /// <param name="startY">始点(Y)</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="thickness">線幅</param>
        public byte[] createPrintPageModeRectangleCmd(int startX, int startY, int width, int height, int thickness)
        {
            // A fixed template with the numeric fields patched in. The leading LF, GS 36 part sets
            // the vertical position exactly as createSetPageModeVerticalPositionCmd does, and the
            // DC3 part holds the shape. Every field is written low byte, then high byte.
            byte[] cmd = { (byte)ALVIRIO_CMD.LF, (byte)ALVIRIO_CMD.GS, 36, 0, 0, (byte)ALVIRIO_CMD.DC3, 40, 43, 65, 67, 76, 0, 0, 0, 0, 112, 0, 0,
                            66, 67, 76, 0, 0, 0, 0, 76, 0, 0, 0, 0, 112, 0, 0, 67, 65, 112, 0, 0, 67, 45, 41};
            cmd[3] = (byte)(startY % 256);
            cmd[4] = (byte)(startY / 256);
            cmd[11] = (byte)(startX % 256);
            cmd[12] = (byte)(startX / 256);
            // Rightmost dot column of the box. With startX 10 and width 100, this is 109, written
            // as 109, 0.
            cmd[13] = (byte)((startX + width - 1) % 256);
            cmd[14] = (byte)((startX + width - 1) / 256);
            cmd[16] = (byte)(thickness % 256);
            cmd[17] = (byte)(thickness / 256);
            cmd[21] = (byte)(startX % 256);
            cmd[22] = (byte)(startX / 256);
            // Column range for the left side: startX to startX + thickness - 1. With startX 10 and
            // thickness 2, that is 10..11.
            cmd[23] = (byte)((startX + thickness - 1) % 256);
            cmd[24] = (byte)((startX + thickness - 1) / 256);
            // Column range for the right side: startX + width - thickness to startX + width - 1.
            // With the same numbers, that is 108..109.
            cmd[26] = (byte)((startX + width - thickness) % 256);
            cmd[27] = (byte)((startX + width - thickness) / 256);
            cmd[28] = (byte)((startX + width - 1) % 256);
            cmd[29] = (byte)((startX + width - 1) / 256);
            // Height left between the top and bottom bands. With height 50 and thickness 2, this
            // is 46.
            cmd[31] = (byte)((height - 2 * thickness) % 256);
            cmd[32] = (byte)((height - 2 * thickness) / 256);
            cmd[36] = (byte)(thickness % 256);
            cmd[37] = (byte)(thickness / 256);
            return (cmd);
        }

        /// <summary>
        /// 文字データの編集フォーマットを指定する
        /// </summary>
        /// <param name="type">文字の種類</param>
        /// <param name="verticalScale">文字の縦拡大率(1倍～8倍)</param>
        /// <param name="horizontalScale">文字の横拡大率(1倍～8倍)</param>
        /// <param name="underline">アンダーライン</param>
        /// <param name="bold">ボールド</param>
        /// <param name="reverse">リバース</param>
        /// <param name="rotate">回転指示</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetCharacterFormattingCmd(CharacterType type, CharacterScale verticalScale,
                                        CharacterScale horizontalScale, Underline underline, Bold bold,
                                        Reverse reverse, Rotate rotate)
        {

            // Adds a group only for arguments that are not the CURRENT value. An all-CURRENT call
            // returns an empty array, but it still rewrites textScale with the same value.
            List<byte> cmdArray = new List<byte>();

            if (type != CharacterType.CHAR_TYPE_FONT_CURRENT)
            {
                // The font type goes out twice, in the ESC 'M' command and the DC2 '.' command,
                // with the same byte in both.
                cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                cmdArray.Add((byte)'M');
                cmdArray.Add((byte)type);
                cmdArray.Add((byte)ALVIRIO_CMD.DC2);
                cmdArray.Add((byte)'.');
                cmdArray.Add((byte)type);
            }

            // Starts from the scale saved by the last call, so an axis given as CURRENT keeps its
            // earlier value. The order of calls therefore matters.
            byte textScale = this.textScale;
            if (verticalScale != CharacterScale.CHAR_SCALE_CURRENT)
            {
                // Replaces the low nibble. With stored 0x20 and a vertical enum value of 3, the
                // result is 0x20 | 2 = 0x22.
                textScale = (byte)((textScale & 0xF0) | ((byte)verticalScale - 0x01));
            }

            if (horizontalScale != CharacterScale.CHAR_SCALE_CURRENT)
            {
                // Shift binds tighter than |, so this is (textScale & 0x0F) | ((h - 1) << 4). With
                // stored 0x22 and a horizontal enum value of 1, the result is 0x02.
                textScale = (byte)((textScale & 0x0F) | ((byte)horizontalScale - 0x01) << 4);
            }

            this.textScale = textScale;

            // The GS '!' command always carries the full packed byte, even when only one axis
            // changed.
            if (verticalScale != CharacterScale.CHAR_SCALE_CURRENT || horizontalScale != CharacterScale.CHAR_SCALE_CURRENT)
            {
                cmdArray.Add((byte)ALVIRIO_CMD.GS);
                cmdArray.Add((byte)'!');
                cmdArray.Add(textScale);
            }

            if (underline != Underline.CHAR_UNDERLINE_CURRENT)
            {
                // Underline goes out twice, once with ESC '-' and once with FS '-', with the same
                // enum byte in both.
                cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                cmdArray.Add((byte)'-');
                cmdArray.Add((byte)underline);
                cmdArray.Add((byte)ALVIRIO_CMD.FS);
                cmdArray.Add((byte)'-');
                cmdArray.Add((byte)underline);

            }

            if (bold != Bold.CHAR_BOLD_CURRENT)
            {
                cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                cmdArray.Add((byte)'E');
                switch (bold)
                {
                    case Bold.CHAR_BOLD_ON:
                        cmdArray.Add(0x01);
                        break;
                    case Bold.CHAR_BOLD_OFF:
                        cmdArray.Add(0x00);
                        break;
                }
            }

            // Each rotation sets two flags: ESC 'V' for a 90-degree turn and ESC '{' for
            // upside-down. None is 0/0, 90 right is 1/0, 180 is 0/1, and 90 left is 1/1.
            if (rotate != Rotate.ROTATE_CURRENT)
            {
                cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                switch (rotate)
                {
                    case Rotate.ROTATE_NONE:
                        cmdArray.Add((byte)'V');
                        cmdArray.Add(0x00);
                        cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                        cmdArray.Add((byte)'{');
                        cmdArray.Add(0x00);
                        break;
                    case Rotate.ROTATE_90_TO_RIGHT:
                        cmdArray.Add((byte)'V');
                        cmdArray.Add(0x01);
                        cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                        cmdArray.Add((byte)'{');
                        cmdArray.Add(0x00);
                        break;
                    case Rotate.ROTATE_180:
                        cmdArray.Add((byte)'V');
                        cmdArray.Add(0x00);
                        cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                        cmdArray.Add((byte)'{');
                        cmdArray.Add(0x01);
                        break;
                    case Rotate.ROTATE_90_TO_LEFT:
                        cmdArray.Add((byte)'V');
                        cmdArray.Add(0x01);
                        cmdArray.Add((byte)ALVIRIO_CMD.ESC);
                        cmdArray.Add((byte)'{');
                        cmdArray.Add(0x01);
                        break;
                }
            }

            if (reverse != Reverse.CHAR_REVERSE_CURRENT)
            {
                cmdArray.Add((byte)ALVIRIO_CMD.GS);
                cmdArray.Add((byte)'B');
                switch (reverse)
                {
                    case Reverse.CHAR_REVERSE_ON:
                        cmdArray.Add(0x01);
                        break;
                    case Reverse.CHAR_REVERSE_OFF:
                        cmdArray.Add(0x00);
                        break;
                }
            }

            // The groups come out in a fixed order: font, scale, underline, bold, rotation,
            // reverse.
            var cmd = cmdArray.ToArray();

            return (cmd);
        }

        /// <summary>
        /// スタンダードモード印字領域を設定する
        /// </summary>
        /// <param name="leftMargin">左マージン</param>
        /// <param name="printAreaWidth">印字領域幅</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetStandardModeAreaCmd(int leftMargin, int printAreaWidth)
        {
            // Two commands in one array: GS 76 with the left margin, then GS 87 with the area
            // width. Each value is two bytes, low byte first. For example, 576 is written as 64,
            // 2.
            byte[] cmd = {(byte)ALVIRIO_CMD.GS, 76, 0, 0, (byte)ALVIRIO_CMD.GS, 87, 0, 0};
            cmd[2] = (byte)(leftMargin % 256);
            cmd[3] = (byte)(leftMargin / 256);
            cmd[6] = (byte)(printAreaWidth % 256);
            cmd[7] = (byte)(printAreaWidth / 256);
            return (cmd);
        }

        /// <summary>
        /// スタンダードモードでの印字向きを設定する
        /// </summary>
        /// <param name="align">印字向き</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetStandardModeAlignmentCmd(Alignment align,String clientAddress)
        {
            byte[] cmd;
            // Only the three named alignments map to 0, 1 and 2. Any other value is logged and
            // raised as ERR_PARAM, and no bytes are returned.
            switch (align)
            {
                case Alignment.ALIGN_LEFT:
                    cmd = new byte[] { (byte)ALVIRIO_CMD.ESC, 97, 0 };
                    break;
                case Alignment.ALIGN_CENTER:
                    cmd = new byte[] { (byte)ALVIRIO_CMD.ESC, 97, 1 };
                    break;
                case Alignment.ALIGN_RIGHT:
                    cmd = new byte[] { (byte)ALVIRIO_CMD.ESC, 97, 2 };
                    break;
                default:
                    String message = "align is invalid: " + align;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_PARAM, message);
            }
            return cmd;
        }

        /// <summary>
        /// 印字する文字間のスペースを設定する
        /// </summary>
        /// <param name="space">印字する文字間のスペース</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetCharacterRightSpaceCmd(int space)
        {
            // Sends the same spacing in two commands. ESC SP uses cmd[2], and the FS 83 command
            // uses cmd[6], with cmd[5] left at 0. Values above 255 (RIGHT_SPACE_MAX) keep only
            // their low 8 bits.
            byte[] cmd = {(byte)ALVIRIO_CMD.ESC, (byte)ALVIRIO_CMD.SP, 0, (byte)ALVIRIO_CMD.FS, 83, 0, 0};
            cmd[2] = (byte)space;
            cmd[6] = (byte)space;
            return (cmd);
        }
	
        /// <summary>
        /// 改行間の行間隔を設定する
        /// </summary>
        /// <param name="lineSpacing">改行間の行間隔</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetLineSpacingCmd(int lineSpacing)
        {
            byte[] cmd = new byte[3];
            cmd[0] = (byte)ALVIRIO_CMD.ESC;
            cmd[1] = 51;
            // One byte, which matches the LINE_SPACING range 0..255.
            cmd[2] = (byte)lineSpacing;
            return (cmd);
        }

        /// <summary>
        /// 印字開始位置を設定する
        /// </summary>
        /// <param name="horizontalPosition">印字開始位置</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSetHorizontalPositionCmd(int horizontalPosition)
        {
            byte[] cmd = new byte[4];
            cmd[0] = (byte)ALVIRIO_CMD.ESC;
            cmd[1] = 36;
            // Two bytes, low first, so the full HORIZONTAL_POSITION range fits. For example, 2399
            // is written as 95, 9.
            cmd[2] = (byte)(horizontalPosition%256);
            cmd[3] = (byte)(horizontalPosition/256);
            return (cmd);
        }
	
        /// <summary>
        /// ページモードを選択する
        /// </summary>
        /// <param name="startX">縦座標</param>
        /// <param name="startY">横座標ドット</param>
        /// <param name="width">幅ドット</param>		
        /// <param name="height">高さドット</param>		
        /// <param name="direction">印字方向</param>		
        /// <returns>コマンド値</returns>
        public byte[] createSelectPageModeCmd(int startX, int startY, int width, int height, Direction direction, String clientAddress)
        {
            // Splits each of the four values into a high and low byte. The pairs go out low first,
            // in the order startX, startY, width, height.
            int xH = startX / 256;
            int xL = startX % 256;
            int yH = startY / 256;
            int yL = startY % 256;
            int dxH = width / 256;
            int dxL = width % 256;
            int dyH = height / 256;
            int dyL = height % 256;
            Logging.i(TAG, clientAddress, string.Format("xH = {0:d}, xL = {1:d}, yH = {2:d}, yL = {3:d}, dxH = {4:d}, dxL = {5:d}, dyH = {6:d}, dyL = {7:d}", xH, xL, yH, yL, dxH, dxL, dyH, dyL));
            // Three commands in one array: ESC 76 switches to page mode, ESC 87 with the eight
            // area bytes sets the area, and ESC 84 sets the direction from the enum value.
            byte[] cmd = { (byte)ALVIRIO_CMD.ESC, 76,//ページモード移行
		//印字領域指定コマンドはx方向絶対値,y方向絶対値にてドットで指定
                (byte)ALVIRIO_CMD.ESC, 87, 0, 0, 0, 0, 0, 0, 0, 0,
                (byte)ALVIRIO_CMD.ESC, 84,//印字方向(ここではdirectionで指定)
                0};
            cmd[4] = (byte)xL;
            cmd[5] = (byte)xH;
            cmd[6] = (byte)yL;
            cmd[7] = (byte)yH;
            cmd[8] = (byte)dxL;
            cmd[9] = (byte)dxH;
            cmd[10] = (byte)dyL;
            cmd[11] = (byte)dyH;
            cmd[14] = (byte)direction;
            return (cmd);
        }

        /// <summary>
        /// ページモード中に印字データをまとめて印字することを指示する
        /// </summary>
        /// <returns>コマンド値</returns>
        public byte[] createPrintPageModeDataCmd()
        {
            // Two fixed bytes with no parameters.
            byte[] cmd = new byte[]{(byte)ALVIRIO_CMD.ESC, (byte)ALVIRIO_CMD.FF};
            return cmd;
        }
	
        /// <summary>
        /// スタンダードモードを選択する
        /// </summary>
        /// <returns>コマンド値</returns>
        public byte[] createSelectStandardModeCmd()
        {
            // Two fixed bytes with no parameters.
            byte[] cmd = new byte[]{(byte)ALVIRIO_CMD.ESC, 83};
            return cmd;
        }

        /// <summary>
        /// ページモードの印字開始位置（縦位置）を設定する
        /// </summary>
        /// <param name="verticalPosition">ページモードの印字開始位置（縦位置）</param>
        /// <returns>コマンド値</returns>
        public byte[] createSetPageModeVerticalPositionCmd(int verticalPosition,String clientAddress)
        {
            // Same low/high split used everywhere else here. For example, 300 gives nh = 1 and nl
            // = 44.
            int nh = verticalPosition / 256;
            int nl = verticalPosition % 256;
            Logging.i(TAG, clientAddress, string.Format("nh = {0:d}, nl = {1:d}", nh, nl));
            byte[] cmd = {(byte)ALVIRIO_CMD.GS, 36, (byte)nl, (byte)nh};
            return cmd;
        }
	
        /// <summary>
        /// ロゴを登録するコマンドを返す
        /// </summary>
        /// <param name="regNum">登録番号</param>
        /// <param name="xDots">x方向のドット数</param>
        /// <param name="yDots">y方向のドット数</param>
        /// <param name="imgData">画像データ</param>
        /// <returns>コマンド値</returns>
        public byte[] createRegisterLogoCmd(int regNum, int xDots, int yDots, byte[] imgData)
        {
            // Turns the registration number into two ASCII digits, as createPrintLogoCmd does, so
            // the same number names the same slot in both commands.
            int hi = regNum / 10 + '0';
            int lo = regNum % 10 + '0';

            byte[] head = {(byte)ALVIRIO_CMD.GS, 56, (byte)'L', 0, 0, 0, 0,
                (byte)'0', (byte)'C', (byte)'0', 0, 0, 1, 0, 0, 0, 0, (byte)'1'};
            // A four-byte little-endian length equal to the data size plus 11, the header bytes
            // after index 6. For 1000 data bytes the value is 1011, written as 243, 3, 0, 0. The
            // byte casts keep the low 8 bits of each quotient.
            head[3] = (byte)((imgData.Length + 11) % 256);
            head[4] = (byte)((imgData.Length + 11) / 256);
            head[5] = (byte)((imgData.Length + 11) / 65536);
            head[6] = (byte)((imgData.Length + 11) / 16777216);
            head[10] = (byte)hi;
            head[11] = (byte)lo;
            // Image width and height in dots, each written as two bytes with the low byte first.
            head[13] = (byte)(xDots % 256);
            head[14] = (byte)(xDots / 256);
            head[15] = (byte)(yDots % 256);
            head[16] = (byte)(yDots / 256);

            // Concatenates the header and the image data. The data is copied unchanged, so it must
            // already be in the printer's image format.
            byte[] ret = new byte[head.Length + imgData.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (i < head.Length) ? head[i] : imgData[i - head.Length];
            }

            return ret;
        }

        /// <summary>
        /// ロゴを削除するコマンドを返す
        /// </summary>
        /// <param name="regNum">登録番号</param>
        /// <returns>コマンド値</returns>
        public byte[] createDeleteLogoCmd(int regNum)
        {
            int hi = regNum / 10 + '0';
            int lo = regNum % 10 + '0';
            // The 4, 0 at indices 3 and 4 counts the four bytes after it: '0', 'B' and the two
            // digits.
            byte[] cmd = new byte[9];
            int index = 0;
            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = (byte)'(';
            cmd[index++] = (byte)'L';
            cmd[index++] = 4;
            cmd[index++] = 0;
            cmd[index++] = (byte)'0';
            cmd[index++] = (byte)'B';
            cmd[index++] = (byte)hi;
            cmd[index++] = (byte)lo;
            return cmd;
        }
        /// <summary>
        /// スタイルシートを登録するコマンドを返す
        /// </summary>
        /// <param name="regNum">登録番号</param>
        /// <returns>コマンド値</returns>
        public byte[] createRegisterStyleSheetCmd(string filePath, int regNum, int c_count, long fileLength)
        {
            // Sizes the array as a 5-byte header, fileLength content bytes and a trailing 0.
            // fileLength must equal the real file size. A longer file overruns the array and
            // throws IndexOutOfRangeException; a shorter one leaves extra zero bytes at the end.
            byte[] cmd = new byte[5 + fileLength + 1];
            int index = 0;

            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = 123;
            cmd[index++] = (byte)'1';
            // regNum and c_count are single raw bytes, not ASCII digits as in the logo commands.
            cmd[index++] = (byte)regNum;
            cmd[index++] = (byte)c_count;
            int length = 0;
            byte[] data = new byte[128];

            // Reads the file in 128-byte blocks and copies each block directly after the header.
            // If the stream cannot be read, only the header and zeros are returned.
            using (System.IO.FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                if(fs.CanRead)
                {
                    while ((length = fs.Read(data, 0, data.Length)) > 0)
                    {
                        for(int i=0; i<length; i++)
                        {
                            cmd[index++] = data[i];
                        }
                    }
                }
            }

            // Writes the trailing 0 right after the last file byte.
            cmd[index++] = 0;
            return cmd;
        }
        /// <summary>
        /// スタイルシートを削除するコマンドを返す
        /// </summary>
        /// <param name="regNum">登録番号</param>
        /// <returns>コマンド値</returns>
        public byte[] createDeleteStyleSheetCmd(int regNum)
        {
            byte[] cmd = new byte[4];
            int index = 0;

            cmd[index++] = (byte)ALVIRIO_CMD.GS;
            cmd[index++] = 123;
            cmd[index++] = (byte)'2';
            // The registration number is a raw byte, matching the slot byte in
            // createRegisterStyleSheetCmd.
            cmd[index++] = (byte)regNum;
            return cmd;
        }
    }
}
