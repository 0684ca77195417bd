using System;
using System.Text;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// The request for one printer information item and the reading of its reply. A reply is a
    /// header byte, the data and a closing NUL; numbers come as decimal digits, strings as text.
    /// The NV key code list carries a continuation marker after its header (65: another block
    /// follows).
    /// </summary>
    public class _PrinterInformation
    {
        private PrinterInformation info;

        public _PrinterInformation(PrinterInformation info)
        {
            this.info = info;
        }

        /// <summary>
        /// NV memory items: GS ( L 2 0 48 fn, the key code list GS ( L 4 0 48 64 'K' 'C'.
        /// Maintenance counters: GS g 2 0 nL nH. The ID and font texts: GS I n.
        /// </summary>
        public byte[] getCommand()
        {
            const byte GS = (byte)ALVIRIO_CMD.GS;
            int item = (int)info;
            switch (info)
            {
                case PrinterInformation.GET_NV_MEM_KEYCODE_LIST:
                    return new byte[] { GS, (byte)'(', (byte)'L', 4, 0, 48, 64, (byte)'K', (byte)'C' };
                case PrinterInformation.GET_NV_MEM_CAP:
                case PrinterInformation.GET_NV_MEM_REM_CAP:
                case PrinterInformation.GET_REM_USER_MEM_CAP:
                case PrinterInformation.GET_REM_USER_MEM_CAP_DEFRAG:
                case PrinterInformation.GET_FUNC_SET_RESP:
                    return new byte[] { GS, (byte)'(', (byte)'L', 2, 0, 48, (byte)item };
            }
            if (item >= 100 && item < 200)
            {
                // 100 to 105 ask for counters 20 to 25.
                return new byte[] { GS, (byte)'g', (byte)'2', 0, (byte)(item - 80), 0 };
            }
            // 50 to 59 ask for IDs 65 to 74, 301 to 306 for 97 to 102, 351 to 356 for 113 to 118.
            int id = (item < 100) ? item + 15 : (item < 350) ? item - 204 : item - 238;
            return new byte[] { GS, (byte)'I', (byte)id };
        }

        /// <summary>
        /// Capacities, counters and the downloaded font's data size are numbers.
        /// </summary>
        public bool hasNumber()
        {
            switch (info)
            {
                case PrinterInformation.GET_NV_MEM_CAP:
                case PrinterInformation.GET_NV_MEM_REM_CAP:
                case PrinterInformation.GET_REM_USER_MEM_CAP:
                case PrinterInformation.GET_REM_USER_MEM_CAP_DEFRAG:
                case PrinterInformation.GET_FFONT_DATA_SIZE:
                    return true;
            }
            return (int)info >= 100 && (int)info < 200;
        }

        /// <summary>
        /// The printer ID and font texts are strings.
        /// </summary>
        public bool hasString()
        {
            return (int)info >= 50 && !hasNumber();
        }

        /// <summary>
        /// The data between the header byte and the closing NUL; null when there is none.
        /// </summary>
        public static byte[] handleHexCodeResponse(byte[] response)
        {
            if (response == null || response.Length < 2)
            {
                return null;
            }
            int end = (response[response.Length - 1] == 0) ? response.Length - 1 : response.Length;
            byte[] data = new byte[end - 1];
            Array.Copy(response, 1, data, 0, data.Length);
            return data;
        }

        public static int handleNumberResponse(byte[] response)
        {
            string digits = handleStringResponse(response);
            int number;
            if (!Int32.TryParse(digits, out number))
            {
                throw new PrinterException(ErrorCode.ERR_ACCESS, "Not a number response: " + digits);
            }
            return number;
        }

        public static string handleStringResponse(byte[] response)
        {
            byte[] data = handleHexCodeResponse(response);
            if (data == null)
            {
                throw new PrinterException(ErrorCode.ERR_ACCESS, "Empty response!");
            }
            return Encoding.ASCII.GetString(data);
        }
    }
}
