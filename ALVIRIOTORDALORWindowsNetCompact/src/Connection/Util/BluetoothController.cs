/*
 * Drives a printer connection over a Bluetooth client adapter: reads pass straight through, while
 * each write runs on its own worker thread that the caller joins, so write blocks until the whole
 * buffer is sent or the worker gives up. TaskInfoBT carries the data, the reset-abort choice and
 * the start time into that thread, sends the buffer in chunks, and hands its outcome back through
 * an exception field. isConnected needs both the adapter's own state and the m_Open flag, which
 * Connect sets and a zero-byte read clears. reset writes a fixed command directly on the adapter
 * and marks m_Reset, so a write that fails while a reset is going on is not reported as an error.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;

using InTheHand.Net.Sockets;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    /// <summary>
    /// The controller class of Bluetooth.
    /// </summary>
    public class BluetoothController : BaseController
    {
        private static readonly string TAG = typeof(BluetoothController).Name;

        /// <summary>
        /// Public so that TaskInfoBT can write and flush through it directly from the worker
        /// thread; created once in the constructor and closed by close.
        /// </summary>
        public BluetoothClientAdapter btAdapter;
        private String address = "";

        /// <summary>
        /// Sent unchanged as a single block by reset, outside the chunked worker and its reset-flag
        /// check.
        /// </summary>
        private readonly static byte[] RESET_CMD =
            { 0x13, 0x28, 0x72, 0x65, 0x73, 0x65, 0x74, 0x13,
              0x72, 0x65, 0x73, 0x65, 0x74, 0x29 };

        /// <summary>
        /// Set only by Connect, and only when the adapter reports a live link; cleared by read when
        /// it returns 0. isConnected needs it true as well as the adapter.
        /// </summary>
        private bool m_Open = false;
        /// <summary>
        /// Cleared at the start of each _write and set by reset; read after the worker ends so that
        /// an error raised while a reset was being sent is absorbed instead of thrown.
        /// </summary>
        private bool m_Reset = false;

        public BluetoothController(PrinterModel model, String address, int timeout, int bufferSize)
            : base(model, bufferSize)
        {
            this.address = address;

            // getAdapter is virtual and is called from this constructor, so an override in a
            // derived class runs before that class's own constructor body.
            btAdapter = getAdapter(address, timeout);
        }

        public override Boolean isConnected()
        {
            if (btAdapter != null)
            {
                bool isConn = btAdapter.IsConnected();
                if (!isConn)
                {
                    Logging.e(TAG, getAddress(),
                            "btAdapter.IsConnected() = false.");
                }
                if (!m_Open)
                {
                    Logging.e(TAG, getAddress(),
                            "m_Open = false.");
                }
                // Each failing condition is logged separately above, so a false result shows which
                // check failed.
                if (isConn && m_Open)
                {
                    return true;
                }

                return false;
            }

            Logging.e(TAG, getAddress(), "btAdapter is null.");
            return false;
        }

        public override String getAddress()
        {
            if (address != null)
            {
                return address;
            }

            return "";
        }

        public override int read(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new System.NullReferenceException("Buffer is null!");
            }

            Int32 ret = 0;
            // A return of 0 is taken as a lost link: m_Open is cleared, and isConnected returns
            // false from then on until Connect succeeds again.
            ret = btAdapter.Read(buffer);

            if (ret == 0)
            {
                /* Can not connect */
                m_Open = false;
            }

            return ret;
        }

        public override void write(byte[] data, bool stopIfResetting)
        {
            try
            {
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
            m_Reset = false;
            // The same start time goes to the worker, so both the per-chunk check there and the
            // total check below measure from here, thread start-up included.
            long _start = PrinterManager.CurrentTimeMillis();

            TaskInfoBT t = new TaskInfoBT(this, data, stopIfResetting);
            t.currentTime = _start;

            System.Threading.Thread thread = new Thread(t.ThreadProc);
            thread.Start();
            // Join makes the write synchronous, and the worker's ex field is read only after the
            // thread has ended.
            thread.Join();

            if (t.ex != null)
            {
                // If reset ran during this write, the worker's error is dropped and m_Reset is
                // cleared, so the method goes on to the timeout check instead of throwing
                // ERR_WRITE_FAULT.
                if (m_Reset)
                {
                    m_Reset = false;
                }
                else
                {
                    thread = null;
                    throw new PrinterException(ErrorCode.ERR_WRITE_FAULT, "Thread Exception!" + t.ex);
                }
            }
            
            thread = null;

            isWriting = false;

            // Checked even when the worker succeeded: with writeTimeout 5000, a send that finished
            // after 5200 ms still throws ERR_TIMEOUT.
            long spendTime = PrinterManager.CurrentTimeMillis() - _start;
            if (spendTime > writeTimeout)
            {
                String text;
                text = "Write timeout(" + writeTimeout + ")! : " + spendTime;
                Logging.e(TAG, getAddress(), text);
                throw new PrinterException(ErrorCode.ERR_TIMEOUT, text);
            }
        }

        public override void reset()
        {
            m_Reset = true;
            isWriting = false;

            Logging.i(TAG, getAddress(), "Send reset command.");
            // The reset command goes straight to the adapter and is flushed at once, without the
            // chunking or delay of the worker.
            btAdapter.Write(RESET_CMD, 0, RESET_CMD.Length);
            btAdapter.GetStream().Flush();

            clean();
        }

        public override Boolean reconnect()
        {
            Logging.i(TAG, address, "Bluetooth reconnection is started ---------------------");

            // Reconnect to same device in background
            BluetoothConnector.ConnectRunnable r = new BluetoothConnector.ConnectRunnable(this);

            // If reconnectThread is already set, no new thread starts and this call just waits on
            // the existing one.
            if (reconnectThread == null)
            {
                reconnectThread = new Thread(r.run);
                reconnectThread.Start();
            }

            reconnectThread.Join();
            reconnectThread = null;

            // Return the result of connection
            Logging.i(TAG, address, "--------------------- Bluetooth reconnection is finished.");
            // The result is read from isConnected after the thread ends, so it needs the adapter
            // connected and m_Open true.
            return isConnected();
        }

        private void clean()
        {
            Logging.i(TAG, address, "Clean up bluetooth connection.");
        }

        public override void close()
        {
            Logging.i(TAG, address, "Close bluetooth controller.");
            // Base cleanup runs first and the adapter is closed last.
            base.close();
            clean();
            btAdapter.Close();
        }

        /// <summary>
        /// Get NetworkStream
        /// </summary>
        /// <returns></returns>
        public NetworkStream GetStream()
        {
            return btAdapter.GetStream();
        }

        public void Connect()
        {
            btAdapter.Connect();

            if (btAdapter.IsConnected())
            {
                m_Open = true;
            }
            Logging.i(TAG, address, "Connect bluetooth. Client.Connected = " + m_Open);
        }

        protected virtual BluetoothClientAdapter getAdapter(String address, int timeout)
        {
            return new BluetoothClientAdapter(address, timeout);
        }
    }

    /// <summary>
    /// Holds one write's inputs and its result for the worker thread; ex stays null on success and
    /// otherwise carries the failure that _write inspects after Join.
    /// </summary>
    public class TaskInfoBT
    {
        public byte[] data;
        public bool stopIfResetting;
        private BluetoothController controller;
        public long currentTime;
        public Exception ex;
        private static readonly string SubTAG = typeof(TaskInfoBT).Name;

        public TaskInfoBT(BluetoothController controller, byte[] data, bool stopIfResetting)
        {
            this.controller = controller;
            this.data = data;
            this.stopIfResetting = stopIfResetting;
        }

        public void ThreadProc()
        {
            try
            {
                this.ex = null;

                // Each non-success result becomes an exception in ex: FAIL as IOException,
                // CANCELED as ERR_CANCELED and TIMEOUT as ERR_TIMEOUT.
                BaseController.WriteResult ret = call();
                if (ret == BaseController.WriteResult.FAIL)
                {
                    this.ex = new System.IO.IOException("Failed to send data!");
                }
                else if (ret == BaseController.WriteResult.CANCELED)
                {
                    this.ex = new PrinterException(ErrorCode.ERR_CANCELED, "Function is canceled.");
                }
                else if (ret == BaseController.WriteResult.TIMEOUT)
                {
                    controller.isWriting = false;
                    this.ex = new PrinterException(ErrorCode.ERR_TIMEOUT, "Failed to send data.(Timeout!)");
                }
            }
            catch (Exception e)
            {
                // call catches only IOException itself, so anything else thrown while sending
                // arrives here; IO, printer and timeout errors clear isWriting and are logged, and
                // every caught exception is stored in ex.
                if (e is IOException)
                {
                    controller.isWriting = false;
                    String text = "Failed to send data! " + e.Message;

                    Logging.e(SubTAG, controller.getAddress(), text);
                }

                if ((e is PrinterException) || (e is TimeoutException))
                {
                    controller.isWriting = false;
                    String text = "Write timeout!";

                    Logging.e(SubTAG, controller.getAddress(), text);
                }

                this.ex = e;
            }
        }

        public BaseController.WriteResult call()
        {
            try
            {
                int MAX_SEND = BaseController.SEND_BT_BUFFER_SIZE;
                int offset = 0;

                while (offset < data.Length)
                {   
                    // Checked before each chunk, so a reset noticed mid-send stops at a chunk
                    // boundary, and the log gives how many bytes had gone out.
                    if (stopIfResetting == true && controller.resetFlag == true)
                    {
                        Logging.w(SubTAG, controller.getAddress(),
                                "Reset flag is true, stop sending.(send data size="
                                        + offset + ")");
                        controller.isWriting = false;
                        return BaseController.WriteResult.CANCELED;
                    }

                    // With a chunk size of 1024 and 2500 bytes, chunks of 1024, 1024 and 452 are
                    // sent; with exactly 2048 bytes the second chunk takes the else branch and
                    // sends the last 1024.
                    if (offset + MAX_SEND < data.Length)
                    {
                        controller.btAdapter.Write(data, offset, MAX_SEND);
                        controller.btAdapter.Flush();
                        offset += MAX_SEND;
                        
                    }
                    else
                    {
                        controller.btAdapter.Write(data, offset, data.Length - offset);
                        controller.btAdapter.Flush();
                        offset = data.Length;
                    }

                    // The timeout is measured from the start of the whole send, not per chunk, and
                    // is checked only after a chunk has been written and while data remains.
                    if (offset < data.Length && PrinterManager.CurrentTimeMillis() - currentTime > controller.writeTimeout)
                    {
                        String text;
                        text = "Write timeout(" + controller.writeTimeout + ")! ";
                        Logging.e("", "", text);
                        return BaseController.WriteResult.TIMEOUT;
                    }
                    // A 10 ms pause follows every chunk, the last one included.
                    Thread.Sleep(10);
                }

                // Empty data skips the loop and reports SUCCESS without writing anything.
                return BaseController.WriteResult.SUCCESS;
            }
            catch (IOException e)
            {
                Logging.e(SubTAG, controller.getAddress(), "Send failed: " + e);
                return BaseController.WriteResult.FAIL;
            }
        }
    }
}
