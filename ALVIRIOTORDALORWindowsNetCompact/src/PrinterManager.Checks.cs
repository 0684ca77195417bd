/*
 * Shared helpers for the printer manager. The argument checks log with clientAddress and throw
 * PrinterException: ERR_PARAM for range and enum failures, or the code the caller passes for null
 * and empty values. The file also holds a millisecond clock, the text that locates an exception
 * for the log, and a request that waits for the printer's reply. WriteAndWaitResponse reads the
 * transporter's write pointer before sending and treats any later movement of it as the reply
 * arriving.
 */
using System;
using System.Diagnostics;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// Parameter checks, the request/response exchange and the clock shared by the other parts.
    /// </summary>
    public partial class PrinterManager : AbstractManager
    {
        private static readonly string TAG = typeof(PrinterManager).Name;

        /// <summary>
        /// Milliseconds from a steady clock; only differences between two readings are meaningful.
        /// </summary>
        public static long CurrentTimeMillis()
        {
            // Divides ticks by ticks per millisecond. Example: a frequency of 3,000,000 gives 3000
            // ticks per ms, so a timestamp of 9,000,000 reads as 3000 ms.
            return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
        }

        /// <summary>
        /// When T is a non-nullable value type, the comparison with null is always false, so this
        /// check only acts on references and nullable values.
        /// </summary>
        private void checkNull<T>(T value, ErrorCode errorCode, string message)
        {
            if (value == null)
            {
                Logging.e(TAG, clientAddress, message);
                throw new PrinterException(errorCode, message);
            }
        }

        private void checkNullOrEmpty(byte[] value, ErrorCode errorCode, string message)
        {
            if (value == null || value.Length == 0)
            {
                Logging.e(TAG, clientAddress, message);
                throw new PrinterException(errorCode, message);
            }
        }

        private void checkNullOrEmpty(string value, ErrorCode errorCode, string message)
        {
            if (String.IsNullOrEmpty(value))
            {
                Logging.e(TAG, clientAddress, message);
                throw new PrinterException(errorCode, message);
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and the bad value is appended directly to message.
        /// </summary>
        private void checkRange(int value, int min, int max, string message)
        {
            if (value < min || value > max)
            {
                Logging.e(TAG, clientAddress, message + value);
                throw new PrinterException(ErrorCode.ERR_PARAM, message + value);
            }
        }

        private void checkRangePrinterInformation(PrinterInformation prnInfo)
        {
            checkMember(prnInfo, "PrinterInformation is invalid: ");
        }

        private void checkRangeRotate(Rotate rotate)
        {
            checkMember(rotate, "rotate is invalid: ");
        }

        private void checkRangeRotateBarcode(Rotate rotate)
        {
            checkMember(rotate, "rotate is invalid: ");
            // This runs after the enum check has passed. On printers without barcode rotation,
            // only ROTATE_CURRENT and ROTATE_NONE are accepted.
            if (!mPrinter.BARCODE_ROTATE_CAPABILITY && rotate != Rotate.ROTATE_CURRENT && rotate != Rotate.ROTATE_NONE)
            {
                Logging.e(TAG, clientAddress, "rotate is invalid: " + rotate);
                throw new PrinterException(ErrorCode.ERR_PARAM, "rotate is invalid: " + rotate);
            }
        }

        private void checkMember<T>(T value, string message)
        {
            // Enum.IsDefined rejects integers cast to the enum without a matching member; a
            // combination of flag bits that is not itself a named member also fails.
            if (!Enum.IsDefined(typeof(T), value))
            {
                Logging.e(TAG, clientAddress, message + value);
                throw new PrinterException(ErrorCode.ERR_PARAM, message + value);
            }
        }

        private void checkMonitoring()
        {
            if (!transporter.isMonitoring())
            {
                string message = "The printer is not monitored.";
                Logging.e(TAG, clientAddress, message);
                throw new PrinterException(ErrorCode.ERR_NOT_MONITORING, message);
            }
        }

        /// <summary>
        /// Where the exception was thrown, for the log.
        /// </summary>
        private static string getClassLine(Exception e)
        {
            // Frame 0 of an exception's trace is the method that threw. File name and line are
            // filled only when debug symbols are available; otherwise they print as empty and 0.
            StackFrame frame = new StackTrace(e, true).GetFrame(0);
            if (frame == null || frame.GetMethod() == null)
            {
                return "";
            }
            return " at " + frame.GetMethod().DeclaringType.Name + "." + frame.GetMethod().Name
                + "(" + frame.GetFileName() + ":" + frame.GetFileLineNumber() + ")";
        }

        private void outputDeviceInfo()
        {
            Logging.i(TAG, clientAddress, "OS: " + Environment.OSVersion + ", CLR: " + Environment.Version
                + ", Memory: " + GC.GetTotalMemory(false) + " bytes");
        }

        /// <summary>
        /// Sends data and returns at most readSize bytes of the reply that the printer puts into
        /// the receive ring after it, waiting up to the response timeout.
        /// </summary>
        private byte[] WriteAndWaitResponse(byte[] data, int readSize, bool immediately, bool stopIfResetting)
        {
            // The pointer is read before sending, so a reply that arrives while _write is still
            // running is not missed.
            int ptr = transporter.getWritePointerLocation();
            _write(data, 0, mWriteTimeout, immediately, stopIfResetting);

            // The response wait starts only after _write returns, so time spent writing does not
            // count against mResponseTimeout.
            long startTime = CurrentTimeMillis();
            // Polls every 10 ms and returns as soon as anything has been written to the ring after
            // ptr, even if fewer than readSize bytes have come so far.
            while (CurrentTimeMillis() - startTime < mResponseTimeout)
            {
                if (transporter.getWritePointerLocation() != ptr)
                {
                    return transporter.copyFromRing(ptr, readSize);
                }
                System.Threading.Thread.Sleep(10);
            }
            string message = "No response from the printer: timeout(" + mResponseTimeout + " msec)";
            Logging.e(TAG, clientAddress, message);
            throw new PrinterException(ErrorCode.ERR_TIMEOUT, message);
        }
    }
}
