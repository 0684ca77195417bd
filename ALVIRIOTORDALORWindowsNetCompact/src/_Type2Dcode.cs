/*
 * Builds printer command byte sequences for two-dimensional barcodes. The constructor picks one
 * generator method by symbology type and stores it in the public generateCmd delegate, along with
 * inclusive data length limits that isSizeValid checks. Most generators validate their parameters
 * or data characters and throw PrinterException with ERR_PARAM or ERR_INVALID_DATA. They then
 * append header bytes, the data length and the raw data to a List<byte>, which getBytes copies
 * into an array. The character checks log through Logging.e before they throw.
 */
using System;
using System.Collections.Generic;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
  public class _Type2Dcode
  {
    /// <summary>
    /// Default PDF417 module height; it lies inside the 2 to 127 range that generateCmd_PDF417
    /// enforces.
    /// </summary>
    public const int PDF417_MODULE_HEIGHT_DEFAULT = 10;
    /// <summary>
    /// Zero means automatic: generateCmd_PDF417 lets 0 through for col and row besides their
    /// explicit ranges and sends it unchanged.
    /// </summary>
    public const int PDF417_COLUMN_AUTO = 0;
    private static readonly string TAG = typeof(_Type2Dcode).Name;
    /// <summary>
    /// Inclusive data length limits for the chosen type, where -1 disables a bound; only
    /// isSizeValid reads them.
    /// </summary>
    private int dataSizeMin;
    private int dataSizeMax;
    public const int PDF417_ROW_AUTO = 0;

    /// <summary>
    /// Generator picked by the constructor. All generators share one signature, so callers invoke
    /// whichever was chosen in the same way, and each generator reads only the parameters its type
    /// needs.
    /// </summary>
    public GenerateCmd generateCmd;

    public _Type2Dcode(Type2Dcode type, mobileprinter.Mobileprinter.PrinterBase mPrinter)
    {
      // Each case binds a generator and its limits. For example, GS1 stacked sets min = max = 13,
      // so only exactly 13 bytes pass isSizeValid, while GS1 expanded stacked allows 1 to 255.
      switch (type)
            {
            case Type2Dcode.TYPE_2DCODE_QR_CODE:
                generateCmd =  new GenerateCmd(generateCmd_QR);
                dataSizeMin = -1;
                dataSizeMax = -1;
                break;

            case Type2Dcode.TYPE_2DCODE_PDF417:
                generateCmd =  new GenerateCmd(generateCmd_PDF417);
                dataSizeMin = -1;
                dataSizeMax = -1;
                break;

            case Type2Dcode.TYPE_2DCODE_DATA_MATRIX:
                generateCmd =  new GenerateCmd(generateCmd_DATA_MATRIX);
                dataSizeMin = -1;
                dataSizeMax = -1;
                break;

            case Type2Dcode.TYPE_2DCODE_MAXI_CODE:
                generateCmd =  new GenerateCmd(generateCmd_MAXI);
                dataSizeMin = -1;
                dataSizeMax = -1;
                break;

            case Type2Dcode.TYPE_2DCODE_GS1_STACKED:
                generateCmd =  new GenerateCmd(generateCmd_GS_ST);
                dataSizeMin = 13;
                dataSizeMax = 13;
                break;

            case Type2Dcode.TYPE_2DCODE_GS1_OMNI_DIRECTIONAL:
                generateCmd =  new GenerateCmd(generateCmd_GS_ST_OD);
                dataSizeMin = 13;
                dataSizeMax = 13;
                break;

            case Type2Dcode.TYPE_2DCODE_GS1_EXPANDED_STACKED:
                generateCmd =  new GenerateCmd(generateCmd_GS_ES);
                dataSizeMin = 1;
                dataSizeMax = 255;
                break;

            // Unknown types fall back to the QR generator with no length limits instead of
            // throwing.
            default:
                generateCmd =  new GenerateCmd(generateCmd_QR);
                dataSizeMin = -1;
                dataSizeMax = -1;
                break;
        }
    }

	public byte[] generateCmd_QR(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        List<byte> cmd = new List<byte>();
        cmd.Add((byte)ALVIRIO_CMD.DC2); // prefix
        cmd.Add(0x3b); // prefix

        // The module size byte follows the prefix; getModuleSize turns MODULE_SIZE_2DCODE_DEFAULT
        // into 6 here.
        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_QR_CODE, moduleSize));
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x01);

        // Only QR models 1 and 2 are accepted; any other mode throws ERR_PARAM and no bytes are
        // returned.
        switch (mode2Dcode)
        {
            case Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL1:
                cmd.Add(0x01);
                break;
            case Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2:
                cmd.Add(0x02);
                break;
            default:
                throw new PrinterException(ErrorCode.ERR_PARAM, "mode is invalid: " + mode2Dcode);
        }
        switch (errCorrect)
        {
            case ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_H:
            case ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_L:
            case ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_M:
            case ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_Q:
                // The enum member's own numeric value is sent as the error correction byte.
                cmd.Add((byte)errCorrect);
                break;
            default:
                throw new PrinterException(ErrorCode.ERR_PARAM, "errCorrect is invalid: " + errCorrect);
        }
        cmd.Add(0x00);

        cmd.Add(0x4D);
        // Length goes low byte first: 300 data bytes give 300 % 256 = 44 (0x2C), then 300 / 256 =
        // 1.
        cmd.Add((byte)(data.Length % 256));
        cmd.Add((byte)(data.Length / 256));
        
        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}

	public byte[] generateCmd_PDF417(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        List<byte>  cmd = new List<byte>();

        // Sizes whose enum number exceeds 8 are rejected before getModuleSize maps DEFAULT to 4.
        if ((int)moduleSize > 8)
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "moduleSize is invalid: " + moduleSize);
        }

        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x6e);
        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_PDF417, moduleSize));

        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x6f);
        // Module height must be 2 to 127 inclusive, or ERR_PARAM is thrown.
        if (moduleHeight < 2 || 127 < moduleHeight)
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "moduleHeight is invalid: " + moduleHeight);
        }
        cmd.Add((byte)moduleHeight);

        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x00);

        switch (mode2Dcode)
        {
            case Mode2Dcode.MODE_2DCODE_PDF417_STANDARD:
                cmd.Add(0x00);
                break;
            case Mode2Dcode.MODE_2DCODE_PDF417_COMPACT:
                cmd.Add(0x01);
                break;
            default:
                throw new PrinterException(ErrorCode.ERR_PARAM, "mode is invalid: " + mode2Dcode);
        }

        // The error correction level must be 0 to 8 as a byte value.
        if ((byte)errCorrect < 0 || 8 < (byte)errCorrect)
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "errCorrect is invalid: " + errCorrect);
        }
        cmd.Add((byte)errCorrect);

        // Row 0 (PDF417_ROW_AUTO) passes, and otherwise the row must be 3 to 90; columns below
        // follow the same rule with 1 to 30 and PDF417_COLUMN_AUTO.
        if (row != 0 && (row < 3 || 90 < row))
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "row is invalid: " + row);
        }
        cmd.Add((byte)row);

        if (col != 0 && (col < 1 || 30 < col))
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "col is invalid: " + col);
        }
        cmd.Add((byte)col);

        cmd.Add((byte)(data.Length % 256));
        cmd.Add((byte)(data.Length / 256));
        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}

	public  byte[] generateCmd_DATA_MATRIX(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        List<byte> cmd = new List<byte>();

        // Data Matrix row and column bytes come from a _Mode2Dcode built from the mode and
        // printer, not from the row and col arguments.
        _Mode2Dcode dataMatrixMode = new _Mode2Dcode(mode2Dcode, mPrinter);
        
        cmd.Add((byte)ALVIRIO_CMD.DC2); // prefix
        cmd.Add(0x3b); // prefix

        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_DATA_MATRIX, moduleSize));
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x02);
		
        cmd.Add(0x00);
        cmd.Add((byte)dataMatrixMode.getRow());
        cmd.Add((byte)dataMatrixMode.getCol());

        cmd.Add((byte)(data.Length % 256));
        cmd.Add((byte)(data.Length / 256));

        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}

	public byte[] generateCmd_MAXI(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        List<byte>  cmd = new List<byte>();
        
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x03);
		
		int i = 0;

        // Modes 2 and 3 copy a fixed-length leading block from data ahead of the counted
        // remainder; modes 4 and 5 send all of data as the remainder.
        switch (mode2Dcode)
        {
            case Mode2Dcode.MODE_2DCODE_MAXI_CODE_2:
                cmd.Add(0x02);

                int piCodeOptionLength = 3;
                int zipCharacterLength = 3;
                int zipCharacterExtensionLength = 9;

                // Mode 2 consumes 15 bytes: the first 6 must be digits and the next 9 are copied
                // unchecked. The digit check clamps to data.Length, but data[i++] throws
                // IndexOutOfRangeException if data has fewer than 15 bytes.
                checkIsDigit(data, i, piCodeOptionLength + zipCharacterLength);

                for (int j = 0; j < piCodeOptionLength + zipCharacterLength + zipCharacterExtensionLength; j++)
                {
                    cmd.Add(data[i++]);
                }

                break;

            case Mode2Dcode.MODE_2DCODE_MAXI_CODE_3:
                cmd.Add(0x03);

                int piCodeOptionLength2 = 3;
                int zipCharacterLength2 = 3;
                int zipCharacterExtensionLength2 = 6;

                checkIsDigit(data, i, piCodeOptionLength2 + zipCharacterLength2);
                // Mode 3 consumes 12 bytes: 6 digits, then 6 letters, digits or spaces.
                checkIsDigitOrCharacter(data, i + piCodeOptionLength2 + zipCharacterLength2, zipCharacterExtensionLength2);

                for (int j = 0; j < piCodeOptionLength2 + zipCharacterLength2 + zipCharacterExtensionLength2; j++)
                {
                    cmd.Add(data[i++]);
                }

                break;

            case Mode2Dcode.MODE_2DCODE_MAXI_CODE_4:
                cmd.Add(0x04);
                break;

            case Mode2Dcode.MODE_2DCODE_MAXI_CODE_5:
                cmd.Add(0x05);
                break;

            default:
                throw new PrinterException(ErrorCode.ERR_PARAM, "mode is invalid: " + mode2Dcode);
        }

        // The count byte covers only the bytes after the leading block. For example, mode 3 with
        // 20 bytes sends 20 - 12 = 8, then those 8 bytes.
        cmd.Add((byte)(data.Length - i));
        for (; i < data.Length; i++)
        {
            cmd.Add(data[i]);
        }
        
        return getBytes(cmd);
	}

	public byte[] generateCmd_GS_ST(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        // Every byte must be an ASCII digit. The 13-byte limit set in the constructor is enforced
        // by isSizeValid, not here.
        checkIsDigit(data);
        
        List<byte> cmd = new List<byte>();

        cmd.Add((byte)ALVIRIO_CMD.DC2); // prefix
        cmd.Add(0x3b); // prefix

        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_GS1_STACKED, moduleSize));
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x04);

        // The byte after 0x04 selects the GS1 variant: 0x00 here, 0x01 for omnidirectional and
        // 0x02 for expanded stacked.
        cmd.Add(0x00);
        
        cmd.Add((byte)data.Length);

        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}

	public byte[] generateCmd_GS_ST_OD(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        checkIsDigit(data);
        
        List<byte> cmd = new List<byte>();

        cmd.Add((byte)ALVIRIO_CMD.DC2); // prefix
        cmd.Add(0x3b); // prefix

        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_GS1_OMNI_DIRECTIONAL, moduleSize));
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x04);

        cmd.Add(0x01);

        // Omnidirectional height must be 33 to 255, so it fits the single byte sent.
        if (moduleHeight < 33 || 255 < moduleHeight)
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "moduleHeight is invalid: " + moduleHeight);
        }
        cmd.Add((byte)moduleHeight);

        cmd.Add((byte)data.Length);

        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}

	public byte[] generateCmd_GS_ES(byte[] data, Mode2Dcode mode2Dcode, ModuleSize2Dcode moduleSize, int moduleHeight, int col, int row, ErrorCorrect2Dcode errCorrect, mobileprinter.Mobileprinter.PrinterBase  mPrinter) {
        // Expanded stacked data is checked against its own character set instead of digits only.
        checkIsGs1ExpandedData(data);
        
        List<byte> cmd = new List<byte>();
        
        cmd.Add((byte)ALVIRIO_CMD.DC2); // prefix
        cmd.Add(0x3b); // prefix

        cmd.Add((byte)getModuleSize(Type2Dcode.TYPE_2DCODE_GS1_EXPANDED_STACKED, moduleSize));
        cmd.Add((byte)ALVIRIO_CMD.GS);
        cmd.Add(0x70);
        cmd.Add(0x04);

        cmd.Add(0x02);
        
        // Columns must be even and between 2 and 20: 4 passes, while 5 and 22 throw.
        if (col < 2 || 20 < col || col % 2 != 0)
        {
            throw new PrinterException(ErrorCode.ERR_PARAM, "col is invalid: " + col);
        }
        cmd.Add((byte)col);
        
        cmd.Add((byte)data.Length);
        foreach (byte b in data)
        {
            cmd.Add(b);
        }
        
        return getBytes(cmd);
	}


    /// <summary>
    /// Both bounds are inclusive. Returns false when size falls outside [dataSizeMin, dataSizeMax];
    /// a bound of -1 sets no limit.
    /// </summary>
    public bool isSizeValid(int size)
    {
        // With GS1 stacked limits of 13 and 13, size 12 fails the first test, 14 fails the second
        // and 13 passes; with both bounds -1, every size passes.
        if ((dataSizeMin != -1 && size < dataSizeMin) || (dataSizeMax != -1 && dataSizeMax < size))
        {
		    return false;
        }
        return true;
    }



    /// <summary>
    /// Maps the DEFAULT member to a concrete size, 4 for PDF417 and 6 for every other type; any
    /// other member is sent as its numeric value.
    /// </summary>
    public static int getModuleSize(Type2Dcode type, ModuleSize2Dcode moduleSize)
    {
        if (moduleSize == ModuleSize2Dcode.MODULE_SIZE_2DCODE_DEFAULT)
        {
            if (type == Type2Dcode.TYPE_2DCODE_PDF417)
                return 4;
            else
                return 6;
        }
        return (int)moduleSize;
    }

    private static byte[] getBytes(List<byte> cmd)
    {
        // Copies the accumulated list into an array of exactly its count.
        byte[] data = new byte[cmd.Count];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = cmd[i];
        }
        return data;
    }
    
    private static void checkIsDigit(byte[] data)
    {
        checkIsDigit(data, 0, data.Length);
    }

    private static void checkIsDigit(byte[] data, int offset, int length)
    {
        // The end index is clamped to data.Length, so a range past the end checks only the bytes
        // that exist. offset advances in step with i, so both index the same byte.
        for (int i = offset, iLimit = (data.Length < offset + length ? data.Length : offset + length); i < iLimit; i++)
        {
            if (!checkIsDigit(data[offset++]))
            {
                // Reports the absolute index and the byte in hex, logs the message, then throws
                // ERR_INVALID_DATA.
                string strError = string.Format("Invalid data at index {0:d}: {1:x2}", i, data[i]);
                Logging.e(TAG, "", strError);
                throw new PrinterException(ErrorCode.ERR_INVALID_DATA, strError);
            }
        }
    }

    private static bool checkIsDigit(byte b)
    {
        // Only ASCII '0' through '9' qualify.
        if (b < '0' || '9' < b)
        {
		    return false;
        }
        return true;
    }

    private static void checkIsDigitOrCharacter(byte[] data, int offset, int length)
    {
        for (int i = offset, iLimit = (data.Length < offset + length ? data.Length : offset + length); i < iLimit; i++)
        {
            // Accepted bytes are ASCII upper and lower case letters, digits and space.
            if (('A' > data[i] || data[i] > 'Z') &&
                ('a' > data[i] || data[i] > 'z') &&
                ('0' > data[i] || data[i] > '9') &&
                (' ' != data[i]))
            {
                string strError = String.Format("invalid char2: {0:x2}", data[i]);
                Logging.e(TAG, "", strError);
                throw new PrinterException(ErrorCode.ERR_INVALID_DATA, strError);
            }
        }
    }

    private static void checkIsGs1ExpandedData(byte[] data)
    {
        string strError;
        foreach (byte b in data)
        {
            // The nested range tests accept space through '"', '%' through '?', 'A' through 'Z',
            // '_', and 'a' through '{'. A byte outside all of them, such as '#' or '@', throws,
            // and empty data passes.
            if ((' ' > b) || (b > '"'))
            {
                if (('%' > b) || (b > '?'))
                {
                    if (('A'>b) || (b >'Z'))
                    {
                        if ('_' != b)
                        {
                            if (('a'>b) || (b >'{'))
                            {
                                strError = string.Format("invalid char2: {0:x2}", b);
                                Logging.e(TAG, "", strError);
                                throw new PrinterException(ErrorCode.ERR_INVALID_DATA, strError);
                            }
                        }
                    }
                }
            }
        }
    }
  }
}
