/*
 * Wi-Fi implementation of BaseController that wraps a WiFiClientAdapter for one address. Writes
 * and resets each run on a newly created thread through a TaskInfoWiFi object; the caller joins
 * that thread and rethrows whatever the worker stored in ex, so both calls block until they
 * finish. Reconnection disconnects the old adapter, builds and connects a new one on a background
 * thread, then polls isConnected for up to 30 seconds. TaskInfoWiFi reads the public Adapter and
 * the reset byte arrays directly.
 */
using System;

using System.Threading;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public class WiFiController : BaseController
    {
        private static readonly String TAG = typeof(WiFiController).Name;

        /// <summary>
        /// TIIMEOUT is what callReset returns when the reply is shorter than RESET_RESP.
        /// </summary>
        public enum ResetResult { SUCCESS, WRITE_FAULT, TIIMEOUT };

        private String address;



        /// <summary>
        /// Replaced by Connect and set to null by close; isConnected checks it for null first.
        /// </summary>
        public WiFiClientAdapter Adapter;

        private readonly Object syncObject = new Object();


        /// <summary>
        /// Request sent by TaskInfoWiFi.callReset; RESET_RESP is the exact reply it must receive,
        /// and its length sets how many bytes are requested back.
        /// </summary>
        public readonly byte[] RESET_CMD = {0x53, 0x49, 0x49, 0x00, 0x00, (byte)0xc0, 0x40, 0x00, 0x00, 0x00, 0x00, 0x08,
                                            0x00};
        public readonly byte[] RESET_RESP = {0x53, 0x49, 0x49, 0x00, 0x00, (byte)0xc1, 0x40, 0x00, 0x00, 0x00, 0x00, 0x08,
                                             0x00};

        public WiFiController(PrinterModel model, String ad, int bufferSize)
            : base(model, bufferSize)
        {
            address = ad;
            Adapter = new WiFiClientAdapter(address);
        }

        public override bool isConnected()
        {
            // All three must hold; a null adapter or address reports disconnected instead of
            // throwing.
            if ((Adapter != null) && (Adapter.IsConnected()) && (address != null))
            {
                return true;
            }
            return false;
        }

        public override String getAddress()
        {
            if (address != null)
            {
                return address;
            }
            // Returns an empty string instead of null.
            return "";
        }

        public override int read(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new NullReferenceException("Buffer is null!");
            }

            // Reads only when connected; otherwise an IOException, so callers see a missing
            // connection the same way as a failed read.
            if (isConnected())
            {
                return Adapter.Read(buffer);
            }
            else
            {
                throw new System.IO.IOException("Connection does not exist!");
            }
        }

        public override void write(byte[] data, bool stopIfResetting)
        {
            try
            {
                // base.write sets isWriting before the worker starts; BaseController.reset waits
                // on that flag.
                base.write(data, stopIfResetting);

                _write(data, stopIfResetting);
            }
            catch (Exception)
            {
                throw;
            }
        }


        private void _write(byte[] data, bool stopIfResetting)
        {
            try
            {
                TaskInfoWiFi ti = new TaskInfoWiFi(this, data, stopIfResetting);
                // Stamped before the thread starts, so thread startup counts toward writeTimeout.
                ti.currentTime = PrinterManager.CurrentTimeMillis();
                Thread thread = new Thread(new ThreadStart(ti.ThreadProc));
                thread.Start();
                thread.Join();

                if (ti.ex != null)
                {
                    thread = null;
                    // The worker's exception is rethrown on the caller's thread.
                    throw ti.ex;
                }

                thread = null;
                isWriting = false;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Waits for writing to end, then sends the reset command and checks the response.
        /// </summary>
        public override void reset()
        {
            try
            {
                // Waits up to writeTimeout for an ongoing write to finish, forcing isWriting off
                // if it does not, before the reset command is sent.
                base.reset();

                // Uses responseTimeout, which DataTransporter.startReset sets through
                // setResponseTimeout, as the reply wait.
                TaskInfoWiFi ti = new TaskInfoWiFi(this, responseTimeout);

                Thread thread = new Thread(new ThreadStart(ti.ThreadProcReset));
                thread.Start();
                thread.Join();

                if (ti.ex != null)
                {
                    thread = null;
                    throw ti.ex;
                }

                thread = null;
                Thread.Sleep(100);
            }
            catch (Exception)
            {
                throw;
            }
        }



        public override bool reconnect()
        {
            Logging.i(TAG, getAddress(), "WiFi reconnection is started ---------------------");

            bool isSuccess = false;

            try
            {
                // Disconnects the old adapter first; an IOException here is logged and
                // reconnection goes on.
                clean();

            }
            catch (System.IO.IOException)
            {
                Logging.e(TAG, getAddress(), "Failed to clean up previous socket. Ignore it.");
            }


            // Starts Connect on a background thread only if none is pending, then joins it, so
            // reconnect blocks until the connect attempt returns.
            if (reconnectThread == null)
            {
                reconnectThread = new Thread(new ThreadStart(Connect));
                reconnectThread.IsBackground = true;
                reconnectThread.Start();
                Thread.Sleep(100);
            }

            reconnectThread.Join();
            reconnectThread = null;

            long startTime = PrinterManager.CurrentTimeMillis();
            // Polls isConnected without sleeping for up to 30000 ms; true on the first success,
            // false once the window passes.
            while (PrinterManager.CurrentTimeMillis() - startTime < 30000)
            {
                if (isConnected())
                {
                    isSuccess = true;
                    Logging.i(TAG, getAddress(), "--------------------- WiFi reconnection is finished.1");
                    break;
                }
            }

            Logging.i(TAG, getAddress(), "--------------------- WiFi reconnection is finished.2");

            return isSuccess;
        }


        private void clean()
        {
            try
            {
                // syncObject keeps clean calls from overlapping; the adapter is disconnected only
                // when it holds a client.
                lock (syncObject)
                {
                    Logging.i(TAG, getAddress(), "Clean up WiFi connection.");

                    if (Adapter.client != null)
                    {
                        Adapter.Disconnect();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void close()
        {
            try
            {
                Logging.i(TAG, getAddress(), "Close WiFi controller.");

                base.close();
                clean();
                // Dropped after clean so isConnected reports false.
                Adapter = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Connect()
        {


            try
            {
                // Builds a fresh adapter on each call; exceptions from construction or connect are
                // swallowed, so reconnect learns of failure only through isConnected.
                Adapter = new WiFiClientAdapter(address);

                Adapter.Connect();

            }
            catch (Exception)
            {
            }
        }
    }
}
