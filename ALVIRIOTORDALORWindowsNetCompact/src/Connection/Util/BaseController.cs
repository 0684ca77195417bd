using System;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    /// <summary>
    /// Base for the connection controllers: holds the shared flags and timeouts that the
    /// transport-specific writers poll while sending.
    /// </summary>
    public abstract class BaseController : Controller
    {
        private static readonly String TAG = typeof(BaseController).Name;
        /// <summary>
        /// Per-transport chunk sizes in bytes; the Wi-Fi writer sends in SEND_TCP_BUFFER_SIZE
        /// pieces.
        /// </summary>
        public const int SEND_BT_BUFFER_SIZE = 1320;
        public const int SEND_TCP_BUFFER_SIZE = 1460;
        public const int SEND_USB_BUFFER_SIZE = 1024;

        private PrinterModel printerModel;

        /// <summary>
        /// While true, a write started with stopIfResetting stops before its next chunk and reports
        /// CANCELED.
        /// </summary>
        protected internal bool resetFlag = false;
        /// <summary>
        /// Milliseconds; bounds both a whole write and the wait in reset() for a running write to
        /// finish.
        /// </summary>
        protected internal int writeTimeout = 10000;
        protected int responseTimeout = 10000;
        /// <summary>
        /// Set by write() and cleared by the writer when it ends; reset() spins on it, so every
        /// exit path of a write must clear it.
        /// </summary>
        protected internal bool isWriting = false;
        //Controllerでも必要
        public int writeBufferSize = 10485760;

        protected System.Threading.Thread reconnectThread = null;


        public enum WriteResult { SUCCESS, FAIL, CANCELED, TIMEOUT }
        public abstract int read(byte[] b);

        public abstract bool reconnect();
        public abstract String getAddress();
        public abstract bool isConnected();


        /// <summary>
        /// bufferSize replaces the 10485760 default and is the capacity the transporter allocates
        /// for its write buffer.
        /// </summary>
        public BaseController(PrinterModel model, int bufferSize)
        {
            this.printerModel = model;
            this.writeBufferSize = bufferSize;
        }

        public PrinterModel getPrinterModel()
        {
            return printerModel;
        }

        /// <summary>
        /// Set reset flag.
        /// </summary>
        /// <param name="b">
        /// true:Set flag on that Controller won't send any data to printer.
        /// false:Controller sends data as usual.</param>
        public void setResetFlag(bool b)
        {
            resetFlag = b;
            Logging.i(TAG, "", "Set reset flag " + b);
        }

        /// <summary>
        /// Set max waiting time of Write method -- (Processing of Write Controller)
        /// </summary>
        /// <param name="timeout">write timeout(milli second)</param>
        public void setWriteTimeout(int timeout)
        {
            this.writeTimeout = timeout;
        }

        /// <summary>
        /// Set max waiting time for a response from the printer.
        /// </summary>
        /// <param name="timeout">response timeout(milli second)</param>
        public void setResponseTimeout(int timeout)
        {
            this.responseTimeout = timeout;
        }

        /// <summary>
        /// Get write buffer max size.
        /// </summary>
        /// <returns>write buffer max size.</returns>
        public int getWriteBufferSize()
        {
            return this.writeBufferSize;
        }

        /// <summary>
        /// Sending data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="stopIfResetting">
        /// true:If reset flag is true, stop sending data.
        /// false:Don't care reset flag,keep sending data to end.</param>
        public virtual void write(byte[] data, bool stopIfResetting)
        {
            // Subclasses must call this before sending so reset() knows a write is in progress.
            isWriting = true;
        }

        /// <summary>
        /// Busy-waits with no sleep until the write ends; after writeTimeout ms it clears isWriting
        /// itself and goes on, so the reset command may be sent while a write is still running.
        /// </summary>
        public virtual void reset()
        {
            long startTime = PrinterManager.CurrentTimeMillis();

            while (isWriting)
            {
                if (PrinterManager.CurrentTimeMillis() - startTime > writeTimeout)
                {
                    isWriting = false;
                    Logging.w(TAG, getAddress(), "Stop writing timeout. Send reset command force.");
                    break;
                }
            }
        }

        public virtual void close()
        {

        }
    }
}
