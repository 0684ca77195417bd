/*
 * Registers and deletes printer logos and style sheets, resets the transport, and stores
 * per-manager settings such as character sets, timeouts, the write buffer size and logging
 * options. RegisterLogo decodes an image, checks its size, reduces it to one bit per pixel, and
 * sends a register command built by mPrinter. RegisterStyleSheet scans a CSS file's braces to
 * count rule blocks before sending its command. The setters only validate or clamp their input and
 * store it in fields; they send nothing to the printer. Most public methods log and rethrow a
 * PrinterException unchanged and wrap any other exception in a new PrinterException.
 */
using System;
using System.Text;
using mobileprinter;
using mobileprinter.Mobileprinter;
using System.Runtime.InteropServices;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    public partial class PrinterManager : AbstractManager
    {
        /// <summary>
        /// Converts an image file into monochrome bit data and registers it under regNum. The
        /// connection, the number, the file extension, each dimension and the packed byte size are
        /// checked in that order, before any pixel work is done.
        /// </summary>
        public void RegisterLogo(string filePath, int regNum, Dithering dithering)
        {
            try
            {
                Logging.i(PrinterManager.TAG, clientAddress, "registerLogo() start --------------------");

                // The connection is checked before the arguments, so an offline printer is
                // reported ahead of a bad regNum or file.
                assertConnection(CHECK_OFFLINE);

                // regNum must lie between LOGO_IMAGE_REGNUM_MIN and LOGO_IMAGE_REGNUM_MAX; the
                // same bounds are used by DeleteLogo.
                checkRange(regNum, PrinterBase.LOGO_IMAGE_REGNUM_MIN, PrinterBase.LOGO_IMAGE_REGNUM_MAX, "regNum is invalid: ");

                // The extension comparison below is exact, so the string returned by
                // assertFileValidity must match one of these four spellings to reach the decoder.
                String fileExtension = assertFileValidity(filePath);
                if (fileExtension == "bmp" || fileExtension == "jpg" ||
                    fileExtension == "jpeg" || fileExtension == "png")
                {
                    try
                    {
                        using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(filePath);
                        int width = bmp.Width;
                        int height = bmp.Height;

                        // Each row is padded to whole bytes at one bit per pixel. For example, a
                        // width of 10 gives (10 + 7) / 8 = 2 bytes, and a width of 8 gives exactly
                        // 1.
                        int WidthByte = (width + 8 - 1) / 8;
                        int mHeightByte = height;

                        String contentType = "image/bmp";

                        if (contentType.Equals("image/bmp") ||
                            contentType.Equals("image/jpeg") || contentType.Equals("image/png"))
                        {
                            Logging.i(TAG, clientAddress,
                                    "Image size: " + width + " x " + height);

                            // Width and height are checked against their own ranges first. The
                            // packed total is checked separately below, because both can be in
                            // range while their product is too large.
                            checkRange(width, PrinterBase.LOGO_IMAGE_SIZE_WIDTH_MIN, PrinterBase.LOGO_IMAGE_SIZE_WIDTH_MAX, "Image width size is invalid: ");
                            checkRange(height, PrinterBase.LOGO_IMAGE_SIZE_HEIGHT_MIN, PrinterBase.LOGO_IMAGE_SIZE_HEIGHT_MAX, "Image height size is invalid: ");
                            // For example, a 10 x 100 image needs 2 * 100 = 200 bytes, and that
                            // total must not exceed LOGO_DATA_SIZE_MAX.
                            if (WidthByte * mHeightByte > PrinterBase.LOGO_DATA_SIZE_MAX)
                            {
                                String mes = "Image size is invalid: " + (WidthByte * mHeightByte);
                                Logging.e(TAG, clientAddress, mes);
                                throw new PrinterException(ErrorCode.ERR_OVER_MAX_DATA_SIZE, mes);
                            }

                            // With Format32bppRgb each pixel takes four bytes in memory, in the
                            // order blue, green, red and one unused byte. The loops below index
                            // the pixels that way.
                            int BYTE_PER_PIXCEL = 4;
                            int[] intGray = new int[width * height];
                            // LockBits with Format32bppRgb hands back the pixels in that one
                            // layout, whatever format the file was stored in, so BMP, JPEG and PNG
                            // are all read the same way.
                            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(
                                    new System.Drawing.Rectangle(0, 0, width, height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                    System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                            // The buffer holds width * height * 4 bytes and is copied in one call.
                            // UnlockBits comes right after the copy; no later step touches
                            // bmpData.
                            byte[] rgbValues = new byte[width * height * BYTE_PER_PIXCEL];
                            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, rgbValues, 0, rgbValues.Length);
                            bmp.UnlockBits(bmpData);

                            byte[] graphData;
                            // Error diffusion passes full colour to DitheringTool, which returns
                            // the packed bits itself. Any other Dithering value takes the fixed
                            // threshold path.
                            if (dithering == Dithering.DITHERING_ERRORDIFFUSION)
                            {
                                int blue, green, red;
                                for (int i = 0; i < intGray.Length; i++)
                                {
                                    // The three channels are packed into one 0xRRGGBB int. For
                                    // example, red 0x12, green 0x34 and blue 0x56 give 0x123456.
                                    blue = rgbValues[i * BYTE_PER_PIXCEL] & 0xff;
                                    green = (rgbValues[i * BYTE_PER_PIXCEL + 1] << 8) & 0xff00;
                                    red = (rgbValues[i * BYTE_PER_PIXCEL + 2] << 16) & 0xff0000;
                                    intGray[i] = red + blue + green;
                                }
                                // The tool gets the dimensions and the packed colours, and its
                                // result is sent as is.
                                DitheringTool tool = new DitheringTool(width, height, intGray);
                                graphData = tool.dither();
                            }
                            else
                            {
                                int blue, green, red;
                                for (int i = 0; i < intGray.Length; i++)
                                {
                                    blue = rgbValues[i * BYTE_PER_PIXCEL] & 0xff;
                                    green = rgbValues[i * BYTE_PER_PIXCEL + 1] & 0xff;
                                    red = rgbValues[i * BYTE_PER_PIXCEL + 2] & 0xff;
                                    // The channel average decides each pixel. For example, (100 +
                                    // 150 + 120) / 3 = 123 is below 128 and gives 0, while (200 +
                                    // 200 + 200) / 3 = 200 gives 255.
                                    if (((red + blue + green) / 3) < 128)
                                    {
                                        intGray[i] = 0;
                                    }
                                    else
                                    {
                                        intGray[i] = 255;
                                    }
                                }
                                // The output holds WidthByte bytes for each of the height rows.
                                // Rows are appended top first, and byteListIndex advances by each
                                // row's length.
                                byte[] byteList = new byte[WidthByte * mHeightByte];
                                int byteListIndex = 0;
                                for (int j = 0; j < mHeightByte; j++)
                                {
                                    byte[] rowByte = DitheringTool.createRowBitData(intGray, width, j);
                                    Array.Copy(rowByte, 0, byteList, byteListIndex, rowByte.Length);
                                    byteListIndex += rowByte.Length;
                                }
                                graphData = byteList;

                            }

                            // The command carries regNum, the unpadded width and height, and the
                            // bit data. It is written with the user-settable mWriteTimeout.
                            byte[] cmd = mPrinter.createRegisterLogoCmd(regNum, width, height, graphData);
                            write(cmd, 0, mWriteTimeout, true);

                            Logging.i(TAG, clientAddress, "Register logo " + regNum);
                        }
                        else
                        {
                            String errMes = "File type not support. ";
                            Logging.e(PrinterManager.TAG, clientAddress,
                                          errMes);
                            throw new PrinterException(ErrorCode.ERR_FILE_INVALID, errMes);
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // Running out of memory while the image is decoded or the arrays are
                        // allocated is reported as ERR_WORKAREA_NO_MEMORY. A PrinterException
                        // thrown in this block is not caught here and passes to the outer handler.
                        throw new PrinterException(ErrorCode.ERR_WORKAREA_NO_MEMORY,
                                "Specified memory size is insufficient.");
                    }
                }
                else
                {
                    String errMes = "File type not support!";
                    Logging.e(PrinterManager.TAG, clientAddress, errMes);
                    throw new PrinterException(ErrorCode.ERR_FILE_INVALID, errMes);
                }

                Logging.i(TAG, clientAddress, "-------------------- registerLogo() finished.");
            }
            catch (PrinterException e)
            {
                // A PrinterException, from this method or from a helper, is logged and rethrown
                // with throw so that its code and stack trace stay as they were.
                Logging.e(PrinterManager.TAG, "RegisterLogo(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                // Any other exception becomes ERR_ACCESS. Only its message is kept; the original
                // exception is not attached.
                Logging.e(PrinterManager.TAG, "RegisterLogo(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Removes the logo registered under regNum. It applies the same connection and range
        /// checks as RegisterLogo and sends no other data.
        /// </summary>
        public void DeleteLogo(int regNum)
        {
            try
            {
                Logging.i(PrinterManager.TAG, clientAddress, "deleteLogo() start --------------------");

                assertConnection(CHECK_OFFLINE);

                checkRange(regNum, PrinterBase.LOGO_IMAGE_REGNUM_MIN, PrinterBase.LOGO_IMAGE_REGNUM_MAX, "regNum is invalid: ");

                byte[] cmd = mPrinter.createDeleteLogoCmd(regNum);
                // Deletion is written with configWriteTimeout, not the mWriteTimeout that
                // SetWriteTimeout changes.
                write(cmd, 0, configWriteTimeout, true);

                Logging.i(TAG, clientAddress, "Delete logo " + regNum);

                Logging.i(TAG, clientAddress, "-------------------- deleteLogo() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "DeleteLogo(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "DeleteLogo(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Validates the structure of a CSS file and registers it under regNum along with its
        /// rule-block count and file length. The connection and capability checks come before the
        /// start log line, so a refused call logs no start line.
        /// </summary>
        public void RegisterStyleSheet(String filePath, int regNum)
        {
            try
            {
                assertConnection(CHECK_OFFLINE);

                // A printer without this capability fails with ERR_UNSUPPORTED_METHOD before
                // regNum or the file is looked at.
                if (mPrinter.REGISTER_STYLE_SHEET_CAPABILITY == false)
                {
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD,
                            "An unsupported method was specified.");
                }

                Logging.i(PrinterManager.TAG, clientAddress, "registerStyleSheet() start --------------------");

                checkRange(regNum, PrinterBase.STYLE_SHEET_REGNUM_MIN, PrinterBase.STYLE_SHEET_REGNUM_MAX, "regNum is invalid: ");

                String fileExtension = assertFileValidity(filePath);
                if (fileExtension == "css")
                {
                    // Only the file's byte length is taken from this FileInfo, and it is passed
                    // into the register command.
                    System.IO.FileInfo styleSize = new System.IO.FileInfo(filePath);

                    // RIGHT_LEFT_FLAG tracks brace depth: '{' adds -1 and '}' adds +1, so it is 0
                    // outside a block and -1 inside one. REGIST_STYLESHEET_NUM counts the opening
                    // braces.
                    char LEFTPATTERN = '{';
                    char RIGHTPATTERN = '}';
                    int LEFTFLAG = -1;
                    int RIGHTFLAG = 1;
                    int RIGHT_LEFT_FLAG = 0;
                    int REGIST_STYLESHEET_NUM = 0;

                    System.IO.StreamReader binaryReader = null;
                    try
                    {
                        binaryReader = new System.IO.StreamReader(filePath, System.Text.Encoding.Default);
                        String line;
                        while ((line = binaryReader.ReadLine()) != null)
                        {
                            char[] chartmp = line.ToCharArray();

                            foreach (char element in chartmp)
                            {
                                // Any character above 127 anywhere in the file makes it invalid,
                                // including characters inside comments or strings.
                                if (element > 127)
                                {
                                    throw new System.IO.IOException("css file structure is invalid!!");
                                }
                                else if (element == LEFTPATTERN)
                                {
                                    // Each '{' counts as one block. A second '{' before the
                                    // matching '}' drives the depth to -2, below LEFTFLAG, and is
                                    // rejected, so blocks cannot nest. For example, "a{x}b{y}"
                                    // yields 2 blocks and ends at depth 0.
                                    REGIST_STYLESHEET_NUM++;
                                    RIGHT_LEFT_FLAG += LEFTFLAG;
                                    // check from "{" to "}" error.
                                    // like "{" "{" or "}" "}"
                                    if (RIGHT_LEFT_FLAG < LEFTFLAG)
                                    {
                                        throw new System.IO.IOException("css file structure is invalid!!");
                                    }
                                    else if (REGIST_STYLESHEET_NUM > 64)
                                    {
                                        // A 65th opening brace fails, so at most 64 blocks can be
                                        // registered.
                                        throw new System.IO.IOException("{} pattern number is larger than "
                                                + 64 + "!");
                                    }
                                }
                                else if (element == RIGHTPATTERN)
                                {
                                    // A '}' must bring the depth back to exactly 0. A '}' seen
                                    // outside a block gives +1 and is rejected.
                                    RIGHT_LEFT_FLAG += RIGHTFLAG;
                                    if (RIGHT_LEFT_FLAG != 0)
                                    {
                                        throw new System.IO.IOException(
                                                        "css file structure is invalid!");
                                    }
                                }
                            }
                        }

                        // The depth is checked again after the last line, because a final '{' with
                        // no closing brace is not caught inside the loop.
                        if (RIGHT_LEFT_FLAG != 0)
                        {
                            throw new System.IO.IOException("css file structure is invalid!");
                        }

                        // A file with no braces at all is rejected, even if it contains text.
                        if (REGIST_STYLESHEET_NUM == 0)
                        {
                            throw new System.IO.IOException("Can not find {} pattern!");
                        }

                        // The command is built from the path, so the file is read again when the
                        // command is created. The block count and the byte length from FileInfo
                        // travel with it.
                        byte[] cmd = mPrinter.createRegisterStyleSheetCmd(filePath, regNum, REGIST_STYLESHEET_NUM, styleSize.Length);
                        write(cmd, 0, mWriteTimeout, true);

                        Logging.i(TAG, clientAddress, "Register style sheet " + regNum);
                    }
                    catch (System.IO.IOException e)
                    {
                        // Read errors and the structure errors thrown above are both IOExceptions,
                        // and both are reported as ERR_FILE_INVALID with the message prefixed.
                        String exmes = "invalid file: " + e.Message;
                        Logging.e(PrinterManager.TAG, clientAddress, exmes);
                        throw new PrinterException(ErrorCode.ERR_FILE_INVALID, exmes);
                    }
                    finally
                    {
                        // The reader is closed on every path, including after a structure error
                        // thrown mid-file.
                        if (binaryReader != null)
                        {
                            binaryReader.Close();
                            binaryReader.Dispose();
                            binaryReader = null;
                        }
                    }
                }
                else
                {
                    String mes = "File type not support!";
                    Logging.e(PrinterManager.TAG, clientAddress, mes);
                    throw new PrinterException(ErrorCode.ERR_FILE_INVALID, mes);
                }

                Logging.i(TAG, clientAddress, "-------------------- registerStyleSheet() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "RegisterStyleSheet(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "RegisterStyleSheet(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Removes the style sheet registered under regNum. The capability check and the regNum
        /// range are the same as in RegisterStyleSheet, and the command is written with
        /// configWriteTimeout.
        /// </summary>
        public void DeleteStyleSheet(int regNum)
        {
            try
            {
                assertConnection(CHECK_OFFLINE);

                if (mPrinter.REGISTER_STYLE_SHEET_CAPABILITY == false)
                {
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD,
                            "An unsupported method was specified.");
                }

                Logging.i(PrinterManager.TAG, clientAddress,
                        "deleteStyleSheet() start --------------------");

                checkRange(regNum, PrinterBase.STYLE_SHEET_REGNUM_MIN, PrinterBase.STYLE_SHEET_REGNUM_MAX, "regNum is invalid: ");

                byte[] cmd = mPrinter.createDeleteStyleSheetCmd(regNum);
                write(cmd, 0, configWriteTimeout, true);

                Logging.i(TAG, clientAddress, "Delete style sheet " + regNum);
                Logging.i(TAG, clientAddress, "-------------------- deleteStyleSheet() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "DeleteStyleSheet(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "DeleteStyleSheet(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Resets the printer through the transporter rather than by writing a command.
        /// </summary>
        public void Reset()
        {
            // USB interfaces are refused before the try block, so this error is logged once here
            // and is not logged again or wrapped by the handlers below.
            if (CurrentInterface == PrinterInterface.PRN_IF_USB)
            {
                String errMes = "Printerinterface is not support!!";
                Logging.e(PrinterManager.TAG, clientAddress, errMes);
                throw new PrinterException(ErrorCode.ERR_INIT_FAILED, errMes);
            }

            try
            {
                Logging.i(PrinterManager.TAG, clientAddress, "reset() start --------------------");

                assertConnection(CHECK_OFFLINE);

                try
                {
                    // The current response timeout is applied to the transporter right before the
                    // reset, so a value set by SetResponseTimeout takes effect here.
                    transporter.setResponseTimeout(mResponseTimeout);
                    transporter.reset();
                }
                catch (System.IO.IOException e)
                {
                    // An I/O failure maps to ERR_WRITE_FAULT and a timeout maps to ERR_TIMEOUT.
                    // The message holds the whole exception text, not just its Message.
                    String exmes = "Failed to reset: " + e;
                    Logging.e(PrinterManager.TAG, clientAddress, exmes + getClassLine(e));
                    throw new PrinterException(ErrorCode.ERR_WRITE_FAULT, exmes);
                }
                catch (System.TimeoutException e)
                {
                    String exmes = "Failed to reset: " + e;
                    Logging.e(PrinterManager.TAG, clientAddress, exmes + getClassLine(e));
                    throw new PrinterException(ErrorCode.ERR_TIMEOUT, exmes);
                }

                Logging.i(PrinterManager.TAG, clientAddress, "-------------------- reset() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "Reset(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "Reset(), ", "Exception :" + e.ToString());

                // Unlike the other methods, unexpected exceptions here become ERR_CLOSE_FAIL
                // rather than ERR_ACCESS.
                throw new PrinterException(ErrorCode.ERR_CLOSE_FAIL, e.Message);
            }
        }

        /// <summary>
        /// Validates and applies the logging level and the file size. Because the level is applied
        /// before the size, a failure while applying the size leaves the new level in place.
        /// </summary>
        public void SetLog(int logLevel, LogFileSize logFileSize)
        {
            try
            {
                Logging.i(PrinterManager.TAG, clientAddress, "setLog() start --------------------");

                // logLevel is checked against the bounds 0 and 3.
                checkRange(logLevel, 0, 3, "logLevel is invalid: ");
                checkNull(logFileSize, ErrorCode.ERR_PARAM, "logFileSize is empty!");
                // Only the four listed sizes are accepted; any other enum value, including an
                // undefined cast integer, is rejected with ERR_PARAM.
                if (logFileSize != LogFileSize.LOG_FILE_SIZE_1MB && logFileSize != LogFileSize.LOG_FILE_SIZE_5MB
                        && logFileSize != LogFileSize.LOG_FILE_SIZE_10MB
                        && logFileSize != LogFileSize.LOG_FILE_SIZE_50MB)
                {
                    String mes = "logFileSize is invalid: " + logFileSize;
                    Logging.e(TAG, clientAddress, mes);
                    throw new PrinterException(ErrorCode.ERR_PARAM, mes);
                }

                Logging.setupLogLevel(logLevel);
                Logging.setupLogFileSize(logFileSize);

                Logging.i(TAG, clientAddress, "-------------------- setLog() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SetLog(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SetLog(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Exposes the base class's isOpened flag read-only; nothing in this file sets it.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return base.isOpened;
            }
        }

        /// <summary>
        /// Validates a code page and stores it in codePage. No command is sent here.
        /// </summary>
        public void SelectCharacterSet(CharacterSet charSet)
        {
            try
            {
                checkNull(charSet, ErrorCode.ERR_PARAM, "charSet is empty!");

                // Only the 18 code pages listed are accepted. Any other value, including an
                // undefined cast integer, ends in the default branch with ERR_PARAM.
                switch (charSet)
                {
                    case CharacterSet.CODEPAGE_437:         // cp437
                    case CharacterSet.CODEPAGE_KATAKANA:    // cp932
                    case CharacterSet.CODEPAGE_850:         // cp850
                    case CharacterSet.CODEPAGE_860:         // cp860
                    case CharacterSet.CODEPAGE_863:         // cp863
                    case CharacterSet.CODEPAGE_865:         // cp865
                    case CharacterSet.CODEPAGE_857:         // cp857
                    case CharacterSet.CODEPAGE_737:         // cp737
                    case CharacterSet.CODEPAGE_1252:        // cp1252
                    case CharacterSet.CODEPAGE_866:         // cp866
                    case CharacterSet.CODEPAGE_852:         // cp852
                    case CharacterSet.CODEPAGE_858:         // cp858
                    case CharacterSet.CODEPAGE_855:         // cp855
                    case CharacterSet.CODEPAGE_864:         // cp864
                    case CharacterSet.CODEPAGE_1250:        // cp1250
                    case CharacterSet.CODEPAGE_1251:        // cp1251
                    case CharacterSet.CODEPAGE_1253:        // cp1253
                    case CharacterSet.CODEPAGE_1254:        // cp1254
                        break;
                    default:
                        String mes = "charSet is invalid: " + charSet;
                        Logging.e(PrinterManager.TAG, clientAddress, mes);
                        throw new PrinterException(ErrorCode.ERR_PARAM, mes);
                }

                // The selection is stored after the encoding check below, so if code page 932 is
                // unavailable the method throws and codePage keeps the set chosen before.
                if (charSet == CharacterSet.CODEPAGE_KATAKANA)
                {
                    try
                    {
                        System.Text.Encoding.GetEncoding(932);
                    }
                    catch (Exception e)
                    {
                        Logging.i(TAG, clientAddress, "SelectCharacterSet() : Exception=" + e);
                        throw new PrinterException(ErrorCode.ERR_ENCODE_FAILED, e.Message);
                    }
                }

                // On every successful call the new set replaces the previous one; on any exception
                // above, codePage is left unchanged.
                this.codePage = charSet;
                Logging.i(TAG, clientAddress, "Select char set " + charSet);
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SelectCharacterSet(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SelectCharacterSet(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Returns the last set stored by SelectCharacterSet, or the field's initial value if it
        /// was never called.
        /// </summary>
        public CharacterSet GetCharacterSet()
        {
            return this.codePage;
        }

        /// <summary>
        /// Validates a country character set against the 14 values listed and stores it in
        /// internationalCharacter without contacting the printer.
        /// </summary>
        public void SelectInternationalCharacterSet(InternationalCharacterSet intCharSet)
        {
            try
            {
                checkNull(intCharSet, ErrorCode.ERR_PARAM, "Country is empty!");

                switch (intCharSet)
                {
                    case InternationalCharacterSet.INT_CHAR_SET_USA:
                    case InternationalCharacterSet.INT_CHAR_SET_FRANCE:
                    case InternationalCharacterSet.INT_CHAR_SET_GERMANY:
                    case InternationalCharacterSet.INT_CHAR_SET_UNITED_KINGDOM:
                    case InternationalCharacterSet.INT_CHAR_SET_DENMARK_1:
                    case InternationalCharacterSet.INT_CHAR_SET_SWEDEN:
                    case InternationalCharacterSet.INT_CHAR_SET_ITALY:
                    case InternationalCharacterSet.INT_CHAR_SET_SPAIN_1:
                    case InternationalCharacterSet.INT_CHAR_SET_JAPAN:
                    case InternationalCharacterSet.INT_CHAR_SET_NORWAY:
                    case InternationalCharacterSet.INT_CHAR_SET_DENMARK_2:
                    case InternationalCharacterSet.INT_CHAR_SET_SPAIN_2:
                    case InternationalCharacterSet.INT_CHAR_SET_LATIN_AMERICA:
                    case InternationalCharacterSet.INT_CHAR_SET_ARABIA:
                        break;
                    default:
                        String mes = "intCharSet is invalid: " + intCharSet;
                        Logging.e(PrinterManager.TAG, clientAddress, mes);
                        throw new PrinterException(ErrorCode.ERR_PARAM, mes);
                }

                // The field changes only after the value has passed the switch, so a rejected
                // value leaves the earlier setting in place.
                this.internationalCharacter = intCharSet;
                Logging.i(TAG, clientAddress, "Select international char set " + intCharSet);
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SelectInternationalCharacterSet(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SelectInternationalCharacterSet(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        public InternationalCharacterSet GetInternationalCharacterSet()
        {
            return this.internationalCharacter;
        }

        /// <summary>
        /// Out-of-range values are clamped to TIMEOUT_MINIMUM or TIMEOUT_MAXIMUM with a warning
        /// rather than rejected, so this call does not fail on its argument.
        /// </summary>
        public void SetWriteTimeout(int writeTimeout)
        {
            try
            {
                if (writeTimeout < TIMEOUT_MINIMUM)
                {
                    writeTimeout = TIMEOUT_MINIMUM;
                    Logging.w(TAG, clientAddress, "Write time out is smaller than TIMEOUT_MINIMUM. "
                            + "Set write timeout to minimum.");
                }
                else if (writeTimeout > TIMEOUT_MAXIMUM)
                {
                    writeTimeout = TIMEOUT_MAXIMUM;
                    Logging.w(TAG, clientAddress, "Write time out is larget than TIMEOUT_MAXIMUM. "
                            + "Set write timeout to maximum.");
                }
                Logging.i(TAG, clientAddress, "Set write timeout to " + writeTimeout);
                // mWriteTimeout is the timeout RegisterLogo and RegisterStyleSheet write with; the
                // delete methods use configWriteTimeout instead.
                this.mWriteTimeout = writeTimeout;
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SetWriteTimeout(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SetWriteTimeout(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        public int GetWriteTimeout()
        {
            return this.mWriteTimeout;
        }

        /// <summary>
        /// Clamps the value into the TIMEOUT_MINIMUM to TIMEOUT_MAXIMUM range in the same way as
        /// SetWriteTimeout.
        /// </summary>
        public void SetResponseTimeout(int respTimeout)
        {

            try
            {
                if (respTimeout < TIMEOUT_MINIMUM)
                {
                    respTimeout = TIMEOUT_MINIMUM;
                    Logging.w(TAG, clientAddress, "Response time out is smaller than TIMEOUT_MINIMUM. "
                            + "Set response timeout to minimum.");
                }
                else if (respTimeout > TIMEOUT_MAXIMUM)
                {
                    respTimeout = TIMEOUT_MAXIMUM;
                    Logging.w(TAG, clientAddress, "Response time out is larget than TIMEOUT_MAXIMUM. "
                            + "Set response timeout to maximum.");
                }

                Logging.i(TAG, clientAddress, "Set response timeout to " + respTimeout);

                // Reset passes this value to the transporter before resetting.
                this.mResponseTimeout = respTimeout;
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SetResponseTimeout(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SetResponseTimeout(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        public int GetResponseTimeout()
        {
            return this.mResponseTimeout;
        }

        /// <summary>
        /// Clamps the connect timeout into the same TIMEOUT_MINIMUM to TIMEOUT_MAXIMUM range used
        /// for the write and response timeouts, logging a warning when it adjusts the value.
        /// </summary>
        public void SetConnectTimeout(int connectTimeout)
        {
            try
            {
                if (connectTimeout < TIMEOUT_MINIMUM)
                {
                    connectTimeout = TIMEOUT_MINIMUM;
                    Logging.w(TAG, clientAddress, "Connect time out is smaller than TIMEOUT_MINIMUM. "
                            + "Set connect timeout to minimum.");
                }
                else if (connectTimeout > TIMEOUT_MAXIMUM)
                {
                    connectTimeout = TIMEOUT_MAXIMUM;
                    Logging.w(TAG, clientAddress, "Connect time out is larget than TIMEOUT_MAXIMUM. "
                            + "Set Connect timeout to maximum.");
                }
                Logging.i(TAG, clientAddress, "Set Connect timeout to " + connectTimeout);

                this.mConnectTimeout = connectTimeout;
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SetConnectTimeout(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SetConnectTimeout(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Clamps the buffer size between MIN_WRITE_BUFFER_SIZE and MAX_WRITE_BUFFER_SIZE. A value
        /// below the minimum is raised to it with a warning, not refused.
        /// </summary>
        public void SetWriteBufferSize(int writeBufferSizeByte)
        {
            try
            {
                if (writeBufferSizeByte < MIN_WRITE_BUFFER_SIZE)
                {
                    writeBufferSizeByte = MIN_WRITE_BUFFER_SIZE;
                    Logging.w(TAG, clientAddress, "Write buffer size is smaller than MIN_WRITE_BUFFER_SIZE. "
                            + "Set write buffer size to minimum.");
                }
                else if (writeBufferSizeByte > MAX_WRITE_BUFFER_SIZE)
                {
                    writeBufferSizeByte = MAX_WRITE_BUFFER_SIZE;
                    Logging.w(TAG, clientAddress, "Write buffer size is larget than MAX_WRITE_BUFFER_SIZE. "
                            + "Set write buffer size to maximum.");
                }

                Logging.i(TAG, clientAddress, "Set write buffer size to " + writeBufferSizeByte);

                // Only the clamped value is stored, so mWriteBufferSize always lies within the two
                // bounds after this call.
                this.mWriteBufferSize = writeBufferSizeByte;
            }
            catch (PrinterException e)
            {
                Logging.e(PrinterManager.TAG, "SetWriteBufferSize(), ", "PrinterException :" + e.ToString());

                throw;
            }
            catch (Exception e)
            {
                Logging.e(PrinterManager.TAG, "SetWriteBufferSize(), ", "Exception :" + e.ToString());

                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

    }
}
