/*
 * Adds printer information queries, paper feeds, logo printing, and 1D and 2D barcode printing to
 * PrinterManager. Every public method follows the same pattern: log the start, call
 * assertConnection, validate the arguments, build a command (through mPrinter or a helper type),
 * then write it out. A PrinterException is rethrown unchanged, and any other exception is wrapped
 * as ERR_ACCESS. The three information queries share handlePrinterInformationSending, which for
 * GET_NV_MEM_KEYCODE_LIST gathers several response blocks into one buffer. The string overloads of
 * PrintBarcode and Print2Dcode encode the text with Encoding.Default and pass the bytes to their
 * byte[] overloads.
 */
using mobileprinter;
using mobileprinter.Mobileprinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;
using System;
using System.Text;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    public partial class PrinterManager : AbstractManager
    {
        /// <summary>
        /// Returns the decoded raw response for any information kind. The connection check runs
        /// first, then the null and range checks on prnInfo, then checkMonitoring, and only then is
        /// a command sent. _PrinterInformation.handleHexCodeResponse turns the raw bytes into the
        /// result, which may be null.
        /// </summary>
        public byte[] GetPrinterInformation(PrinterInformation prnInfo)
        {
            try
            {
                Logging.i(TAG, clientAddress, "getPrinterInformation() start --------------------");
                Logging.i(TAG, clientAddress, "prnInfo = " + prnInfo);

                assertConnection(CHECK_OFFLINE);

                checkNull(prnInfo, ErrorCode.ERR_PARAM, "PrinterInformation is empty!");
                checkRangePrinterInformation(prnInfo);
                checkMonitoring();

                byte[] respRawBytes = handlePrinterInformationSending(prnInfo);
                byte[] respBytes = _PrinterInformation.handleHexCodeResponse(respRawBytes);

                // A null result is passed to the caller as is. Without this guard, reading
                // respBytes.Length would throw and the caller would get an ERR_ACCESS instead.
                if (respBytes == null)
                {
                    Logging.i(TAG, clientAddress, "Got Byte array response: null");
                }
                else
                {
                    Logging.i(TAG, clientAddress, "Got Byte array response: " + Logging.getByteArrayString(respBytes, respBytes.Length));
                }

                Logging.i(TAG, clientAddress, "-------------------- getPrinterInformation() finished.");

                return respBytes;
            }
            catch (PrinterException ex)
            {
                // `throw;` keeps the original PrinterException and its stack trace. The catch
                // below keeps only the message of other exceptions and reports them as ERR_ACCESS.
                Logging.e(TAG, "GetPrinterInformation(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "GetPrinterInformation(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Same path as GetPrinterInformation, but the reply is parsed into an int by
        /// _PrinterInformation.handleNumberResponse.
        /// </summary>
        public int GetPrinterInformationNumber(PrinterInformation prnInfo)
        {
            try
            {
                Logging.i(TAG, clientAddress, "getPrinterInformationNumber() start --------------------");

                assertConnection(CHECK_OFFLINE);

                checkNull(prnInfo, ErrorCode.ERR_PARAM, "PrinterInformation is empty!");
                checkRangePrinterInformation(prnInfo);
                checkMonitoring();

                _PrinterInformation _prnInfo = new _PrinterInformation(prnInfo);

                // An information kind without a numeric form is rejected with ERR_PARAM before
                // anything is written, so the printer never sees the request. The wrapper here is
                // only used for this check; the sending path builds its own.
                if (!_prnInfo.hasNumber())
                {
                    string errMsg = "PrinterInformation is invalid!";
                    Logging.e(TAG, clientAddress, errMsg);
                    throw new PrinterException(ErrorCode.ERR_PARAM, errMsg);
                }

                byte[] respRawBytes = handlePrinterInformationSending(prnInfo);
                int respNum = _PrinterInformation.handleNumberResponse(respRawBytes);
                Logging.i(TAG, clientAddress, "Got number response: " + respNum);
                Logging.i(TAG, clientAddress, "-------------------- getPrinterInformationNumber() finished.");

                return respNum;
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "GetPrinterInformationNumber(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "GetPrinterInformationNumber(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// String counterpart of GetPrinterInformationNumber. Kinds for which hasString is false
        /// are rejected before sending, and the reply is parsed by
        /// _PrinterInformation.handleStringResponse.
        /// </summary>
        public string GetPrinterInformationString(PrinterInformation prnInfo)
        {
            try
            {
                Logging.i(TAG, clientAddress, "getPrinterInformationString() start --------------------");

                assertConnection(CHECK_OFFLINE);

                checkNull(prnInfo, ErrorCode.ERR_PARAM, "PrinterInformation is empty!");
                checkRangePrinterInformation(prnInfo);
                checkMonitoring();

                _PrinterInformation _prnInfo = new _PrinterInformation(prnInfo);

                if (!_prnInfo.hasString())
                {
                    string errMsg = "PrinterInformation is invalid!";
                    Logging.e(TAG, clientAddress, errMsg);
                    throw new PrinterException(ErrorCode.ERR_PARAM, errMsg);
                }

                byte[] respRawBytes = handlePrinterInformationSending(prnInfo);
                string respStr = _PrinterInformation.handleStringResponse(respRawBytes);
                Logging.i(TAG, clientAddress, "Got string response: " + respStr);
                Logging.i(TAG, clientAddress, "-------------------- getPrinterInformationString() finished.");

                return respStr;
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "GetPrinterInformationString(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "GetPrinterInformationString(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Both nested catches pass a PrinterException through unchanged. Only the outer one turns
        /// any other exception thrown by the send or receive into ERR_ACCESS.
        /// </summary>
        private byte[] handlePrinterInformationSending(PrinterInformation prnInfo)
        {
            try
            {
                try
                {
                    byte[] recvRawBuff = _handlePrinterInformationSending(prnInfo);

                    return recvRawBuff;
                }
                catch (PrinterException)
                {
                    throw;
                }
            }
            catch (PrinterException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Builds the command for prnInfo and waits for one reply with WriteAndWaitResponse, using
        /// 1024 as its size argument. For GET_NV_MEM_KEYCODE_LIST the reply can come in several
        /// blocks. Byte 1 of each block is a marker, and while it equals 65 another block follows.
        /// Other information kinds return the first reply untouched.
        /// </summary>
        private byte[] _handlePrinterInformationSending(PrinterInformation prnInfo)
        {
            _PrinterInformation printerInformation = new _PrinterInformation(prnInfo);
            byte[] cmdBuff = printerInformation.getCommand();

            byte[] recvRawBuff = WriteAndWaitResponse(cmdBuff, 1024, true, false);

            if (prnInfo == PrinterInformation.GET_NV_MEM_KEYCODE_LIST)
            {
                // At least 3 bytes are required because the marker is read from index 1 and
                // removeRespContinue leaves shorter arrays unchanged.
                if (recvRawBuff.Length < 3)
                {
                    string err_msg = "Can not get PrinterInformation!";
                    Logging.e(TAG, clientAddress, err_msg);
                    throw new PrinterException(ErrorCode.ERR_ACCESS, err_msg);
                }

                // The marker must be read before removeRespContinue, because that call deletes
                // byte 1.
                byte continuationMarker = recvRawBuff[1];

                recvRawBuff = removeRespContinue(recvRawBuff);

                bool continueFlag = true;
                // Each round sends the single byte 6 and reads the next block, with 128 as the
                // size argument. The round then appends the block to the collected data. The loop
                // ends when a block's marker is not 65, or as a failure when a block is short or
                // an exception occurs.
                while (continuationMarker == 65)
                {
                    // Snapshot of the data collected so far, because recvRawBuff is replaced by
                    // the joined array below.
                    byte[] tmpArray = new byte[recvRawBuff.Length];
                    Array.Copy(recvRawBuff, 0, tmpArray, 0, recvRawBuff.Length);

                    try
                    {
                        byte[] oneByteArray = new byte[] { 6 };

                        byte[] nextArray = WriteAndWaitResponse(oneByteArray, 128, true, false);

                        // A block shorter than 3 bytes has no usable marker, so the transfer is
                        // treated as failed and cancelled.
                        if (nextArray.Length < 3)
                        {
                            continueFlag = false;
                            break;
                        }

                        // The marker of this block decides whether the loop asks for another one.
                        continuationMarker = nextArray[1];

                        nextArray = removeRespContinue(nextArray);

                        // Join the blocks: the last byte of the collected data and the first byte
                        // of the new block are dropped. With 6 bytes collected and a 5-byte block
                        // after removeRespContinue, the result is 6 + 5 - 2 = 9 bytes.
                        recvRawBuff = new byte[tmpArray.Length + nextArray.Length - 2];
                        Array.Copy(tmpArray, 0, recvRawBuff, 0, tmpArray.Length - 1);
                        Array.Copy(nextArray, 1, recvRawBuff, tmpArray.Length - 1, nextArray.Length - 1);
                    }
                    catch (Exception)
                    {
                        // Any exception inside a round, including a timeout thrown by
                        // WriteAndWaitResponse, ends the transfer the same way as a short block
                        // does.
                        continueFlag = false;
                        break;
                    }
                }
                // After the last block, the byte 6 is sent once more with write, which does not
                // wait for a reply.
                if (continueFlag)
                {
                    byte[] byteArray4Continue = new byte[] { 6 };

                    write(byteArray4Continue, 0, mWriteTimeout, true);
                }
                else
                {
                    // The partial data read so far is not returned: the caller gets the error.
                    string err_msg = "Fail to get PrinterInformation and Canceled!";
                    Logging.e(TAG, clientAddress, err_msg);

                    // On failure the CAN command byte is written before the exception, so the
                    // printer stops the transfer.
                    byte[] byteArray4Cancel = new byte[] { (byte)ALVIRIO_CMD.CAN };

                    write(byteArray4Cancel, 0, mWriteTimeout, true);
                    throw new PrinterException(ErrorCode.ERR_ACCESS, err_msg);
                }
                recvRawBuff = Arrays.copyOfRange(recvRawBuff, 0, recvRawBuff.Length);
            }

            return recvRawBuff;
        }

        /// <summary>
        /// Removes the marker byte at index 1 and keeps byte 0 and everything from index 2 on. For
        /// example, {a, m, b, c} becomes {a, b, c}. Arrays shorter than 3 bytes are returned as the
        /// same instance, unchanged.
        /// </summary>
        private byte[] removeRespContinue(byte[] data)
        {
            if (data.Length < 3) return data;

            byte[] new_data = new byte[data.Length - 1];
            new_data[0] = data[0];
            Array.Copy(data, 2, new_data, 1, data.Length - 2);

            return new_data;
        }
        /// <summary>
        /// Uses CHECK_ALL rather than CHECK_OFFLINE. lines must lie within
        /// FEED_LINE_MIN..FEED_LINE_MAX and is cast to byte for createPaperFeedCmd. The command is
        /// written with configWriteTimeout and no reply is read.
        /// </summary>
        public void FeedLine(int lines)
        {
            try
            {
                Logging.i(TAG, clientAddress, "feedLine() start --------------------");

                assertConnection(CHECK_ALL);

                checkRange(lines, PrinterBase.FEED_LINE_MIN, PrinterBase.FEED_LINE_MAX, "lines is invalid! lines: ");
                Logging.i(TAG, clientAddress, "lines = " + lines);

                byte[] sendData = mPrinter.createPaperFeedCmd((byte)lines);

                write(sendData, 0, configWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- feedLine() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "FeedLine(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "FeedLine(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }

        }
        /// <summary>
        /// dotlines is range-checked, then the sign chooses the command. A positive value feeds
        /// forward through createPaperFeedCmd. Zero and negative values go to
        /// createReverseDirectionPaperFeedCmd with the value unchanged, so -10 is passed as -10 and
        /// not as 10.
        /// </summary>
        public void FeedDotLine(int dotlines)
        {
            try
            {
                Logging.i(TAG, clientAddress, "feedDotLine() start --------------------");

                assertConnection(CHECK_ALL);

                checkRange(dotlines, PrinterBase.FEED_LINE_DOT_MIN, PrinterBase.FEED_LINE_DOT_MAX, "dotlines is invalid! dotlines: ");
                Logging.i(TAG, clientAddress, "dotlines = " + dotlines);

                if (dotlines > 0)
                {
                    byte[] sendData = mPrinter.createPaperFeedCmd(dotlines);
                    write(sendData, 0, configWriteTimeout, false);
                }
                else
                {
                    byte[] sendData = mPrinter.createReverseDirectionPaperFeedCmd(dotlines);
                    write(sendData, 0, configWriteTimeout, false);
                }
                Logging.i(TAG, clientAddress, "-------------------- feedDotLine() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "FeedDotLine(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "FeedDotLine(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }

        }
        /// <summary>
        /// Takes no arguments and does no validation beyond the connection check.
        /// createPaperFeedToCutPositionCmd always receives the fixed values 65 and 0.
        /// </summary>
        public void FeedCutPosition()
        {
            try
            {
                Logging.i(TAG, clientAddress, "feedCutPosition() start --------------------");

                assertConnection(CHECK_ALL);

                write(mPrinter.createPaperFeedToCutPositionCmd(65, 0),
                      0, configWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- feedCutPosition() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "FeedCutPosition(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "FeedCutPosition(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// The capability flag is checked before the start log line. On a printer without
        /// FEED_MARK_POSITION the ERR_UNSUPPORTED_METHOD exception is therefore thrown with no
        /// start entry, and the PrinterException catch below rethrows it unchanged. The range check
        /// only runs on supported printers.
        /// </summary>
        public void FeedMarkPosition(int dotLines)
        {
            try
            {
                assertConnection(CHECK_ALL);

                if (!mPrinter.FEED_MARK_POSITION)
                {
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD, "An unsupported method was specified.");
                }

                Logging.i(TAG, clientAddress, "feedMarkPosition() start --------------------");

                checkRange(dotLines, PrinterBase.MARK_POSITION_FEED_MIN, PrinterBase.MARK_POSITION_FEED_MAX, "dotLines is invalid: ");

                byte[] sendData = mPrinter.createHeadOfMarkPaperCmd(dotLines);

                write(sendData, 0, configWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- feedMarkPosition() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "FeedMarkPosition(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "FeedMarkPosition(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }

        }

        /// <summary>
        /// regNum must lie within LOGO_IMAGE_REGNUM_MIN..LOGO_IMAGE_REGNUM_MAX. The printer builds
        /// the logo command, which is written with configWriteTimeout.
        /// </summary>
        public void PrintLogo(int regNum)
        {
            try
            {
                Logging.i(TAG, clientAddress, "printLogo() start --------------------");

                assertConnection(CHECK_ALL);

                checkRange(regNum, PrinterBase.LOGO_IMAGE_REGNUM_MIN, PrinterBase.LOGO_IMAGE_REGNUM_MAX, "regNum is invalid: ");

                byte[] sendData = mPrinter.createPrintLogoCmd(regNum);

                write(sendData, 0, configWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- printLogo() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "PrintLogo(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "PrintLogo(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }
        /// <summary>
        /// Encodes text with Encoding.Default and delegates to the byte[] overload, which repeats
        /// the connection check and writes its own start and finish log lines inside these. A null
        /// text makes GetBytes throw ArgumentNullException, which reaches the caller as ERR_ACCESS,
        /// not ERR_PARAM.
        /// </summary>
        public void PrintBarcode(TypeBarcode type, string text, ModuleWidthBarcode moduleWidth, int moduleHeight, HriPositionBarcode hri, NwRatioBarcode nwRatio)
        {
            try
            {
                Logging.i(TAG, clientAddress, "printBarcode()(text) start --------------------");

                assertConnection(CHECK_ALL);

                PrintBarcode(type, Encoding.Default.GetBytes(text), moduleWidth, moduleHeight, hri, nwRatio);

                Logging.i(TAG, clientAddress, "-------------------- printBarcode()(text) finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "PrintBarcode(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "PrintBarcode(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Validation runs in a fixed order. First the null checks and enum ranges: type 0-14,
        /// moduleWidth 2-6, hri 0-6, nwRatio 0-2. Then moduleHeight, then the content check, then
        /// the length check. The first failure is thrown. The _TypeBarcode helper is built from
        /// type and moduleWidth before any of these checks and supplies the height limits and the
        /// data and size rules.
        /// </summary>
        public void PrintBarcode(TypeBarcode type, byte[] binary, ModuleWidthBarcode moduleWidth, int moduleHeight, HriPositionBarcode hri, NwRatioBarcode nwRatio)
        {
            try
            {
                Logging.i(TAG, clientAddress, "printBarcode() start --------------------");

                assertConnection(CHECK_ALL);

                _TypeBarcode _type = new _TypeBarcode(type, moduleWidth);

                try
                {
                    checkNull(type, ErrorCode.ERR_PARAM, "type is empty!");
                    checkNullOrEmpty(binary, ErrorCode.ERR_PARAM, "binary is empty!");
                    checkNull(moduleWidth, ErrorCode.ERR_PARAM, "moduleWidth is empty!");
                    checkNull(hri, ErrorCode.ERR_PARAM, "hri is empty!");
                    checkNull(nwRatio, ErrorCode.ERR_PARAM, "nwRatio is empty!");
                    checkRange((int)type, 0, 14, "type is invalid: " + type);
                    checkRange((int)moduleWidth, 2, 6, "moduleWidth is invalid: " + moduleWidth);
                    checkRange((int)hri, 0, 6, "hri is invalid: " + hri);
                    checkRange((int)nwRatio, 0, 2, "nwRatio is invalid: " + nwRatio);

                    // A moduleHeight of 0 means "use PrinterBase.BARCODE_MODULE_HEIGHT_DEFAULT".
                    // Any other value must fall within the per-type minimum and maximum, including
                    // negative values, which are checked against the minimum.
                    if (moduleHeight == 0)
                    {
                        moduleHeight = PrinterBase.BARCODE_MODULE_HEIGHT_DEFAULT;
                        Logging.i(TAG, clientAddress, "Set moduleHeight to init value : " + moduleHeight);
                    }
                    else if (moduleHeight < _type.getModuleHeightMin() || moduleHeight > _type.getModuleHeightMax())
                    {
                        throw new PrinterException(ErrorCode.ERR_PARAM, "moduleHeight is invalid: " + moduleHeight);
                    }

                    // Content is checked before length, so data that is both badly formed and the
                    // wrong size reports ERR_INVALID_DATA with an uppercase hex dump. For example,
                    // {0x41, 0x0A} gives "41 0A ".
                    if (!(_type.isDataValid(binary)))
                    {
                        StringBuilder binStrBuilder = new StringBuilder();
                        foreach (byte oneByte in binary)
                        {
                            binStrBuilder.Append(string.Format("{0:X2} ", oneByte));
                        }
                        throw new PrinterException(ErrorCode.ERR_INVALID_DATA, "binary is invalid: " + binStrBuilder.ToString());
                    }

                    if (!(_type.isSizeValid(binary)))
                    {
                        throw new PrinterException(ErrorCode.ERR_INVALID_DATA, "binary size is invalid: " + binary.Length);
                    }
                }
                catch (PrinterException ex)
                {
                    // Logs the failure with getClassLine before rethrowing, so the outer catch
                    // logs the same exception a second time.
                    Logging.e(TAG, clientAddress, ex.Message + getClassLine(ex));
                    throw;
                }

                // Lowercase hex dump used only in the parameter log line. For example, {0x31,
                // 0x32} gives "31 32 ".
                StringBuilder builder = new StringBuilder();
                foreach (byte oneByte in binary)
                {
                    builder.Append(string.Format("{0:x2} ", oneByte));
                }
                Logging.i(TAG, clientAddress, String.Format("Parameter: TypeBarcode = {0}, " +
                        "ModuleWidthBarcode = {1}, moduleHeight = {2}, HriPositionBarcode = {3}, " +
                        "NwRatioBarcode = {4}, binary = {5}", type.ToString(), moduleWidth.ToString(),
                        moduleHeight.ToString(), hri.ToString(), nwRatio.ToString(), builder.ToString()));

                byte[] sendData = mPrinter.createPrintBarcodeCmd(type, binary, moduleWidth, moduleHeight, hri, nwRatio, clientAddress);

                // Barcodes are written with mWriteTimeout, while feed and logo commands use
                // configWriteTimeout.
                write(sendData, 0, mWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- printBarcode() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "PrintBarcode(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "PrintBarcode(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Rejects a null or empty text before encoding it. For every type except QR code, each
        /// encoded byte must lie in 32..126, so a tab (9) or any byte above 126 is refused. QR code
        /// accepts any bytes.
        /// </summary>
        public void Print2Dcode(Type2Dcode type, string text, Mode2Dcode mode, ModuleSize2Dcode moduleSize, int moduleHeight, int column, int row, ErrorCorrect2Dcode errCorrect)
        {
            try
            {
                Logging.i(TAG, clientAddress, "print2Dcode()(text) start --------------------");

                assertConnection(CHECK_ALL);

                checkNullOrEmpty(text, ErrorCode.ERR_PARAM, "text is empty!");

                byte[] textBytes;

                try
                {
                    textBytes = Encoding.Default.GetBytes(text);
                    if (type != Type2Dcode.TYPE_2DCODE_QR_CODE)
                    {
                        foreach (byte b in textBytes)
                        {
                            if (b < 32 || b > 126)
                            {
                                throw new PrinterException(ErrorCode.ERR_INVALID_DATA, "include invalid character");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch also takes the "include invalid character" PrinterException
                    // thrown above and rewraps it as ERR_INVALID_DATA with getClassLine appended
                    // to the message.
                    throw new PrinterException(ErrorCode.ERR_INVALID_DATA, ex.Message + getClassLine(ex));
                }

                Print2Dcode(type, textBytes, mode, moduleSize, moduleHeight, column, row, errCorrect);
                Logging.i(TAG, clientAddress, "-------------------- print2Dcode()(text) finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "Print2Dcode(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "Print2Dcode(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }

        /// <summary>
        /// Enum checks: type 1-7 and mode 0-39. moduleSize may be MODULE_SIZE_2DCODE_DEFAULT or
        /// 2-16. errCorrect may be one of the four QR code levels whatever their values, otherwise
        /// it must be 0-8. moduleHeight, column and row are not checked here and go straight to
        /// generateCmd.
        /// </summary>
        public void Print2Dcode(Type2Dcode type, byte[] binary, Mode2Dcode mode, ModuleSize2Dcode moduleSize, int moduleHeight, int column, int row, ErrorCorrect2Dcode errCorrect)
        {
            try
            {
                Logging.i(TAG, clientAddress, "print2Dcode() start --------------------");

                assertConnection(CHECK_ALL);

                try
                {
                    checkNull(type, ErrorCode.ERR_PARAM, "type is empty!");
                    checkNullOrEmpty(binary, ErrorCode.ERR_PARAM, "binary is empty!");
                    checkNull(mode, ErrorCode.ERR_PARAM, "mode is empty!");
                    checkNull(moduleSize, ErrorCode.ERR_PARAM, "moduleSize is empty!");
                    checkNull(errCorrect, ErrorCode.ERR_PARAM, "errCorrect is empty!");
                    checkRange((int)type, 1, 7, "type is invalid: " + type);
                    checkRange((int)mode, 0, 39, "mode is invalid: " + mode);
                    // MODULE_SIZE_2DCODE_DEFAULT is let through even if its value is outside
                    // 2..16. Any other size must lie within 2..16.
                    if ((moduleSize != ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT && ((int)moduleSize < 2 || (int)moduleSize > 16)))
                    {
                        string err_msg = "moduleSize is invalid: " + moduleSize;
                        Logging.e(TAG, clientAddress, err_msg);
                        throw new PrinterException(ErrorCode.ERR_PARAM, err_msg);
                    }
                    if (errCorrect != ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_L && errCorrect != ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_M && errCorrect != ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_Q && errCorrect != ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_H)
                    {
                        if ((int)errCorrect < 0 || (int)errCorrect > 8)
                        {
                            string err_msg = "errCorrect is invalid: " + errCorrect;
                            Logging.e(TAG, clientAddress, err_msg);
                            throw new PrinterException(ErrorCode.ERR_PARAM, err_msg);
                        }
                    }
                }
                catch (PrinterException ex)
                {
                    Logging.e(TAG, clientAddress, ex.Message + getClassLine(ex));
                    throw;
                }

                StringBuilder builder = new StringBuilder();
                foreach (byte oneByte in binary)
                {
                    builder.Append(string.Format("{0:x2} ", oneByte));
                }
                Logging.i(TAG, clientAddress, String.Format("Parameter: Type2Dcod = {0}, Mode2Dcode = {1}, " +
                        "ModuleSize2Dcode = {2}, moduleHeight = {3}, column = {4}, row = {5}, " +
                        "ErroCorrect2Dcode = {6}, binary = {7}", type.ToString(), mode.ToString(),
                        moduleSize.ToString(), moduleHeight.ToString(), column.ToString(), row.ToString(),
                        errCorrect.ToString(), builder.ToString()));

                _Type2Dcode _type = new _Type2Dcode(type, mPrinter);
                _Mode2Dcode _mode = new _Mode2Dcode(mode, mPrinter);

                // The data length rule depends on the type. QR code, PDF417, Data Matrix and
                // MaxiCode ask the _Mode2Dcode helper, the three GS1 types ask the _Type2Dcode
                // helper, and any type not listed here fails with ERR_PARAM.
                switch (type)
                {
                    case Type2Dcode.TYPE_2DCODE_QR_CODE:
                    case Type2Dcode.TYPE_2DCODE_PDF417:
                    case Type2Dcode.TYPE_2DCODE_DATA_MATRIX:
                    case Type2Dcode.TYPE_2DCODE_MAXI_CODE:
                        if (!_mode.isSizeValid(binary.Length))
                        {
                            string errMsg = "data size is invalid: " + binary.Length;
                            Logging.e(TAG, clientAddress, errMsg);
                            throw new PrinterException(ErrorCode.ERR_INVALID_DATA, errMsg);
                        }
                        break;

                    case Type2Dcode.TYPE_2DCODE_GS1_STACKED:
                    case Type2Dcode.TYPE_2DCODE_GS1_OMNI_DIRECTIONAL:
                    case Type2Dcode.TYPE_2DCODE_GS1_EXPANDED_STACKED:
                        if (!_type.isSizeValid(binary.Length))
                        {
                            string errMsg = "data size is invalid: " + binary.Length;
                            Logging.e(TAG, clientAddress, errMsg);
                            throw new PrinterException(ErrorCode.ERR_INVALID_DATA, errMsg);
                        }
                        break;

                    default:
                        throw new PrinterException(ErrorCode.ERR_PARAM, "type is invalid!");
                }

                // The _Type2Dcode helper builds the full command from every parameter and
                // mPrinter. The result is written with mWriteTimeout and no reply is read.
                byte[] sendData = _type.generateCmd(binary, mode, moduleSize, moduleHeight, column, row, errCorrect, mPrinter);
                write(sendData, 0, mWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- print2Dcode() finished.");
            }
            catch (PrinterException ex)
            {
                Logging.e(TAG, "Print2Dcode(), ", "PrinterException :" + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Logging.e(TAG, "Print2Dcode(), ", "Exception :" + ex.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, ex.Message);
            }
        }
    }
}
