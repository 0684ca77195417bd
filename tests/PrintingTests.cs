/*
 * Drives PrinterManager commands against a printer from the PrinterStandIn helpers and checks
 * either the exact bytes written or the ErrorCode thrown. xUnit builds a new PrintingTests for
 * each test, so every test gets its own Printer from StandIn.Ready, a manager opened for the
 * MP-A40 by StandIn.Open, and a fresh temp folder for generated images and text files. Dispose
 * closes the manager only if the test has not already closed it, then deletes the folder.
 * StandIn.Sent gives what one call writes, StandIn.Fails expects a given ErrorCode, and
 * StandIn.WaitFor is used where printer state is read back after a call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using PrinterStandIn;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    /// <summary>
    /// The printing commands, through a printer opened over Wi-Fi to the stand-in.
    /// </summary>
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// Field initializers run top to bottom, so StandIn.Ready is called before StandIn.Open in
        /// every test instance.
        /// </summary>
        private readonly Printer printer = StandIn.Ready();
        private readonly PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_A40);
        /// <summary>
        /// The Guid in the name gives each test instance its own folder, so Dispose can delete it
        /// recursively without touching another test's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "printing-tests-" + Guid.NewGuid());

        public PrintingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Some tests close manager themselves before opening another PrinterManager, so Close
            // runs only while IsOpened is still true.
            if (manager.IsOpened)
            {
                manager.Close();
            }
            Directory.Delete(folder, true);
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Writes a white image with the left width / 2 columns filled black, so logos hold both
        /// colours. With width 10, integer division makes columns 0 to 4 black.
        /// </summary>
        private string Image(string name, int width, int height, ImageFormat format)
        {
            string path = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
                }
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// Because this helper is named File, the name File inside the class means this method,
        /// which is why the body and other tests spell out System.IO.File.
        /// </summary>
        private string File(string name, string text)
        {
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CharacterAndLayoutSettingsSendTheirCommands()
        {
            // With every argument set to its CURRENT value, no command is written.
            Assert.Empty(StandIn.Sent(() => manager.SetCharacterFormatting(CharacterType.CHAR_TYPE_FONT_CURRENT,
                CharacterScale.CHAR_SCALE_CURRENT, CharacterScale.CHAR_SCALE_CURRENT, Underline.CHAR_UNDERLINE_CURRENT,
                Bold.CHAR_BOLD_CURRENT, Reverse.CHAR_REVERSE_CURRENT, Rotate.ROTATE_CURRENT)));
            // ESC M 1 DC2 . 1, GS ! (scale), ESC - 1 FS - 1, ESC E 1, ESC V 1 ESC { 0, GS B 1.
            Assert.Equal(new byte[] { 0x1B, 0x4D, 1, 0x12, 0x2E, 1, 0x1D, 0x21, 0x21, 0x1B, 0x2D, 1, 0x1C, 0x2D, 1,
                    0x1B, 0x45, 1, 0x1B, 0x56, 1, 0x1B, 0x7B, 0, 0x1D, 0x42, 1 },
                StandIn.Sent(() => manager.SetCharacterFormatting(CharacterType.CHAR_TYPE_FONT_B, CharacterScale.CHAR_SCALE_X2,
                    CharacterScale.CHAR_SCALE_X3, Underline.CHAR_UNDERLINE_1DOT, Bold.CHAR_BOLD_ON, Reverse.CHAR_REVERSE_ON,
                    Rotate.ROTATE_90_TO_RIGHT)));

            // Both values go out low byte first: left 10 gives 10, 0, and width 832 = 3 × 256 + 64
            // gives 0x40, 3.
            Assert.Equal(new byte[] { 0x1D, 0x4C, 10, 0, 0x1D, 0x57, 0x40, 3 }, StandIn.Sent(() => manager.SetStandardModeArea(10, 832)));
            Assert.Equal(new byte[] { 0x1B, 0x61, 1 }, StandIn.Sent(() => manager.SetStandardModeAlignment(Alignment.ALIGN_CENTER)));
            // One spacing value produces two commands, ESC SP 5 and FS S 0 5.
            Assert.Equal(new byte[] { 0x1B, 0x20, 5, 0x1C, 0x53, 0, 5 }, StandIn.Sent(() => manager.SetCharacterRightSpace(5)));
            Assert.Equal(new byte[] { 0x1B, 0x33, 30 }, StandIn.Sent(() => manager.SetLineSpacing(30)));
            // 300 = 1 × 256 + 44, sent low byte first as 44, 1.
            Assert.Equal(new byte[] { 0x1B, 0x24, 44, 1 }, StandIn.Sent(() => manager.SetHorizontalPosition(300)));
            Assert.Equal(new byte[] { 0x1D, 0x6A, 1 }, StandIn.Sent(() => manager.SetStandardModeBarcodeDirection(Rotate.ROTATE_90_TO_RIGHT)));
            // ROTATE_CURRENT writes nothing, so a direction command goes out only when a direction
            // is chosen.
            Assert.Empty(StandIn.Sent(() => manager.SetStandardModeBarcodeDirection(Rotate.ROTATE_CURRENT)));
        }

        [Fact]
        public void SettingsOutsideTheirRangesAreRefused()
        {
            // The MP-A40 head is 832 dots wide.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetStandardModeArea(832, 1));
            // Width 833 is one more than the 832 accepted in
            // CharacterAndLayoutSettingsSendTheirCommands.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetStandardModeArea(0, 833));
            // 256 does not fit the single byte that SetLineSpacing(30) writes.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetLineSpacing(256));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetCharacterRightSpace(-1));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetHorizontalPosition(2400));
            // Integer casts such as (Rotate)7 and (CharacterScale)9 must be refused with ERR_PARAM
            // rather than written into a command.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetStandardModeBarcodeDirection((Rotate)7));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetCharacterFormatting(CharacterType.CHAR_TYPE_FONT_A,
                (CharacterScale)9, CharacterScale.CHAR_SCALE_CURRENT, Underline.CHAR_UNDERLINE_CURRENT,
                Bold.CHAR_BOLD_CURRENT, Reverse.CHAR_REVERSE_CURRENT, Rotate.ROTATE_CURRENT));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetCharacterFormatting(CharacterType.CHAR_TYPE_FONT_A,
                CharacterScale.CHAR_SCALE_CURRENT, CharacterScale.CHAR_SCALE_CURRENT, Underline.CHAR_UNDERLINE_CURRENT,
                Bold.CHAR_BOLD_CURRENT, Reverse.CHAR_REVERSE_CURRENT, (Rotate)9));
        }

        [Fact]
        public void PaperFeedCommands()
        {
            // FeedLine's count is one byte: 3 goes out as ESC d 3, and 256 is refused below.
            Assert.Equal(new byte[] { 0x1B, 0x64, 3 }, StandIn.Sent(() => manager.FeedLine(3)));
            // 600 dots exceed one ESC J byte, so the feed is split as 255 + 255 + 90.
            Assert.Equal(new byte[] { 0x1B, 0x4A, 255, 0x1B, 0x4A, 255, 0x1B, 0x4A, 90 }, StandIn.Sent(() => manager.FeedDotLine(600)));
            // A negative count goes out as ESC j with the absolute value. Zero also goes out as
            // ESC j 0, and -49 is refused below.
            Assert.Equal(new byte[] { 0x1B, 0x6A, 20 }, StandIn.Sent(() => manager.FeedDotLine(-20)));
            Assert.Equal(new byte[] { 0x1B, 0x6A, 0 }, StandIn.Sent(() => manager.FeedDotLine(0)));
            // Only the first two bytes, GS V, are compared; the rest of the cut command is not
            // checked.
            Assert.Equal(new byte[] { 0x1D, 0x56 }, StandIn.Sent(() => manager.FeedCutPosition()).Take(2));
            // The offset -20 goes out as GS FF followed by GS A 1 20, so the distance byte carries
            // no sign.
            Assert.Equal(new byte[] { 0x1D, 0x0C, 0x1D, 0x41, 1, 20 }, StandIn.Sent(() => manager.FeedMarkPosition(-20)));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.FeedLine(256));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.FeedDotLine(-49));
        }

        [Fact]
        public void BarcodesInTextAndByteForms()
        {
            // GS H 2 GS f 0 GS h 162 GS w 2 DC2 : 0 GS k 'C' 13 and the digits.
            byte[] jan = StandIn.Sent(() => manager.PrintBarcode(TypeBarcode.TYPE_BARCODE_JAN13, Bytes("4901234567894"),
                ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, 0, HriPositionBarcode.HRI_BARCODE_BOTTOM_FONT_A, NwRatioBarcode.NWRATIO_BARCODE_1TO2));
            // A height of 0 is written as GS h 162. The length byte 13 matches the thirteen digits
            // that follow.
            Assert.Equal(new byte[] { 0x1D, 0x48, 2, 0x1D, 0x66, 0, 0x1D, 0x68, 162, 0x1D, 0x77, 2, 0x12, 0x3A, 0, 0x1D, 0x6B, 0x43, 13 }
                .Concat(Bytes("4901234567894")), jan);

            // Code 93 goes out as symbol values: A=10, B=11, '-'=36, 1, a=(+)A, '$'=39.
            byte[] code93 = StandIn.Sent(() => manager.PrintBarcode(TypeBarcode.TYPE_BARCODE_CODE93, "AB-1a$",
                ModuleWidthBarcode.MODULE_WIDTH_BARCODE_3, 50, HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO3));
            // Skip(15) passes the five three-byte setup commands (GS H, GS f, GS h, GS w, DC2 :)
            // seen in the JAN-13 case. Six characters give a length of 7 because 'a' takes two
            // values, 46 and 10.
            Assert.Equal(new byte[] { 0x1D, 0x6B, 0x48, 7, 10, 11, 36, 1, 46, 10, 39 }, code93.Skip(15));

            // Code 128 goes out through its table: start B (104), then A, B, C in set B, then stop (106).
            byte[] code128 = StandIn.Sent(() => manager.PrintBarcode(TypeBarcode.TYPE_BARCODE_CODE128, "{BABC",
                ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, 0, HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO2));
            // The length 5 counts start, three data values and stop. "{B" becomes the start value
            // 104 and adds no data value. In set B each value is the character code minus 32, so
            // 'A' (65) becomes 33.
            Assert.True(StandIn.Contains(code128, 0x1D, 0x6B, 0x49, 5, 104, 33, 34, 35, 106));

            // One sample per barcode type, indexed by the enum value, so the array order must
            // follow TypeBarcode from 0 to 14.
            string[] valid = { "01234567890", "01234567890", "490123456789", "4901234", "CODE39", "1234", "A123A", "{B128",
                "CODE93", "49012345678912", "49012345678912345", "0123456789012", "0123456789012", "0123456789012", "(01)12" };
            for (int type = 0; type < valid.Length; type++)
            {
                TypeBarcode barcode = (TypeBarcode)type;
                Assert.NotEmpty(StandIn.Sent(() => manager.PrintBarcode(barcode, valid[(int)barcode],
                    ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, 0, HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO2)));
            }
        }

        [Fact]
        public void BarcodeDataAndSizesAreChecked()
        {
            // print fixes module width, HRI position and ratio, so each check below varies only
            // type, data and height.
            Action<TypeBarcode, string, int> print = (type, data, height) => manager.PrintBarcode(type, data,
                ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, height, HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO2);

            // UPC-A refuses a letter and also a 10-digit value; the accepted sample in
            // BarcodesInTextAndByteForms has 11 digits.
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => print(TypeBarcode.TYPE_BARCODE_UPC_A, "0123456789A", 0));
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => print(TypeBarcode.TYPE_BARCODE_UPC_A, "0123456789", 0));
            // Code 128 data without a leading code-set selector such as "{B" is refused as data.
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => print(TypeBarcode.TYPE_BARCODE_CODE128, "ABC", 0));
            // The byte overload is checked too: 0x80 lies outside ASCII and is refused for Code
            // 93.
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => manager.PrintBarcode(TypeBarcode.TYPE_BARCODE_CODE93, new byte[] { 0x80 },
                ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, 0, HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO2));
            // GS1 omni-directional needs at least 33 dots per module width.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => print(TypeBarcode.TYPE_BARCODE_GS1_OMNI_DIRECTIONAL, "0123456789012", 65));
            // Height 256 no longer fits the byte that carried 162 in GS h.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => print(TypeBarcode.TYPE_BARCODE_JAN13, "490123456789", 256));
            // Empty data is a parameter error, ERR_PARAM, not ERR_INVALID_DATA.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => print(TypeBarcode.TYPE_BARCODE_JAN13, "", 0));
        }

        [Fact]
        public void TwoDimensionalCodes()
        {
            byte[] qr = StandIn.Sent(() => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_QR_CODE, "hello", Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2,
                ModuleSize2Dcode.MODULE_SIZE_2DCODE_4, 0, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_M));
            // These bytes and the text are searched anywhere in the output, not at a fixed offset.
            Assert.True(StandIn.Contains(qr, 0x1D, 0x70, 0x01, 0x02, 0x4D));
            Assert.True(StandIn.Contains(qr, Bytes("hello")));

            // Each type with its own parameters: module height, columns.
            var codes = new[]
            {
                Tuple.Create(Type2Dcode.TYPE_2DCODE_PDF417, Mode2Dcode.MODE_2DCODE_PDF417_STANDARD, 3, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_PDF417_1),
                Tuple.Create(Type2Dcode.TYPE_2DCODE_DATA_MATRIX, Mode2Dcode.MODE_2DCODE_DATA_MATRIX_AUTO, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE),
                Tuple.Create(Type2Dcode.TYPE_2DCODE_MAXI_CODE, Mode2Dcode.MODE_2DCODE_MAXI_CODE_4, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE),
                Tuple.Create(Type2Dcode.TYPE_2DCODE_GS1_STACKED, Mode2Dcode.MODE_2DCODE_NONE, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE),
                Tuple.Create(Type2Dcode.TYPE_2DCODE_GS1_OMNI_DIRECTIONAL, Mode2Dcode.MODE_2DCODE_NONE, 33, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE),
                Tuple.Create(Type2Dcode.TYPE_2DCODE_GS1_EXPANDED_STACKED, Mode2Dcode.MODE_2DCODE_NONE, 0, 2, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE),
            };
            // Each entry is (type, mode, module height, columns, error correction). The same 13
            // digits go to every type and must appear unchanged in what is written.
            foreach (var code in codes)
            {
                Assert.True(StandIn.Contains(StandIn.Sent(() => manager.Print2Dcode(code.Item1, "0123456789012", code.Item2,
                    ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT, code.Item3, code.Item4, 0, code.Item5)), Bytes("0123456789012")));
            }

            // The types whose mode bounds the data set no bound of their own.
            Assert.True(new _Type2Dcode(Type2Dcode.TYPE_2DCODE_QR_CODE, null).isSizeValid(5));
            // GS1 stacked took 13 digits in the loop above but refuses 12 as invalid data.
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_GS1_STACKED, "012345678901",
                Mode2Dcode.MODE_2DCODE_NONE, ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT, 0, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_QR_CODE, "hello", Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2,
                (ModuleSize2Dcode)17, 0, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_M));
            // Module height 128 is refused for PDF417, where 3 was accepted above.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_PDF417, "pdf", Mode2Dcode.MODE_2DCODE_PDF417_STANDARD,
                ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT, 128, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_PDF417_1));
            // GS1 expanded stacked accepted 2 columns above and refuses 3.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_GS1_EXPANDED_STACKED, "0123456789012", Mode2Dcode.MODE_2DCODE_NONE,
                ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT, 0, 3, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_NONE));
            // 7090 digits are refused as data, not as a parameter, even at the lowest QR
            // correction level, L.
            StandIn.Fails(ErrorCode.ERR_INVALID_DATA, () => manager.Print2Dcode(Type2Dcode.TYPE_2DCODE_QR_CODE, new string('1', 7090),
                Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2, ModuleSize2Dcode.MODULE_SIZE_2DCODE_4, 0, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_L));
        }

        [Fact]
        public void PageModeLayout()
        {
            // ESC W carries x 10, y 20, width 400 and height 300, each low byte first: 400 = 256 +
            // 144 (0x90) and 300 = 256 + 44 (0x2C). BOTTOM_TO_TOP becomes ESC T 1.
            Assert.Equal(new byte[] { 0x1B, 0x4C, 0x1B, 0x57, 10, 0, 20, 0, 0x90, 1, 0x2C, 1, 0x1B, 0x54, 1 },
                StandIn.Sent(() => manager.SelectPageMode(10, 20, 400, 300, Direction.DIRECTION_BOTTOM_TO_TOP)));
            byte[] rectangle = StandIn.Sent(() => manager.PrintPageModeRectangle(100, 0, 300, 50, 4));
            // Only the opening seven bytes are compared: LF, then GS $ 0 0, then DC3 (. The
            // remainder is not checked here.
            Assert.Equal(new byte[] { 0x0A, 0x1D, 0x24, 0, 0, 0x13, 0x28 }, rectangle.Take(7));
            Assert.Equal(new byte[] { 0x1D, 0x24, 100, 0 }, StandIn.Sent(() => manager.SetPageModeVerticalPosition(100)));
            Assert.Equal(new byte[] { 0x1B, 0x0C }, StandIn.Sent(() => manager.PrintPageModeData()));
            Assert.Equal(new byte[] { 0x1B, 0x53 }, StandIn.Sent(() => manager.SelectStandardMode()));
            // A zero width is refused, and a line width of 41 is refused where 4 was accepted.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SelectPageMode(0, 0, 0, 300, Direction.DIRECTION_LEFT_TO_RIGHT));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.PrintPageModeRectangle(0, 0, 300, 50, 41));
        }

        [Fact]
        public void TransactionsBufferPrintAndClear()
        {
            // PRINT and CLEAR without a preceding START both fail, so TRANSACTION_START must come
            // first.
            StandIn.Fails(ErrorCode.ERR_TRANSACTION_STOPPED, () => manager.ControlTransaction(TransactionFunction.TRANSACTION_PRINT));
            StandIn.Fails(ErrorCode.ERR_TRANSACTION_STOPPED, () => manager.ControlTransaction(TransactionFunction.TRANSACTION_CLEAR));

            manager.ControlTransaction(TransactionFunction.TRANSACTION_START);
            // Inside a transaction, text and feed commands are held back and nothing is written
            // until PRINT.
            Assert.Empty(StandIn.Sent(() => { manager.PrintText("one\n"); manager.FeedLine(1); }));
            // PRINT writes 11 leading bytes, skipped here, then the held text and feed in the
            // order they were issued.
            Assert.Equal(Bytes("one\n").Concat(new byte[] { 0x1B, 0x64, 1 }),
                StandIn.Sent(() => manager.ControlTransaction(TransactionFunction.TRANSACTION_PRINT)).Skip(11));

            manager.ControlTransaction(TransactionFunction.TRANSACTION_START);
            manager.PrintText("two\n");
            // CLEAR writes nothing and ends the transaction, so the held "two" is dropped and the
            // next PRINT fails again.
            Assert.Empty(StandIn.Sent(() => manager.ControlTransaction(TransactionFunction.TRANSACTION_CLEAR)));
            StandIn.Fails(ErrorCode.ERR_TRANSACTION_STOPPED, () => manager.ControlTransaction(TransactionFunction.TRANSACTION_PRINT));
        }

        [Fact]
        public void LogosAreRegisteredPrintedAndDeleted()
        {
            // The three registrations cover BMP with default dithering, PNG with dithering off and
            // JPEG with error diffusion, under numbers 11, 12 and 13.
            manager.RegisterLogo(Image("logo.bmp", 16, 8, ImageFormat.Bmp), 11);
            manager.RegisterLogo(Image("logo.png", 10, 3, ImageFormat.Png), 12, Dithering.DITHERING_DISABLE);
            byte[] jpg = StandIn.Sent(() => manager.RegisterLogo(Image("logo.jpg", 16, 2, ImageFormat.Jpeg), 13, Dithering.DITHERING_ERRORDIFFUSION));
            // printer.Logos holds key codes as text, so register number 11 appears as "11".
            Assert.True(StandIn.WaitFor(() => printer.Logos.Contains("11") && printer.Logos.Contains("12") && printer.Logos.Contains("13")));
            // GS 8 L, length 11 + 2 * 2 bytes, '0' 'C' '0' "13" 1, 16 x 2 dots, '1', then the rows.
            Assert.Equal(new byte[] { 0x1D, 0x38, 0x4C, 15, 0, 0, 0, 0x30, 0x43, 0x30, 0x31, 0x33, 1, 16, 0, 2, 0, 0x31 }, jpg.Take(18));

            // The key code goes out as its ASCII digits, 0x31 0x31 for 11, after GS ( L 6 0 '0'
            // 'E'.
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 6, 0, 0x30, 0x45, 0x31, 0x31, 1, 1 }, StandIn.Sent(() => manager.PrintLogo(11)));
            manager.DeleteLogo(11);
            // Only the deletion of 11 is checked; 12 and 13 are deleted without a check.
            Assert.True(StandIn.WaitFor(() => !printer.Logos.Contains("11")));
            manager.DeleteLogo(12);
            manager.DeleteLogo(13);
        }

        [Fact]
        public void LogoFilesAreChecked()
        {
            StandIn.Fails(ErrorCode.ERR_NOT_FOUND, () => manager.RegisterLogo(Path.Combine(folder, "missing.bmp"), 1));
            StandIn.Fails(ErrorCode.ERR_FILE_INVALID, () => manager.RegisterLogo(File("logo.txt", "not an image"), 1));
            string large = Path.Combine(folder, "large.bmp");
            // 1048577 bytes is 1048576 plus one. The zero-filled content is not an image, yet the
            // error is ERR_OVER_MAX_DATA_SIZE, so size is checked before format.
            System.IO.File.WriteAllBytes(large, new byte[1048577]);
            StandIn.Fails(ErrorCode.ERR_OVER_MAX_DATA_SIZE, () => manager.RegisterLogo(large, 1));
            // Width 8193 is refused as a parameter, and register number 100 is refused for an
            // otherwise valid 8 × 8 PNG.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.RegisterLogo(Image("wide.png", 8193, 1, ImageFormat.Png), 1));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.RegisterLogo(Image("logo.png", 8, 8, ImageFormat.Png), 100));
        }

        [Fact]
        public void StyleSheetsOnTheModelThatHasThem()
        {
            string css = File("style.css", "p { margin: 1 }\nh1 { size: 2 }\n");
            byte[] sent = StandIn.Sent(() => manager.RegisterStyleSheet(css, 2));
            // GS { '1' 2, two blocks, the file, NUL.
            Assert.Equal(new byte[] { 0x1D, 0x7B, 0x31, 2, 2 }.Concat(Bytes("p { margin: 1 }\nh1 { size: 2 }\n")).Concat(new byte[] { 0 }), sent);
            // Deleting sends GS { '2' and the register number.
            Assert.Equal(new byte[] { 0x1D, 0x7B, 0x32, 2 }, StandIn.Sent(() => manager.DeleteStyleSheet(2)));

            // Nested braces, an unclosed block, a file with no block and a .txt extension are each
            // refused as ERR_FILE_INVALID, though style.txt holds a well-formed block.
            StandIn.Fails(ErrorCode.ERR_FILE_INVALID, () => manager.RegisterStyleSheet(File("nested.css", "a { b { } }"), 1));
            StandIn.Fails(ErrorCode.ERR_FILE_INVALID, () => manager.RegisterStyleSheet(File("open.css", "a { "), 1));
            StandIn.Fails(ErrorCode.ERR_FILE_INVALID, () => manager.RegisterStyleSheet(File("none.css", "a b"), 1));
            StandIn.Fails(ErrorCode.ERR_FILE_INVALID, () => manager.RegisterStyleSheet(File("style.txt", "a { }"), 1));
            // Register number 5 is refused where 2 was accepted.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.RegisterStyleSheet(css, 5));

            // manager is closed before b30 opens, and Dispose then skips it because IsOpened is
            // false.
            PrinterManager b30 = new PrinterManager();
            manager.Close();
            b30.Open(PrinterInterface.PRN_IF_TCP, PrinterModel.PRN_MODEL_MP_B30, "127.0.0.1", 60);
            try
            {
                // On the B30, both style-sheet calls and FeedMarkPosition fail with
                // ERR_UNSUPPORTED_METHOD, though FeedMarkPosition worked on the MP-A40.
                StandIn.Fails(ErrorCode.ERR_UNSUPPORTED_METHOD, () => b30.RegisterStyleSheet(css, 1));
                StandIn.Fails(ErrorCode.ERR_UNSUPPORTED_METHOD, () => b30.DeleteStyleSheet(1));
                StandIn.Fails(ErrorCode.ERR_UNSUPPORTED_METHOD, () => b30.FeedMarkPosition(10));
            }
            finally
            {
                // The finally block closes b30 even when an assertion fails, since Dispose only
                // closes manager.
                b30.Close();
            }
        }

        [Fact]
        public void PrinterInformationOfEachKind()
        {
            // The same model name is read both as a string and as raw ASCII bytes.
            Assert.Equal("MP-A40", manager.GetPrinterInformationString(PrinterInformation.GET_PRN_ID_MODEL_NAME));
            Assert.Equal(printer.NvMemoryCapacity, manager.GetPrinterInformationNumber(PrinterInformation.GET_NV_MEM_CAP));
            Assert.Equal(Bytes("MP-A40"), manager.GetPrinterInformation(PrinterInformation.GET_PRN_ID_MODEL_NAME));

            // The feed-line counter must rise by exactly the 4 lines fed in between.
            int fed = manager.GetPrinterInformationNumber(PrinterInformation.GET_MAINT_NUM_FEED_LINE);
            manager.FeedLine(4);
            Assert.Equal(fed + 4, manager.GetPrinterInformationNumber(PrinterInformation.GET_MAINT_NUM_FEED_LINE));

            // Reading a number as a string, or a string as a number, is refused, as is the cast
            // (PrinterInformation)6.
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.GetPrinterInformationString(PrinterInformation.GET_NV_MEM_CAP));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.GetPrinterInformationNumber(PrinterInformation.GET_PRN_ID_MODEL_NAME));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.GetPrinterInformation((PrinterInformation)6));
        }

        [Fact]
        public void TheKeyCodeListArrivesInSeveralBlocks()
        {
            string image = Image("logo.bmp", 8, 8, ImageFormat.Bmp);
            // Register numbers 20 to 29 give ten two-digit key codes.
            for (int regNum = 20; regNum < 30; regNum++)
            {
                manager.RegisterLogo(image, regNum);
            }
            Assert.True(StandIn.WaitFor(() => printer.Logos.Count >= 10));
            // mark is the number of bytes the printer had received so far, so ReceivedSince(mark)
            // covers only the list exchange.
            int mark = printer.Received().Length;

            // Ten key codes come in two blocks; the host asks for the second with ACK and closes
            // the exchange with another.
            byte[] list = manager.GetPrinterInformation(PrinterInformation.GET_NV_MEM_KEYCODE_LIST);
            // The list is the key codes concatenated as ASCII in printer.Logos order, "20" then
            // "21" and so on, with no separators.
            Assert.Equal(Bytes(string.Concat(printer.Logos)), list);
            Assert.Equal(2, StandIn.ReceivedSince(mark).Count(b => b == 6));

            for (int regNum = 20; regNum < 30; regNum++)
            {
                manager.DeleteLogo(regNum);
            }
            Assert.True(StandIn.WaitFor(() => printer.Logos.Count == 0));
            // Once every logo is deleted, the remaining NV capacity equals the full capacity.
            Assert.Equal(printer.NvMemoryCapacity, manager.GetPrinterInformationNumber(PrinterInformation.GET_NV_MEM_REM_CAP));
        }

        [Fact]
        public void LogAndTimeoutSettingsAreClamped()
        {
            // Log levels 0 to 3 are accepted and 4 is refused; (LogFileSize)2048 is refused as a
            // size.
            manager.SetLog(3, LogFileSize.LOG_FILE_SIZE_5MB);
            manager.SetLog(0, LogFileSize.LOG_FILE_SIZE_1MB);
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetLog(4, LogFileSize.LOG_FILE_SIZE_1MB));
            StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.SetLog(1, (LogFileSize)2048));

            // Write timeouts are clamped: 500 reads back as 1000 and 100000 as 90000.
            manager.SetWriteTimeout(500);
            Assert.Equal(1000, manager.GetWriteTimeout());
            manager.SetWriteTimeout(100000);
            Assert.Equal(90000, manager.GetWriteTimeout());
            // A response timeout of 2500 is kept as given, while 0 is raised to 1000.
            manager.SetResponseTimeout(2500);
            Assert.Equal(2500, manager.GetResponseTimeout());
            manager.SetResponseTimeout(0);
            Assert.Equal(1000, manager.GetResponseTimeout());
        }

        [Fact]
        public void TheWriteBufferSizeBoundsATransaction()
        {
            // manager is closed before small opens, and Dispose then skips it.
            manager.Close();
            PrinterManager small = new PrinterManager();
            // Below the 1 MB minimum: the buffer is 1 MB, so a 1 MB batch fills it.
            small.SetWriteBufferSize(1000);
            small.SetConnectTimeout(1);
            small.Open(PrinterInterface.PRN_IF_TCP, PrinterModel.PRN_MODEL_MP_A40, "127.0.0.1", 60);
            try
            {
                small.ControlTransaction(TransactionFunction.TRANSACTION_START);
                byte[] block = new byte[16384];
                // 64 blocks of 16384 bytes total 1048576, exactly the 1 MB buffer, so these writes
                // fit and one more overflows.
                for (int i = 0; i < 64; i++)
                {
                    small.Write(block, 0);
                }
                StandIn.Fails(ErrorCode.ERR_OVER_MAX_DATA_SIZE, () => small.Write(block, 0));
                // CLEAR drops the full buffer before Close, so none of it is printed.
                small.ControlTransaction(TransactionFunction.TRANSACTION_CLEAR);
            }
            finally
            {
                small.Close();
            }
        }
    }
}
