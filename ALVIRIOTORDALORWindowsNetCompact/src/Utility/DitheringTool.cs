/*
 * Turns packed colour pixels into a 1-bit image, eight pixels per byte with the leftmost pixel in
 * the high bit, using error diffusion with weights 7/16, 3/16, 5/16 and 1/16. dither first
 * converts each pixel to a brightness of 0–255, then walks the rows from top to bottom, carrying
 * error in two float rows. The static helpers stand apart: generatePrintImageCommand puts two
 * fixed command headers holding the size in front of the image bytes, and createRowBitData packs
 * one row, setting a bit for each pixel whose low 24 bits are zero.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

using System;

/// <summary>
/// Dithering Process Tool
/// </summary>
public class DitheringTool
{
    private static readonly string TAG = typeof(DitheringTool).Name;
    private readonly int width;
    private readonly int bitWidth;
    private readonly int height;

    private int[] pixels;
    private readonly int PIXELS_BITS = 8;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="w">width</param>
    /// <param name="h">height</param>
    /// <param name="ps">pixel</param>
    public DitheringTool(int w, int h, int[] ps)
    {
        this.width = w;
        // Bytes per row, rounded up: width 10 gives (10 + 7) / 8 = 2.
        this.bitWidth = (this.width + (this.PIXELS_BITS - 1)) / this.PIXELS_BITS;
        this.height = h;
        this.pixels = ps;
    }

    /// <summary>
    /// Dithering Process
    /// </summary>
    /// <returns>dithered pixel</returns>
    public byte[] dither()
    {
        Logging.i(TAG, "", "dither() start -------------------");
        Logging.i(TAG, "", "Get brightness information ...");
        // brightness has one entry per pixel, indexed as x + y * width, so pixels must hold at
        // least width * height values.
        int[] brightness = new int[this.pixels.Length];
        this.generateBrightnessPixelsToByteArray(brightness);
        // errorRows[0] holds the error carried into the current row and errorRows[1] the error for
        // the next row; width + 1 entries keep the x + 1 writes at the last column in range.
        float[][] errorRows = new float[2][];
        errorRows[0] = new float[this.width + 1];
        errorRows[1] = new float[this.width + 1];

        byte[] data = new byte[this.bitWidth * this.height];
        Logging.i(TAG, "", "Start dither process ...");
        for (int y = 0; y < this.height; y++)
        {
            for (int x = 0; x < this.width; x++)
            {
                int r = x / this.PIXELS_BITS + (this.bitWidth * y);
                float err;
                float old = brightness[x + (y * this.width)] + errorRows[0][x];
                // A value under 128 in magnitude sets the bit and keeps its whole value as error;
                // otherwise the bit is cleared and the error is old − 255, so 200 leaves −55.
                if (Math.Abs(old) < 128)
                {
                    data[r] |= (byte)(128 >> x % this.PIXELS_BITS);
                    err = old;
                }
                else
                {
                    data[r] &= (byte)~(128 >> x % this.PIXELS_BITS);
                    err = old - 255F;
                }

                errorRows[0][x + 1] += err * 7F / 16F;
                if (x > 0)
                {
                    errorRows[1][x - 1] += err * 3F / 16F;
                }

                errorRows[1][x] += err * 5F / 16F;
                errorRows[1][x + 1] += err / 16F;
            }

            // After each row, the next-row error becomes the current row's error and the next row
            // starts from zero.
            errorRows[1].CopyTo(errorRows[0], 0);
            Array.Clear(errorRows[1], 0, errorRows[1].Length);
        }

        Logging.i(TAG, "", "dither() finished -------------------");
        return data;
    }

    /// <summary>
    /// Red comes from the low byte, green from the next and blue from the third, and the top byte
    /// is ignored; brightness is the square root of the weighted sum of squares, so pure red 255
    /// gives sqrt(0.299 × 65025) ≈ 139, and white gives 255 because the weights sum to 1.
    /// </summary>
    private void generateBrightnessPixelsToByteArray(int[] data)
    {
        int bitMask = 255;
        Logging.i(TAG, "", "generateBrightnessPixelsToByteArray() start -------------------");
        for (int j = 0; j < data.Length; j++)
        {
            int red = this.pixels[j] & bitMask;
            int green = (this.pixels[j] >> 8) & bitMask;
            int blue = (this.pixels[j] >> 16) & bitMask;

            int tmp = (int)Math.Sqrt(0.299 * red * red + 0.587 * green * green + 0.114 * blue * blue);
            data[j] = tmp & bitMask;
        }

        Logging.i(TAG, "", "generateBrightnessPixelsToByteArray() finished -------------------");
    }

    /// <summary>
    /// access method of getBitWidth()
    /// </summary>
    /// <returns>getBitWidth</returns>
    public int getBitWidth()
    {
        return this.bitWidth;
    }

    /// <summary>
    /// access method of getPixelWidth()
    /// </summary>
    /// <returns>getPixelWidth</returns>
    public int getPixelWidth()
    {
        return this.width;
    }

    /// <summary>
    /// access method of getPixelHeight
    /// </summary>
    /// <returns>getPixelHeight</returns>
    public int getPixelHeight()
    {
        return this.height;
    }

    /// <summary>
    /// generate Print Image Command
    /// </summary>
    /// <param name="data">data</param>
    /// <param name="width">width</param>
    /// <param name="height">height</param>
    /// <param name="isCompressed">isCompressed</param>
    /// <returns>command data</returns>
    public static byte[] generatePrintImageCommand(byte[] data, int width, int height, bool isCompressed)
    {
        Logging.i(TAG, "", "generatePrintImageCommand() start -------------------");
        byte[] prefixCmd = new byte[] { (byte)ALVIRIO_CMD.DC2, 61, 1 };
        // Each size is split into a low byte and a count of 256s capped at 255: width 832 gives x
        // = 64 and blockX = 3.
        int blockX = width / 256 > 255 ? 255 : width / 256;
        int x = width % 256;

        int blockY = height / 256 > 255 ? 255 : height / 256;
        int y = height % 256;

        byte[] rasterCmd = new byte[] { (byte)ALVIRIO_CMD.GS, 118, 48, 0, 0, 0, 0, 0 };
        rasterCmd[4] = (byte)x;
        rasterCmd[5] = (byte)blockX;
        rasterCmd[6] = (byte)y;
        rasterCmd[7] = (byte)blockY;

        // Compression changes only byte 3 of the raster header, from 0 to 64.
        if (isCompressed)
        {
            rasterCmd[3] = 64;
        }

        int size = prefixCmd.Length + rasterCmd.Length + data.Length;
        byte[] tmp = new byte[size];
        int index = 0;

        Logging.i(TAG, "", "Copy prefix command ...");
        Array.Copy(prefixCmd, 0, tmp, index, prefixCmd.Length);
        index = index + prefixCmd.Length;
        Logging.i(TAG, "", "Copy raster command ...");
        Array.Copy(rasterCmd, 0, tmp, index, rasterCmd.Length);
        index = index + rasterCmd.Length;
        Logging.i(TAG, "", "Copy image data ...");
        Array.Copy(data, 0, tmp, index, data.Length);
        index = index + data.Length;

        Logging.i(TAG, "", "generatePrintImageCommand() finished -------------------");
        return tmp;
    }

    /// <summary>
    /// create Row Bit Data
    /// </summary>
    /// <param name="data">data</param>
    /// <param name="width">width</param>
    /// <param name="row">row</param>
    /// <returns>RowBitData</returns>
    public static byte[] createRowBitData(int[] data, int width, int row)
    {
        // Row bytes are rounded up; fw is the number of pixels in the partial last byte.
        int byteWidth = width / 8;
        int fw = width % 8;
        if (fw != 0)
        {
            byteWidth++;
        }

        byte[] rowData = new byte[byteWidth];
        int index = 0;
        int end;
        // end is clamped to data.Length, so a short final row stops at the end of the data.
        if (data.Length >= (width * (row + 1)))
        {
            end = width * (row + 1);
        }
        else
        {
            end = data.Length;
        }

        // Subtracting 7 lets the loop below read eight pixels from i without passing end: width
        // 11, row 0 gives end 4, so only pixels 0–7 form a full byte.
        end = end - 7;

        int padBits;
        if (fw != 0)
        {
            padBits = 8 - fw;
        }
        else
        {
            padBits = 0;
        }

        int i = width * row;
        while (i < end)
        {
            byte tk = 0;
            // Masking with 0x00ffffff ignores the top byte, so a bit is set only for pixels whose
            // other three bytes are all zero.
            if ((data[i + 0] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x80);
            }

            if ((data[i + 1] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x40);
            }

            if ((data[i + 2] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x20);
            }

            if ((data[i + 3] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x10);
            }

            if ((data[i + 4] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x08);
            }

            if ((data[i + 5] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x04);
            }

            if ((data[i + 6] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x02);
            }

            if ((data[i + 7] & 0x00ffffff) == 0)
            {
                tk = (byte)(tk + 0x01);
            }

            rowData[index] = tk;

            index++;

            i = i + 8;
        }

        if (padBits > 0)
        {
            int tk = 0;
            // end is restored so the leftover loop reads the remaining pixels one bit at a time,
            // pixels 8–10 in the width-11 case.
            end = end + 7;
            while (i < end)
            {
                if ((data[i] & 0x00ffffff) == 0)
                {
                    tk = (tk << 1) + 1;
                }
                else
                {
                    tk = (tk << 1);
                }

                i++;
            }

            // Left-align the leftover bits; with 3 pixels left, padBits = 5 and the bits move to
            // the top of the byte.
            tk = tk << padBits;
            rowData[index] = (byte)(tk & 0xff);
        }

        return rowData;
    }
}
