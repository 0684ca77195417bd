/*
 * Validates and sends layout, character-formatting, page-mode and transaction settings to a
 * connected mobile printer, as one part of the partial PrinterManager class. Most public methods
 * follow the same path: check the link with assertConnection(CHECK_ALL), check page-mode
 * capability and argument ranges, have mPrinter build the command bytes, then send them with write
 * using configWriteTimeout. The methods share the instance state mPrinter, transporter,
 * clientAddress, TAG and the two write timeouts, and ControlTransaction drives the transporter's
 * bulk-transfer mode rather than building a command. Apart from the RegisterLogo overload, each
 * method logs a PrinterException and rethrows it unchanged, and wraps any other exception raised
 * in its body in a PrinterException with ERR_ACCESS.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using mobileprinter.Mobileprinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;


namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// The printer manager.
    /// </summary>
    public partial class PrinterManager : AbstractManager {
        #region Methods
        /// <summary>
        ///  Sets Barcode rotation as standard mode.
        /// </summary>
        /// <exception cref="ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.PrinterException"></exception>
        public void SetStandardModeBarcodeDirection(Rotate rotate)
        {
            // The connection is asserted before the start line is logged, so when that check fails
            // only the catch blocks below record the call.
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                Logging.i(TAG, clientAddress, "setStandardModeBarcodeDirection() start --------------------");

                //Assert parameter not empty
                this.checkNull<Rotate>(
                    rotate,
                    ErrorCode.ERR_PARAM,
                    "rotate is empty!");

                //Range checking
                checkRangeRotateBarcode(rotate);
                // ROTATE_CURRENT passes checkRangeRotateBarcode but is never turned into a
                // command: only a warning is logged, nothing is written, and the method still
                // finishes normally without an exception.
                if (rotate == Rotate.ROTATE_CURRENT)
                {
                    Logging.w(TAG, clientAddress,
                        "Rotate is set to current. Do not send command.");
                }
                else
                {
                    //Generate Command
                    byte[] b = mPrinter.createSetStandardModeBarcodeDirectionCmd(rotate);
                    
                    //Send Command
                    write(b, 0, configWriteTimeout, false);
                }
                Logging.i(TAG, clientAddress, "-------------------- setStandardModeBarcodeDirection() finished.");
            }
            catch (PrinterException e)
            {
                // A PrinterException from the checks or from write is logged and rethrown with a
                // bare throw, so its error code and stack trace reach the caller unchanged.
                Logging.e(TAG, "SetStandardModeBarcodeDirection(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetStandardModeBarcodeDirection(), ", "Exception :" + e.ToString());
                // Any other exception becomes ERR_ACCESS; only its Message is passed to the new
                // PrinterException, so the caller no longer has the original exception object or
                // its type.
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }


        /// <summary>
        /// This function outputs a rectangle to the print region in page mode.
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="thickness"></param>
        public void PrintPageModeRectangle(int startX, int startY, int width, int height, int thickness)
        {
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                //Method support check
                if (!mPrinter.PAGEMODE_CAPABILITY)
                {
                    // A model whose mPrinter lacks PAGEMODE_CAPABILITY fails here with
                    // ERR_UNSUPPORTED_METHOD before any argument is checked or the start line is
                    // logged.
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD, "An unsupported method was specified.");
                }

                Logging.i(TAG, clientAddress, "printPageModeRectangle() start --------------------");

                //Parameter range checking
                checkRange(startX, PrinterBase.RECTANGLE_START_X_MIN, PrinterBase.RECTANGLE_START_X_MAX, "startX is invalid: ");
                checkRange(startY, PrinterBase.RECTANGLE_START_Y_MIN, PrinterBase.RECTANGLE_START_Y_MAX, "startY is invalid: ");
                checkRange(width, PrinterBase.RECTANGLE_WIDTH_MIN, PrinterBase.RECTANGLE_WIDTH_MAX, "width is invalid: ");
                checkRange(height, PrinterBase.RECTANGLE_HEIGHT_MIN, PrinterBase.RECTANGLE_HEIGHT_MAX, "height is invalid: ");
                checkRange(thickness, PrinterBase.RECTANGLE_THICKNESS_MIN, PrinterBase.RECTANGLE_THICKNESS_MAX, "thickness is invalid: ");

                // The single-value ranges above do not relate the arguments to each other, so
                // these checks add the cross rules: the border is drawn on both sides and must
                // fit, e.g. width 10 with thickness 6 needs 12 dots and is rejected, while width
                // 12 with thickness 6 passes.
                if (width < thickness * 2)
                {
                    string message = "width or thickness is invalid: " + width + ", " + thickness;
                    Logging.w(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_PARAM, message);
                }
                // The same rule applied vertically: height must be at least twice the thickness,
                // so height 8 with thickness 5 fails because 10 exceeds 8.
                if (height < thickness * 2)
                {
                    string message = "height or thickness is invalid: " + height + ", " + thickness;
                    Logging.w(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_PARAM, message);
                }
                // The far edge is tested as a sum, so startX and width may each be in range yet
                // fail together; an edge landing exactly on RECTANGLE_DOT_MAX is still accepted
                // because the test is a strict greater-than.
                if (startX + width > PrinterBase.RECTANGLE_DOT_MAX)
                {
                    string message = "startX or width is invalid: " + startX + ", " + width;
                    Logging.w(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_PARAM, message);
                }
                // Each failed cross check is logged as a warning and then thrown as ERR_PARAM with
                // both offending values in the message.
                if (startY + height > PrinterBase.RECTANGLE_DOT_MAX)
                {
                    string message = "startY or height is invalid: " + startY + ", " + height;
                    Logging.w(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_PARAM, message);
                }
                // This line is reached only after every check has passed, so it records exactly
                // the values handed to the command builder.
                Logging.i(TAG, clientAddress, string.Format("Print rectangle: startX = {0:d}, startY = {1:d}, width = {2:d}, height = {3:d}, thicknes = {4:d}", startX, startY, width, height, thickness));

                //Create command
                byte[] b = mPrinter.createPrintPageModeRectangleCmd(startX, startY, width, height, thickness);


                //Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- printPageModeRectangle() finished.");

            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "PrintPageModeRectangle(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "PrintPageModeRectangle(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }

        }




        /// <summary>
        /// Configures character control parameters for standard mode.
        /// </summary>
        /// <param name="type">Font type</param>
        /// <param name="verticalScale">Vertical scale of a character</param>
        /// <param name="horizontalScale">Horizontal scale of a character</param>
        /// <param name="underline">Underline mode setting</param>
        /// <param name="bold">Bold mode setting</param>
        /// <param name="reverse">White/black reverse mode setting</param>
        /// <param name="rotate">Turning clockwise 90</param>
        public void SetCharacterFormatting(
                                        CharacterType type,
                                        CharacterScale verticalScale,
                                        CharacterScale horizontalScale,
                                        Underline underline,
                                        Bold bold,
                                        Reverse reverse,
                                        Rotate rotate)
        {
            try
            {
                Logging.i(TAG, clientAddress, "setCharacterFormatting() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Assert parameter not empty
                try
                {
                    // The seven arguments are checked in parameter order, so when several are
                    // empty the first one alone decides the message.
                    this.checkNull<CharacterType>(
                        type,
                        ErrorCode.ERR_PARAM,
                        "type is empty!");
                    this.checkNull<CharacterScale>(
                        verticalScale,
                        ErrorCode.ERR_PARAM,
                        "verticalScale is empty!");
                    this.checkNull<CharacterScale>(
                        horizontalScale,
                        ErrorCode.ERR_PARAM,
                        "horizontalScale is empty!");
                    this.checkNull<Underline>(
                        underline,
                        ErrorCode.ERR_PARAM,
                        "underline is empty!");
                    this.checkNull<Bold>(
                        bold,
                        ErrorCode.ERR_PARAM,
                        "bold is empty!");
                    this.checkNull<Reverse>(
                        reverse,
                        ErrorCode.ERR_PARAM,
                        "reverse is empty!");
                    this.checkNull<Rotate>(
                        rotate,
                        ErrorCode.ERR_PARAM,
                        "rotate is empty!");

                    //Range checking
                    if (type != CharacterType.CHAR_TYPE_FONT_CURRENT)
                    {
                        // The *_CURRENT members are let through every check; otherwise only font A
                        // or font B is accepted, and any other value, such as an int cast to
                        // CharacterType, is rejected with ERR_PARAM.
                        if ((type != CharacterType.CHAR_TYPE_FONT_A)
                            && (type != CharacterType.CHAR_TYPE_FONT_B))
                        {
                            string message = "type is invalid: " + type;
                            Logging.e(TAG, clientAddress, message);
                            throw new PrinterException(
                                                    ErrorCode.ERR_PARAM, message);
                        }
                    }

                    if (verticalScale != CharacterScale.CHAR_SCALE_CURRENT)
                    {
                        // Apart from CHAR_SCALE_CURRENT only the eight named scales X1 to X8 pass;
                        // the same list is repeated for horizontalScale below, so a new scale has
                        // to be added in both places.
                        if ((verticalScale != CharacterScale.CHAR_SCALE_X1)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X2)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X3)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X4)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X5)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X6)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X7)
                            && (verticalScale != CharacterScale.CHAR_SCALE_X8))
                        {
                            string message = "verticalScale is invalid: " + verticalScale;
                            Logging.e(TAG, clientAddress, message);
                            throw new PrinterException(
                                                    ErrorCode.ERR_PARAM, message);
                        }
                    }

                    if (horizontalScale != CharacterScale.CHAR_SCALE_CURRENT)
                    {
                        if ((horizontalScale != CharacterScale.CHAR_SCALE_X1)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X2)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X3)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X4)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X5)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X6)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X7)
                            && (horizontalScale != CharacterScale.CHAR_SCALE_X8))
                        {
                            string message = "horizontalScale is invalid: " + horizontalScale;
                            Logging.e(TAG, clientAddress, message);
                            throw new PrinterException(
                                                    ErrorCode.ERR_PARAM, message);
                        }
                    }

                    if (underline != Underline.CHAR_UNDERLINE_CURRENT)
                    {
                        // Underline is compared by its integer value rather than by named members,
                        // so any value numbered 0 to 2 passes, as does CHAR_UNDERLINE_CURRENT
                        // through the outer test.
                        if (((int)underline < 0)
                            || ((int)underline > 2))
                        {
                            string message = "underline is invalid: " + underline;
                            Logging.e(TAG, clientAddress, message);
                            throw new PrinterException(
                                                    ErrorCode.ERR_PARAM, message);
                        }
                    }

                    // Bold and reverse are checked numerically against 0 and 2 through checkRange,
                    // and their message already carries the value.
                    checkRange((int)bold, 0, 2, "bold is invalid: " + bold);
                    checkRange((int)reverse, 0, 2, "reverse is invalid: " + reverse);
                    // Character rotation uses checkRangeRotate, a separate rule from the
                    // checkRangeRotateBarcode used by SetStandardModeBarcodeDirection.
                    checkRangeRotate(rotate);

                }catch (PrinterException e)
                {
                    // Validation failures are logged here with clientAddress and rethrown; the
                    // outer catch then logs the same exception again under the method name, so
                    // each rejected argument appears twice in the log.
                    Logging.e(TAG, clientAddress, e.Message);
                    //Return to the original method
                    throw;
                }

                // Generate command
                byte[] b = mPrinter.createSetCharacterFormattingCmd(
                                               type, verticalScale,
                                               horizontalScale, underline,
                                               bold, reverse, rotate);

                //No command is sent when the generated command is empty.
                if (b.Length > 0)
                {
                    // Send command
                    write(b, 0, configWriteTimeout, false);
                }

                // This point is reached even when the builder returned an empty array and nothing
                // was written; that case is not logged separately and the caller sees no
                // difference.
                Logging.i(TAG, clientAddress, "-------------------- setCharacterFormatting() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetCharacterFormatting(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetCharacterFormatting(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Configures print area parameters for standard mode.
        /// </summary>
        /// <param name="leftMargin">Size of left margin</param>
        /// <param name="printAreaWidth">The width of the print area</param>
        public void SetStandardModeArea(int leftMargin, int printAreaWidth)
        {
            try
            {
                // Here the start line is logged before the connection check, so a failed
                // connection still leaves the start line in the log.
                Logging.i(TAG, clientAddress, "setStandardModeArea() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Range checking
                checkRange(leftMargin,
                      mPrinter.STANDARD_MODE_AREA_LEFT_MARGIN_MIN,
                      mPrinter.STANDARD_MODE_AREA_LEFT_MARGIN_MAX,
                      "leftMargin is invalid: ");
                // Both limits are instance members of mPrinter rather than PrinterBase constants,
                // so the allowed left margin and print width follow the connected model; each
                // value is checked on its own.
                checkRange(printAreaWidth,
                      mPrinter.STANDARD_MODE_AREA_WIDTH_MIN,
                      mPrinter.STANDARD_MODE_AREA_WIDTH_MAX,
                      "printAreaWidth is invalid: ");

                // Generate command
                byte[] b = mPrinter.createSetStandardModeAreaCmd(leftMargin, printAreaWidth);

                // Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- setStandardModeArea() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetStandardModeArea(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetStandardModeArea(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Align the output position of standard mode.
        /// Specify one of the following.
        /// Flush left / center / flush right
        /// </summary>
        /// <param name="align">Alignment</param>
        public void SetStandardModeAlignment(Alignment align)
        {
            try
            {
                Logging.i(TAG, clientAddress, "setStandardModeAlignment() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Assert parameter not empty
                this.checkNull<Alignment>(
                    align,
                    ErrorCode.ERR_PARAM,
                    "align is empty!");

                //Generate command
                byte[] b = mPrinter.createSetStandardModeAlignmentCmd(
                                                          align, clientAddress);

                // Only a null check is made on align, so which alignments are valid is left to
                // createSetStandardModeAlignmentCmd, which also receives clientAddress; this line
                // is logged after the command is built and before it is sent.
                Logging.i(TAG, clientAddress, "Set alignment " + align);

                //Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- setStandardModeAlignment() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetStandardModeAlignment(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetStandardModeAlignment(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }
        
        /// <summary>
        /// Specify the amount of space added to the right of the line.
        /// </summary>
        /// <param name="space">Space</param>
        public void SetCharacterRightSpace(int space)
        {
            // The space is range-checked only against the fixed PrinterBase limits, the same for
            // every model, not against a per-model value from mPrinter.
            try
            {
                Logging.i(TAG, clientAddress, "setCharacterRightSpace() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Range checking
                checkRange(space, PrinterBase.RIGHT_SPACE_MIN, PrinterBase.RIGHT_SPACE_MAX, "Space is invalid: ");

                // Create command
                byte[] b = mPrinter.createSetCharacterRightSpaceCmd(space);

                // Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- setCharacterRightSpace() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetCharacterRightSpace(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetCharacterRightSpace(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Specify the amount of line spacing.
        /// </summary>
        /// <param name="lineSpacing">line spacing</param>
        public void SetLineSpacing(int lineSpacing)
        {
            try
            {
                // Same sequence as SetCharacterRightSpace: connection check, PrinterBase range
                // check of lineSpacing, command build, then write with configWriteTimeout.
                Logging.i(TAG, clientAddress, "setLineSpacing() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Range checking
                checkRange(lineSpacing, PrinterBase.LINE_SPACING_MIN, PrinterBase.LINE_SPACING_MAX, "lineSpacing is invalid: ");

                // Create command
                byte[] b = mPrinter.createSetLineSpacingCmd(lineSpacing);

                // Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- setLineSpacing() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetLineSpacing(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetLineSpacing(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Set relative position from homeposition.
        /// </summary>
        /// <param name="horizontalPosition">Horizontal position</param>
        public void SetHorizontalPosition(int horizontalPosition)
        {
            try
            {
                // The position is passed on whole; any splitting into bytes is left to
                // createSetHorizontalPositionCmd, unlike the page-mode methods below that also
                // compute and log high and low bytes here.
                Logging.i(
                    TAG,
                    clientAddress,
                    "setHorizontalPosition() start --------------------");

                //Assert connection
                assertConnection(CHECK_ALL);

                //Range checking
                checkRange(horizontalPosition, PrinterBase.HORIZONTAL_POSITION_MIN, PrinterBase.HORIZONTAL_POSITION_MAX,
                    "horizontalPosition is invalid: ");

                // Create command
                byte[] b = mPrinter.createSetHorizontalPositionCmd(horizontalPosition);

                // Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(
                    TAG,
                    clientAddress,
                    "-------------------- setHorizontalPosition() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetHorizontalPosition(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetHorizontalPosition(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Select page mode and specify the print area.
        /// </summary>
        /// <param name="startX">X-origin of print area</param>
        /// <param name="startY">Y-origin of print area</param>
        /// <param name="width">The print area of ​​the horizontal dimension</param>
        /// <param name="height">The print area vertical direction of the size</param>
        /// <param name="direction">Direction of Print<see cref="ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Direction"/></param>
        public void SelectPageMode(int startX, int startY,
            int width, int height, Direction direction)
        {
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                //Method support check
                if (!mPrinter.PAGEMODE_CAPABILITY)
                {
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD, "An unsupported method was specified.");
                }

                Logging.i(TAG, clientAddress, "selectPageMode() start --------------------");

                //Parameter range checking
                checkRange(startX, PrinterBase.PAGEMODE_WIDTH_DOT_MIN, PrinterBase.PAGEMODE_WIDTH_DOT_MAX, "startX is invalid: ");
                // The origin values are checked against the page dimension ranges and the size
                // values against the print-size ranges; each value is checked alone, with no test
                // of origin plus size.
                checkRange(startY, PrinterBase.PAGEMODE_HEIGHT_DOT_MIN, PrinterBase.PAGEMODE_HEIGHT_DOT_MAX, "startY is invalid: ");
                checkRange(width, PrinterBase.PAGEMODE_PRINT_WIDTH_DOT_MIN, PrinterBase.PAGEMODE_PRINT_WIDTH_DOT_MAX, "width is invalid: ");
                checkRange(height, PrinterBase.PAGEMODE_PRINT_HEIGHT_DOT_MIN, PrinterBase.PAGEMODE_PRINT_HEIGHT_DOT_MAX, "height is invalid: ");

                // d and the high and low byte values are used only for logging; the command
                // builder receives the original ints together with direction and clientAddress.
                int d;
                int xH, xL, yH, yL, dxH, dxL, dyH, dyL;

                // Only the four named directions build and send a command; any other value, such
                // as an int cast to Direction, falls to default and fails with ERR_PARAM even
                // after every range check passed.
                switch (direction)
                {
                    //Direction extension
                    case Direction.DIRECTION_LEFT_TO_RIGHT:
                    case Direction.DIRECTION_BOTTOM_TO_TOP:
                    case Direction.DIRECTION_RIGHT_TO_LEFT:
                    case Direction.DIRECTION_TOP_TO_BOTTOM:
                        d = (int)direction;
                        Logging.i(TAG, clientAddress, string.Format("Direction = {0}({1})", direction.ToString(), d));

                        // Each value is split as value / 256 and value % 256, e.g. startX 300
                        // gives xH 1 and xL 44, since 1 * 256 + 44 = 300; these figures appear in
                        // the log only.
                        xH = startX / 256;
                        xL = startX % 256;
                        yH = startY / 256;
                        yL = startY % 256;
                        dxH = width / 256;
                        dxL = width % 256;
                        dyH = height / 256;
                        dyL = height % 256;
                        Logging.i(TAG, clientAddress, string.Format(
                            "xH = {0:d}, xL = {1:d}, yH = {2:d}, yL = {3:d}, dxH = {4:d}, dxL = {5:d}, dyH = {6:d}, dyL = {7:d}",
                            xH, xL, yH, yL, dxH, dxL, dyH, dyL
                        ));

                        //Create command
                        byte[] b = mPrinter.createSelectPageModeCmd(startX, startY, width, height, direction, clientAddress);

                        //Send command
                        write(b, 0, configWriteTimeout, false);

                        Logging.i(TAG, clientAddress, "-------------------- selectPageMode() finished.");
                        break;

                    default:
                        string message = "direction is invalid: " + direction;
                        Logging.e(TAG, clientAddress, message);
                        // This exception is thrown inside the try, so the PrinterException catch
                        // below logs it a second time before rethrowing it.
                        throw new PrinterException(
                                                ErrorCode.ERR_PARAM, message);
                }
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SelectPageMode(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SelectPageMode(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Print data in the print buffer in the page mode.
        /// </summary>
        public void PrintPageModeData()
        {
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                //Method support check
                if (!mPrinter.PAGEMODE_CAPABILITY)
                {
                    // The call takes no arguments, so the connection and page-mode capability are
                    // the only checks before the command is built and written.
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD, "An unsupported method was specified.");
                }

                Logging.i(TAG, clientAddress, "printPageModeData() start --------------------");

                //Create command
                byte[] b = mPrinter.createPrintPageModeDataCmd();

                //Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress,
                    "Print page mode data.");
                Logging.i(TAG, clientAddress, "-------------------- printPageModeData() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "PrintPageModeData(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "PrintPageModeData(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Select standard mode.
        /// </summary>
        public void SelectStandardMode()
        {
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                //Method support check
                if (!mPrinter.PAGEMODE_CAPABILITY)
                {
                    // Unlike the other page-mode methods, a printer without page mode makes this
                    // call return after an info log instead of throwing, so it can be called on
                    // any model without an error and without sending anything.
                    Logging.i(TAG, clientAddress,
                        "An unsupported method was specified.");
                    return;
                }
                  
                Logging.i(TAG, clientAddress,
                    "selectStandardMode() start --------------------");

                //Create command
                byte[] b = mPrinter.createSelectStandardModeCmd();

                //Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress,
                    "Set to standard mode.");
                Logging.i(TAG, clientAddress,
                    "-------------------- selectStandardMode() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SelectStandardMode(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SelectStandardMode(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Set the vertical position(absolute position) using a page mode.
        /// </summary>
        /// <param name="verticalPosition">Vertical position</param>
        public void SetPageModeVerticalPosition(int verticalPosition)
        {
            try
            {
                //Assert connection
                assertConnection(CHECK_ALL);

                //Method support check
                if (!mPrinter.PAGEMODE_CAPABILITY)
                {
                    // As in SelectPageMode and PrintPageModeData, a model without page mode is an
                    // error here rather than a silent return.
                    throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD, "An unsupported method was specified.");
                }

                Logging.i(TAG, clientAddress, "setPageModeVerticalPosition() start --------------------");

                //Parameter range checking
                checkRange(verticalPosition, PrinterBase.PAGEMODE_VERTICAL_POSITION_MIN, PrinterBase.PAGEMODE_VERTICAL_POSITION_MAX,
                    "verticalPosition is invalid: ");

                // nh and nl are only logged, e.g. 520 gives nh 2 and nl 8 because 2 * 256 + 8 =
                // 520; the builder gets the whole verticalPosition together with clientAddress.
                int nh, nl;
                nh = verticalPosition / 256;
                nl = verticalPosition % 256;
                Logging.i(TAG, clientAddress, string.Format("nh = {0:d}, nl = {1:d}", nh, nl));

                //Create command
                byte[] b = mPrinter.createSetPageModeVerticalPositionCmd(verticalPosition, clientAddress);

                //Send command
                write(b, 0, configWriteTimeout, false);

                Logging.i(TAG, clientAddress, "-------------------- setPageModeVerticalPosition() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "SetPageModeVerticalPosition(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "SetPageModeVerticalPosition(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Changing the transaction mode of data.
        /// </summary>
        /// <param name="transaction"></param>
        public void ControlTransaction(TransactionFunction transaction)
        {
            try
            {
                // The transaction value is logged before the connection and null checks, so even a
                // rejected call leaves this line in the log.
                Logging.i(TAG, clientAddress, "controlTransaction() is called. Transaction is " + transaction);

                // Assert connection
                assertConnection(CHECK_ALL);

                //Assert parameter not empty
                this.checkNull<TransactionFunction>(
                    transaction,
                    ErrorCode.ERR_PARAM,
                    "transaction is empty!");

                string msg;
                bool r;
                switch (transaction)
                {
                    //Start transaction
                    case TransactionFunction.TRANSACTION_START:
                        // Starting uses mWriteTimeout, not the configWriteTimeout used by the
                        // setting methods; a false result from startBulkTransfer is only logged as
                        // a warning and the method still returns normally.
                        Logging.i(TAG, clientAddress, "Bulk transfer start --------------------");
                        if (!transporter.startBulkTransfer(mWriteTimeout))
                        {
                            Logging.w(TAG, clientAddress,
                                "Control transaction is running. Drop the previous commands.");
                        }
                        break;
                    //End transaction
                    case TransactionFunction.TRANSACTION_PRINT:
                        try
                        {
                            // Finishing also uses mWriteTimeout; a false result is turned into
                            // ERR_TRANSACTION_STOPPED with the message that no transaction has
                            // been started.
                            r = transporter.finishBulkTransfer(mWriteTimeout);
                            if (!r)
                            {
                                msg = "Control transaction has not yet been started!";
                                Logging.e(TAG, clientAddress, msg);
                                throw new PrinterException(
                                                ErrorCode.ERR_TRANSACTION_STOPPED,
                                                msg);
                            }
                        }
                        catch (IOException e)
                        {
                            //Cancellation
                            msg = "Failed to send data!";
                            // An IOException while finishing is mapped to ERR_WRITE_FAULT with a
                            // fixed message; the IOException's own details reach only the log
                            // through getClassLine.
                            Logging.e(TAG, clientAddress, msg + getClassLine(e));
                            throw new PrinterException(
                                                ErrorCode.ERR_WRITE_FAULT,
                                                msg);

                        }
                        catch (PrinterException e)
                        {
                            //Cancellation
                            msg = e.Message;
                            // This inner catch also receives the ERR_TRANSACTION_STOPPED thrown
                            // just above, logs it with getClassLine and rethrows it, so the outer
                            // handler logs it once more.
                            Logging.e(TAG, clientAddress, msg + getClassLine(e));

                            //Return to the original method
                            throw;
                        }

                        Logging.i(TAG, clientAddress, "-------------------- Bulk transfer finished.");
                        break;
                    case TransactionFunction.TRANSACTION_CLEAR:
                        // Clearing calls finishBulkTransferWithoutSending with no timeout and has
                        // no IOException handler of its own, so an IOException here reaches the
                        // outer catch and becomes ERR_ACCESS rather than ERR_WRITE_FAULT.
                        r = transporter.finishBulkTransferWithoutSending();
                        if (!r)
                        {
                            msg = "Control transaction has not yet been started!";
                            Logging.e(TAG, clientAddress, msg);
                            throw new PrinterException(
                                                ErrorCode.ERR_TRANSACTION_STOPPED,
                                                msg);
                        }
                        Logging.i(TAG, clientAddress, "-------------------- Bulk transfer finished.");
                        break;
                    // Any value other than the three handled members is rejected with ERR_PARAM,
                    // and the connection has already been checked by then.
                    default:
                        msg = "transaction is invalid: " + transaction;
                        Logging.e(TAG, clientAddress, msg);
                        throw new PrinterException(
                                                ErrorCode.ERR_PARAM, msg);
                }
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "ControlTransaction(), ", "PrinterException :" + e.ToString());
                //Return to the original method
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "ControlTransaction(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// The print position specified by the registration number is registered to the printer logo.
        /// Printer to send the bitmap image in question. 
        /// For dithering, it will error diffusion.
        /// </summary>
        /// <param name="filePath">Bitmap file path to register. Accepts only BMP file.</param>
        /// <param name="regNum">Registration number</param>
        public void RegisterLogo(string filePath, int regNum)
        {
            // Delegates with Dithering.DITHERING_ERRORDIFFUSION and adds no checks or exception
            // handling of its own, so everything else about registration is decided by the
            // three-argument overload.
            this.RegisterLogo(filePath, regNum, Dithering.DITHERING_ERRORDIFFUSION);
        }
        #endregion
    }
}
