/*
 * Drives a printer port for the controller base: the constructor opens a PortLPT on the given port
 * name and throws a PrinterException if that fails. Writes go through base.write and then _write,
 * which, holding syncObject, runs a TaskInfoUSB on a new thread, joins it and rethrows any
 * exception the task stored. The task sends the data in SEND_USB_BUFFER_SIZE pieces while watching
 * the base's resetFlag and writeTimeout. m_Open is the connection state read by isConnected and
 * getAddress; close and a device-not-connected read clear it, and reconnect closes and then
 * reopens through createConnection.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;

using System;
using System.Threading;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

/// <summary>
///  USB port communication control class
/// </summary>
public class UsbController : BaseController
{
    private static readonly string TAG = typeof(UsbController).Name;
    /// <summary>
    /// Set true only by a successful createConnection; cleared by close and by read when the port
    /// reports ERROR_DEVICE_NOT_CONNECTED.
    /// </summary>
    private bool m_Open = false;
    /// <summary>
    /// Set by reconnect after createConnection succeeds and cleared again at the end of reconnect
    /// once isConnected is true, so a call that opens the port leaves it false.
    /// </summary>
    private bool requestIsSent;
    /// <summary>
    /// Replaced by a new PortLPT on each createConnection call; reconnect sets it to null after
    /// closing.
    /// </summary>
    private PortLPT m_Port = null;
    private string portName;
    /// <summary>
    /// Lock taken by createConnection, _write and reset around port use, so a reset can't run in
    /// the middle of a write; read doesn't take it.
    /// </summary>
    private readonly object syncObject = new object();

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="portName">PortName</param>
    /// <param name="model">printer model</param>
    /// <param name="bufferSize">buffer size</param>
    /// <exception cref="PrinterException">If Failed Create.</exception>
    public UsbController(string portName, PrinterModel model, int bufferSize)
        : base(model, bufferSize)
    {
        // Stored before createConnection runs, since that method opens the port by this name.
        this.portName = portName;
        bool opened = this.createConnection();
        if (!opened)
        {
            throw new PrinterException(ErrorCode.ERR_INIT_FAILED, "Failed to connect USB device!");
        }
    }

    /// <summary>
    /// Access Method of IsConnected
    /// </summary>
    /// <returns>result of connection</returns>
    public override bool isConnected()
    {
        return this.m_Open;
    }

    /// <summary>
    /// Access Method of getAddress
    /// </summary>
    /// <returns>getAddress</returns>
    public override string getAddress()
    {
        // Returns a fixed label, not a device address; the log calls in this class pass it as
        // context, so it only shows whether m_Open is set.
        if (!this.isConnected())
        {
            return "No connection";
        }
        else
        {
            return "USB device";
        }
    }

    /// <summary>
    ///  create Connection
    /// </summary>
    /// <returns>Connection Was Successful.</returns>
    private bool createConnection()
    {
        Logging.i(TAG, this.getAddress(), "Open USB device and set up interface.");
        bool ret = false;
        int lpdwResult = 0; /* DEVICE_STATUS_SUCCESS*/
        // A second open on a live connection is refused; reconnect calls close first, so m_Open is
        // false by the time it gets here.
        if (this.m_Open)
        {
            Logging.e(TAG, this.getAddress(), "Connection is established.");
            return false;
        }

        lock (this.syncObject)
        {
            // m_Port is assigned before Open, so after a failed open it still holds the unopened
            // port while m_Open stays false.
            this.m_Port = new PortLPT();
            lpdwResult = this.m_Port.Open(this.portName);
            if (lpdwResult != 0)
            {
                Logging.e(TAG, this.getAddress(), "Connection is failed.");
                return false;
            }

            Logging.e(TAG, this.getAddress(), "m_Open = true;");
            this.m_Open = true;
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Read
    /// </summary>
    /// <param name="buffer">data</param>
    /// <returns>The number of received bytes.</returns>
    /// <exception cref="NullReferenceException">nullthrow</exception>
    /// <exception cref="IOException">nullthrow</exception>
    public override int read(byte[] buffer)
    {
        if (buffer == null)
        {
            throw new NullReferenceException("Buffer is null!");
        }

        // Only a missing m_Port is rejected; m_Open isn't consulted, so read relies on the port's
        // own result code.
        if (this.m_Port == null)
        {
            throw new System.IO.IOException("No connection exists!");
        }

        int size = 0;
        int lpdwResult = 0;
        try
        {
            // The full buffer length is the most that can be read; size receives the count
            // actually read and becomes the return value.
            lpdwResult = this.m_Port.Read(ref buffer, buffer.Length, ref size);
            // Only ERROR_DEVICE_NOT_CONNECTED marks the port as closed; other nonzero codes are
            // ignored and the byte count is still returned.
            if (((lpdwResult != 0))
                && (lpdwResult == PortLPT.ERROR_DEVICE_NOT_CONNECTED))
            {
                Logging.e(TAG, this.getAddress(), "m_Open = false;");
                this.m_Open = false;
            }
        }
        catch (Exception e)
        {
            // Any failure from the port is rethrown as an IOException that carries only the
            // original message.
            throw new System.IO.IOException(e.Message);
        }

        return size;
    }

    /// <summary>
    /// write
    /// </summary>
    /// <param name="data">data</param>
    /// <param name="stopIfResetting">stopIfResetting</param>
    public override void write(byte[] data, bool stopIfResetting)
    {
        // The base runs its part of write first; the port transfer follows only if base.write
        // returns normally.
        base.write(data, stopIfResetting);

        this._write(data, stopIfResetting);
    }

    /// <summary>
    /// _write
    /// </summary>
    /// <param name="data">data</param>
    /// <param name="stopIfResetting">stopIfResetting</param>
    public void _write(byte[] data, bool stopIfResetting)
    {
        try
        {
            if (!this.m_Open)
            {
                Logging.e(TAG, this.getAddress(), "Port not opened.");
                throw new System.IO.IOException("Port not opened!");
            }

            if (this.m_Port == null)
            {
                throw new System.IO.IOException("No connection exists!");
            }

            lock (this.syncObject)
            {
                try
                {
                    // The start time stamped here opens the writeTimeout window that call checks
                    // after each piece.
                    TaskInfoUSB task = new TaskInfoUSB(this, data, stopIfResetting);
                    task.currentTime = PrinterManager.CurrentTimeMillis();
                    // The thread is joined at once, so the caller blocks until the whole transfer
                    // ends; the task's outcome crosses back through task.ex and is rethrown on
                    // this thread.
                    Thread thread = new Thread(task.ThreadProc);
                    thread.Start();
                    thread.Join();
                    if (task.ex != null)
                    {
                        thread = null;
                        throw task.ex;
                    }

                    thread = null;
                    // Clears the flag after a successful send; the failure paths clear it inside
                    // TaskInfoUSB.
                    this.isWriting = false;
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }
        catch (Exception e)
        {
            throw;
        }
    }

    public override void reset()
    {
        // base.reset runs before the open checks below, so it happens even when the port is closed
        // and an IOException follows.
        base.reset();
        Logging.i(TAG, this.getAddress(), "Send reset command.");
        int lpdwResult = 0;
        if (!this.m_Open)
        {
            throw new System.IO.IOException("Port not opened!");
        }

        if (this.m_Port == null)
        {
            throw new System.IO.IOException("No connection exists!");
        }

        lock (this.syncObject)
        {
            try
            {
                // 0 from Reset means success; any other code throws.
                lpdwResult = this.m_Port.Reset();
                if (lpdwResult != 0)
                {
                    // A timeout result gives a timeout error instead of a plain IOException.
                    if (lpdwResult == PortLPT.ERROR_TIMEOUT)
                    {
                        throw new PrinterException(ErrorCode.ERR_TIMEOUT, "Write timeout!");
                    }

                    throw new System.IO.IOException();
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        Logging.i(TAG, this.getAddress(), "Send reset command.");
    }

    public override bool reconnect()
    {
        Logging.i(TAG, this.getAddress(), "USB reconnection is started ---------------------");
        // close clears m_Open, which createConnection requires before it will open a new port.
        this.close();
        if (this.m_Port != null)
        {
            this.m_Port = null;
        }

        if (!this.requestIsSent)
        {
            if (this.createConnection())
            {
                this.requestIsSent = true;
            }
            else
            {
                Logging.e(TAG, this.getAddress(), "No USB device found. Reconnect failed!");
            }
        }

        Logging.i(TAG, this.getAddress(), "--------------------- USB reconnection is finished.");
        if (this.isConnected())
        {
            this.requestIsSent = false;
        }

        // After close only createConnection can set m_Open, so this is true only if the port was
        // reopened during this call.
        return this.isConnected();
    }

    public override void close()
    {
        Logging.i(TAG, this.getAddress(), "Close USB controller.");
        // A closed controller may be opened again, so the flag is cleared with the port.
        if (this.m_Port != null)
        {
            this.m_Port.Close();
        }

        this.m_Open = false;
    }

    /// <summary>
    /// Class TaskInfo describe TaskInfo Class.
    /// </summary>
    public class TaskInfoUSB
    {
        public byte[] data = null;
        public bool stopIfResetting = false;
        private UsbController controller = null;
        private static readonly string SubTAG = typeof(TaskInfoUSB).Name;
        /// <summary>
        /// Start of the write window in milliseconds, set by _write before the thread starts.
        /// </summary>
        public long currentTime;
        /// <summary>
        /// Outcome handed back to _write: null on success, otherwise the exception that _write
        /// rethrows.
        /// </summary>
        public Exception ex = null;

        public TaskInfoUSB(UsbController controller, byte[] data, bool stopIfResetting)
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
                Logging.d(TAG, "", "call() in.");
                WriteResult ret = this.call();
                Logging.d(TAG, "", "call() out.");
                // FAIL maps to an IOException, CANCELED to ERR_CANCELED and TIMEOUT to
                // ERR_TIMEOUT, each also clearing isWriting; SUCCESS leaves ex null.
                if (ret == WriteResult.FAIL)
                {
                    this.controller.isWriting = false;
                    this.ex = new System.IO.IOException("Failed to send data!");
                }
                else if (ret == WriteResult.CANCELED)
                {
                    this.controller.isWriting = false;
                    this.ex = new PrinterException(ErrorCode.ERR_CANCELED, "Function is canceled.");
                }
                else if (ret == WriteResult.TIMEOUT)
                {
                    this.controller.isWriting = false;
                    this.ex = new PrinterException(ErrorCode.ERR_TIMEOUT, "Failed to send data.(Timeout!)");
                }
            }
            catch (Exception e)
            {
                // call catches every Exception itself, so this path covers failures outside it,
                // such as in logging; any exception caught here is kept in ex so that _write
                // rethrows it.
                if (e is System.IO.IOException)
                {
                    this.controller.isWriting = false;
                    string msg = "Failed to send data! " + e.Message;
                    Logging.e(SubTAG, this.controller.getAddress(), msg);
                }

                if (e is PrinterException)
                {
                    this.controller.isWriting = false;
                    string msg = "Write timeout(" + this.controller.writeTimeout + ")! " + e.Message;
                    Logging.e(SubTAG, this.controller.getAddress(), msg);
                }

                this.ex = e;
            }
        }

        public WriteResult call()
        {
            try
            {
                int SPP_MAX_SEND_PACKET = SEND_USB_BUFFER_SIZE;

                Logging.i(TAG, this.controller.getAddress(), "Total data size: " + this.data.Length);
                int sentLength = 0;
                int result = 0;
                byte[] head = null;
                // The port gets the same start time and timeout that the loop below checks.
                this.controller.m_Port.SetUserTimeout(this.currentTime, this.controller.writeTimeout);

                for (int i = 0; i < this.data.Length;)
                {
                    // Strict less-than sends the last piece through the else branch: with a piece
                    // size of 512 and 1024 bytes, i goes 0, 512, 1024, sending bytes 0–511 and
                    // then 512–1023.
                    if (i + SPP_MAX_SEND_PACKET < this.data.Length)
                    {
                        head = Arrays.copyOfRange(this.data, i, i + SPP_MAX_SEND_PACKET);
                        i = i + SPP_MAX_SEND_PACKET;

                    }
                    else
                    {
                        head = Arrays.copyOfRange(this.data, i, this.data.Length);
                        i = this.data.Length;
                    }

                    // The reset flag is checked before each piece is written; because i has
                    // already advanced, the logged size includes the piece that is not sent.
                    if (this.stopIfResetting && this.controller.resetFlag)
                    {
                        Logging.w(
                            TAG,
                            this.controller.getAddress(),
                            "Reset flag is true, stop sending.(send data size=" + i + ")");
                        this.controller.isWriting = false;
                        return WriteResult.CANCELED;
                    }

                    // Success is judged by the return code alone; any nonzero code stops the send
                    // with FAIL.
                    result = this.controller.m_Port.Write(head, head.Length, ref sentLength);
                    if (result != 0)
                    {
                        return WriteResult.FAIL;
                    }

                    string timeoutMessage;
                    // The timeout is checked only after a piece has been written and while data
                    // remains, so a single piece that blocks can run past it.
                    if (i < this.data.Length && PrinterManager.CurrentTimeMillis() - this.currentTime > this.controller.writeTimeout)
                    {
                        timeoutMessage = "Write timeout(" + this.controller.writeTimeout + ")! ";
                        Logging.e(string.Empty, string.Empty, timeoutMessage);
                        return WriteResult.TIMEOUT;
                    }

                    Logging.i(SubTAG, this.controller.getAddress(), "Data " + head.Length + " bytes sent.");
                    // A 10 ms pause follows every piece, the last one included.
                    System.Threading.Thread.Sleep(10);
                }

                Logging.i(SubTAG, this.controller.getAddress(), this.data.Length + " bytes had been sent.");
                return WriteResult.SUCCESS;
            }
            catch (PrinterException e)
            {
                // Both catch blocks return FAIL, so ThreadProc reports these as an IOException.
                Logging.e(SubTAG, this.controller.getAddress(), "Send failed: " + e);
                return WriteResult.FAIL;
            }
            catch (Exception ex)
            {
                Logging.e(SubTAG, this.controller.getAddress(), "Send failed: " + ex);
                return WriteResult.FAIL;
            }
        }
    }
}
