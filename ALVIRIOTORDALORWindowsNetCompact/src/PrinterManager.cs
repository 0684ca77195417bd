/*
 * Manages one connection to a mobile printer over TCP, Bluetooth or USB, and offers open, close,
 * status, callback, read and write operations on it. Open picks a model-specific command builder,
 * wraps a connector in a data transporter for the chosen interface, starts the transporter's
 * receiving and monitoring thread, then polls until the printer reports online and a status
 * request succeeds; on any failure it tears the transporter down. The transporter, mPrinter and
 * isOpened are the shared state that the other calls check through assertConnection before they
 * touch the printer. Close sends a response request, scans the transporter's receive ring for the
 * reply byte, then clears all of that state. Writes funnel through _write, which sends the bytes
 * from the given offset onward, while Read and GetReadSize draw from the same receive ring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;
using mobileprinter.Mobileprinter;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
	/// <summary>
	/// Class for managing a printer.<br>
	/// 
	/// This class provides the methods and constants to access printer.<br>
	/// With this class, applications can use the mobile printer.<br>
	/// 
	/// Close the connection of this class to release the printer resource while an application is not required.
	/// </summary>
	public partial class PrinterManager : AbstractManager
	{
        private const int TIMEOUT_MAXIMUM = 90000; // 90 sec.
        private const int TIMEOUT_MINIMUM = 1000; // 1 sec.

        /// <summary>
        /// Connect to the printer timeout (msec)
        /// </summary>
        public const int OPEN_TIMEOUT = 5000;

        /// <summary>
        /// Wifi connect timeout (msec)
        /// </summary>
        public const int CONNECT_TIMEOUT = 3000; // 3 sec.

        /// <summary>
        /// Wifi reconnect timeout (msec)
        /// </summary>
        public const int RECONNECT_TIMEOUT = 30000; // 30 sec.

        /// <summary>
        /// Bounds, in seconds, that Open clamps the TCP socket keeping time to: 30 becomes 60, 600
        /// becomes 300, and 120 is kept as given.
        /// </summary>
        private const int SOCKET_KEEPING_TIMEOUT_MAXIMUM = 5 * 60; // 5 min.
        private const int SOCKET_KEEPING_TIMEOUT_MINIMUM = 1 * 60; // 1 min.

        /// <summary>
        /// Write checks the whole array length against BINARY_BYTES_MAX before the offset is
        /// applied, so a 20000-byte array is refused even when the offset leaves fewer than 16384
        /// bytes to send.
        /// </summary>
        private const int BINARY_BYTES_MIN = 1;
        private const int BINARY_BYTES_MAX = 16384; // 16kBytes

        /// <summary>
        /// 4kBytes
        /// </summary>
        public const int BUFFER_SIZE = 4096; // 4kBytes

        /// <summary>
        /// PrintText applies this limit to the encoded bytes, not to the characters. With code page
        /// 1252, which is single-byte, a 16385-character string is refused.
        /// </summary>
        private const int TEXT_BYTES_MAX = 16384; // 16kBytes

        /// <summary>
        /// Passed to createPrintTextCmd along with the transporter and address for its own logging
        /// of the outgoing command.
        /// </summary>
        private const int DEBUG_DISP_SIZE = 1000; // 1kBytes

        /// <summary>
        /// Read rejects a bufferSize below READ_DATA_BUFFER_SIZE_MIN and quietly lowers one above
        /// READ_DATA_BUFFER_SIZE_MAX to the maximum.
        /// </summary>
        private const int READ_DATA_BUFFER_SIZE_MIN = 1;
        private const int READ_DATA_BUFFER_SIZE_MAX = 4 * 1024; // 4kBytes

        private const int WAWR_DATA_BUFFER_SIZE_MIN = 1;
        private const int WAWR_DATA_BUFFER_SIZE_MAX = 10 * 1024 * 1024; // 10Mbyte
        
        private const int MAX_READ_BUFFER_SIZE = 10 * 1024 * 1024; // 10Mbyte
        private const int MIN_WRITE_BUFFER_SIZE = 1024 * 1024; // 1Mbyte
        private const int MAX_WRITE_BUFFER_SIZE = 10 * 1024 * 1024;// 10Mbyte

        /// <summary>
        /// Milliseconds given to the transporter for each send from Write and PrintText.
        /// </summary>
        private int mWriteTimeout = 10000;
        /// <summary>
        /// Close's limit, in milliseconds, for the reply to its response request. The clock starts
        /// before the request is sent, so the send time counts against it.
        /// </summary>
        private int mResponseTimeout = 10000;
        private int configWriteTimeout = CONNECT_TIMEOUT;
        /// <summary>
        /// Used only by the Bluetooth connector in Open. The TCP and USB connectors get no connect
        /// timeout from here.
        /// </summary>
        private int mConnectTimeout = 20000;
        /// <summary>
        /// Handed to every connector that Open builds, whichever interface is chosen.
        /// </summary>
        private int mWriteBufferSize = MAX_WRITE_BUFFER_SIZE;

        /// <summary>
        /// Current LAN interface IP or BT interface address
        /// </summary>
        private string clientAddress = "";

        /// <summary>
        /// Model-specific command builder chosen by Open and shared with PrinterStatus. Close sets
        /// it back to null, so commands can only be built between a successful Open and Close.
        /// </summary>
        private PrinterBase mPrinter;
        /// <summary>
        /// Non-null while a status handler is registered. StartCallbackFunction uses it to refuse a
        /// second registration, and StopCallbackFunction uses it to refuse a stop with nothing
        /// registered. Failed opens and Close clear it.
        /// </summary>
        private StatusCallbackHandler autoStatusUpdateListener = null;

        /// <summary>
        /// Public and chosen by the constructor from the current culture. PrintText reads both this
        /// field and internationalCharacter at each call, so callers may change them between
        /// prints.
        /// </summary>
        public CharacterSet codePage;
        public InternationalCharacterSet internationalCharacter;

        /// <summary>
        /// Taken by Open and Close around connection setup and teardown, so one thread cannot build
        /// a transporter while another is closing it.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Records the interface passed to the latest Open, set under the lock before connecting.
        /// </summary>
        private PrinterInterface CurrentInterface;

        // To check if open API is called from the same thread ID.
        private int threadID_Open = -1;
        // To check if close API is called from the same thread ID.
        private int threadID_Close = -1;
        // To check if write API is called from the same thread ID.
        private int threadID_Write = -1;

        static Dictionary<int, int> map;

        /// <summary>
        /// PrinterManager constructor.
        /// </summary>
        public PrinterManager()
            : base()
        {
            // Failures to read the assembly title or version are only logged as a warning, so
            // construction never fails for lack of this information.
            try
            {
                Logging.i(TAG, "", "PrinterManager class constructor");

                System.Reflection.AssemblyTitleAttribute sdkModuleTitle
                       = (System.Reflection.AssemblyTitleAttribute)
                         System.Attribute.GetCustomAttribute(
                              System.Reflection.Assembly.GetExecutingAssembly()
                            , typeof(System.Reflection.AssemblyTitleAttribute));
                System.Reflection.Assembly sdkModuleVersion
                        = System.Reflection.Assembly.GetExecutingAssembly();
                Version sdkVersion = sdkModuleVersion.GetName().Version;
                Logging.i(TAG, "", sdkModuleTitle.Title + " Ver." + sdkVersion);
            }
            catch
            {
                Logging.w(TAG, "", "Failed to acquire sdk module information.");
            }

            Logging.i(TAG, "", "------------------Constructor----------------");
            // Logs device information at construction. Close logs it again after teardown, giving
            // a before and after pair.
            outputDeviceInfo();
            mPrinter = null;
            // Clears the model shared with PrinterStatus until Open chooses one.
            PrinterStatus.setPrinterBase(null);

            // 日本の国識別になっているかチェック
            if (System.Globalization.CultureInfo.CurrentCulture.ToString() == "ja-JP")
            {
                // The culture name must equal "ja-JP" exactly. Japanese then selects the Japan
                // international set and the Katakana code page; every other culture gets the USA
                // set with code page 1252.
                internationalCharacter = InternationalCharacterSet.INT_CHAR_SET_JAPAN;
                codePage = CharacterSet.CODEPAGE_KATAKANA;
            }
            else
            {
                internationalCharacter = InternationalCharacterSet.INT_CHAR_SET_USA;
                codePage = CharacterSet.CODEPAGE_1252;
            }

        }

        /// <summary>
        /// A finalizer runs on its own thread, so the thread guard in Close does not block this
        /// call. It only attempts a Close while IsOpened reports an open connection.
        /// </summary>
        ~PrinterManager()
        {
            if (IsOpened)
            {
                Close();
            }
        }

        /// <summary>
        /// To establish a communication between printer and application.<br>
        /// You can specify the printer's interface, printer's model, address and socket keeping time.
        /// 
        /// Socket keeping time is used for TCP connection, accepted value range is 60-300(sec). 
        /// If set under 60(sec), set 60(sec). And if set over 300(sec), set 300(sec).
        /// </summary>
        /// <param name="printerInterface">PRN_IF_TCP, PRN_IF_BT or PRN_IF_USB</param>
        /// <param name="printerModel">PRN_MODEL_MP_B30 or PRN_MODEL_MP_B20 or PRN_MODEL_MP_A40</param>
        /// <param name="address">Address of Bluetooth, IP address or USB port name.</param>
        /// <param name="socketKeepingTime">Socket keeping time (60 - 300).</param>
        public void Open(PrinterInterface printerInterface,
                                PrinterModel printerModel,
                                String address,
                                int socketKeepingTime)
        {
            // Outer handler: a PrinterException is logged and rethrown as it is, and any other
            // exception becomes ERR_NOT_OPENED carrying its message.
            try
            {
                Logging.i(TAG, clientAddress, "Open connection ========================");
                Logging.d(TAG, clientAddress, "SDK Ver.1.2.4.1");

                outputDeviceInfo();

                // A second Open on a manager that still has a transporter, or is marked opened,
                // fails with ERR_OPENED before any model or connection is created.
                if (transporter != null || isOpened)
                {
                    string msg = "The connection has been opened!";
                    Logging.e(TAG, clientAddress, msg);
                    throw new PrinterException(ErrorCode.ERR_OPENED, msg);
                }

                // Chooses the command builder for the model. MP_B20 refuses PRN_IF_TCP with
                // ERR_PARAM, and an unknown model also gives ERR_PARAM, both before anything is
                // connected.
                switch (printerModel)
                {
                    case PrinterModel.PRN_MODEL_MP_A40:
                        mPrinter = new MP_A40(printerInterface);
                        break;
                    case PrinterModel.PRN_MODEL_MP_B30:
                        mPrinter = new MP_B30(printerInterface);
                        break;
                    case PrinterModel.PRN_MODEL_MP_B20:
                        if (printerInterface == PrinterInterface.PRN_IF_TCP)
                        {
                            string msg = "Invalid Printer Interface: " + printerInterface;
                            Logging.e(TAG, clientAddress, msg);
                            throw new PrinterException(ErrorCode.ERR_PARAM, msg);
                        }
                        mPrinter = new MP_B20(printerInterface);
                        break;
                    default:
                        string message2 = "Invalid printer model: " + printerModel;
                        Logging.e(TAG, clientAddress, message2);
                        throw new PrinterException(ErrorCode.ERR_PARAM, message2);
                }
                // The model is published to PrinterStatus before the connection exists, so status
                // decoding can use it as soon as monitoring starts.
                PrinterStatus.setPrinterBase(mPrinter);

                // Checks the interface argument against null, reporting ERR_PARAM with the given
                // message if the check fails.
                checkNull(printerInterface, ErrorCode.ERR_PARAM, "printerInterface is empty!");

                // Re-entry guard. Open called again on the thread already running Open (for
                // example from code it triggers) fails with ERR_ACCESS. Calls from other threads
                // are not blocked here; they wait on syncObject instead.
                if (threadID_Open == System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    string message = "Called from the same thread ID. "
                                   + "Thread ID = " + System.Threading.Thread.CurrentThread.ManagedThreadId;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_ACCESS, message);
                }
                // Stores the running thread's ID for the guard above; the finally block resets it
                // to -1 however Open ends.
                threadID_Open = System.Threading.Thread.CurrentThread.ManagedThreadId;

                try
                {
                    lock (syncObject)
                    {
                        // Each case below sets clientAddress, which tags later log lines, then
                        // builds a connector and transporter. Whether the link is up is read back
                        // into connected.
                        CurrentInterface = printerInterface;
                        Boolean connected;
                        switch (printerInterface)
                        {
                            case PrinterInterface.PRN_IF_TCP:
                                // For TCP the address is the printer's IP. socketKeepingTime is
                                // clamped to 60 to 300 seconds before it reaches the transporter,
                                // with a warning when it is changed.
                                clientAddress = address;
                                // Modify socket keeping time over the max-limit or under the min-limit
                                if (socketKeepingTime < SOCKET_KEEPING_TIMEOUT_MINIMUM)
                                {
                                    socketKeepingTime = SOCKET_KEEPING_TIMEOUT_MINIMUM;
                                    Logging.w(TAG, clientAddress, "Socket keeping time < " + SOCKET_KEEPING_TIMEOUT_MINIMUM + "(sec), set keeping time to " + SOCKET_KEEPING_TIMEOUT_MINIMUM + "(sec).");
                                }
                                else if (socketKeepingTime > SOCKET_KEEPING_TIMEOUT_MAXIMUM)
                                {
                                    socketKeepingTime = SOCKET_KEEPING_TIMEOUT_MAXIMUM;
                                    Logging.w(TAG, clientAddress, "Socket keeping time > " + SOCKET_KEEPING_TIMEOUT_MAXIMUM + "(sec), set keeping time to " + SOCKET_KEEPING_TIMEOUT_MAXIMUM + "(sec).");
                                }
                                Logging.i(TAG, clientAddress, "Open socketKeepingTime=" + socketKeepingTime);
                                try
                                {
                                    // Opens the TCP link on port 9100 of the given address,
                                    // passing the model and write buffer size through.
                                    Connector wifiConnector = new WiFiConnector(address, 9100, printerModel, mWriteBufferSize);

                                    // The transporter takes over the link that connect() returns,
                                    // together with the clamped keeping time.
                                    transporter = new WiFiDataTransporter(wifiConnector.connect(), socketKeepingTime);

                                    connected = transporter.isConnected();
                                }
                                catch (PrinterException)
                                {
                                    // A PrinterException from connecting passes through unchanged.
                                    // Any other exception is logged and rethrown as ERR_ACCESS
                                    // with its message.
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    Logging.e(TAG, clientAddress, e.Message + getClassLine(e));
                                    throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
                                }
                                break;
                            case PrinterInterface.PRN_IF_BT:
                                clientAddress = address;
                                try
                                {
                                    // Bluetooth is the only interface that passes mConnectTimeout
                                    // to its connector.
                                    Connector bluetoothConnector = new BluetoothConnector(address, printerModel, mConnectTimeout, mWriteBufferSize);
                                    transporter = new BluetoothDataTransporter(bluetoothConnector.connect());
                                    connected = transporter.isConnected();
                                }
                                catch (PrinterException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    Logging.e(TAG, clientAddress, e.ToString());
                                    throw new PrinterException(ErrorCode.ERR_ACCESS, e.ToString() + getClassLine(e));
                                }
                                break;
                            case PrinterInterface.PRN_IF_USB:
                                // USB logs under a fixed label instead of the port name. An empty
                                // address falls back to "LPT1:", so callers may pass "" for the
                                // default port.
                                clientAddress = "USB device";
                                if (address == "")
                                {
                                    address = "LPT1:";
                                }
                                // The connector is built outside the try below. An exception from
                                // its constructor that is not a PrinterException therefore skips
                                // the ERR_ACCESS wrapping and reaches the outer handler as
                                // ERR_NOT_OPENED.
                                Connector usbConnector = new UsbConnector(address, printerModel, mWriteBufferSize);
                                try
                                {
                                    transporter = new UsbDataTransporter(usbConnector.connect());
                                    connected = transporter.isConnected();
                                }
                                catch (PrinterException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    Logging.e(TAG, clientAddress, e.ToString());
                                    throw new PrinterException(ErrorCode.ERR_ACCESS, e.ToString() + getClassLine(e));
                                }
                                break;
                            default:
                                string message = "Invalid Printer Interface: " + printerInterface;
                                Logging.e(TAG, clientAddress, message);
                                throw new PrinterException(ErrorCode.ERR_PARAM, message);
                        }

                        // After a 500 ms pause, the receiving and monitoring thread starts only on
                        // a live link. A link that reports itself not connected fails with
                        // ERR_ACCESS.
                        if (connected)
                        {
                            System.Threading.Thread.Sleep(500);
                            transporter.startReceivingAndMonitoringThread();
                        }
                        else
                        {
                            string message = "Failed to start printer state monitor thread. Connection is not opened!";
                            Logging.e(TAG, clientAddress, message);
                            throw new PrinterException(ErrorCode.ERR_ACCESS, message);
                        }

                        // Polls the printer until checkOfflineStatus stops throwing, sleeping 100
                        // ms after each failure, for up to OPEN_TIMEOUT (5000 ms), so at most
                        // about 50 attempts.
                        long gOpenStartTime = CurrentTimeMillis();
                        Boolean isOnline = false;
                        while (CurrentTimeMillis() - gOpenStartTime < OPEN_TIMEOUT)
                        {
                            try
                            {
                                checkOfflineStatus();
                                isOnline = true;
                                Logging.i(TAG, clientAddress, "isOnline = true");
                                break;
                            }
                            catch (PrinterException)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }

                        if (isOnline)
                        {
                            // isOpened becomes true here, ahead of the status request, and goes
                            // back to false if that request throws a PrinterException.
                            isOpened = (connected && isOnline);
                            // StatusReqCommand check
                            try
                            {
                                // Sends the automatic status response command built by the model
                                // and waits up to 100 for its reply. The request must succeed for
                                // Open to succeed.
                                WriteAndWaitResponse(mPrinter.createAutoStatusResponseCmd((byte)255),
                                                    100,
                                                    true,
                                                    true);
                            }
                            catch (PrinterException)
                            {
                                string msg = "The command which checks a printer status was failed";
                                Logging.w(TAG, clientAddress, msg);
                                isOpened = false;
                            }
                        }

                        // Both failure paths land here: the printer never came online, or the
                        // status request failed. Each closes the transporter, ignoring close
                        // errors, clears it and the handler, and throws ERR_ACCESS with the
                        // timeout message.
                        if (!isOnline || !isOpened)
                        {
                            try
                            {
                                transporter.close();
                            }
                            catch (Exception e)
                            {
                                string msg = "Fail to close transporter: " + e.Message;
                                Logging.w(TAG, clientAddress, msg);
                            }
                            finally
                            {
                                transporter = null;
                                Logging.i(TAG, clientAddress, "Set transporter = null");
                                autoStatusUpdateListener = null;
                                Logging.i(TAG, clientAddress, "Set StatusCallbackHandler = null");

                                string message = "Fail to open printer caused by timeout.";
                                Logging.e(TAG, clientAddress, message);
                                throw new PrinterException(ErrorCode.ERR_ACCESS, message);
                            }
                        }
                    } // locked
                }
                finally
                {
                    // Runs on every exit. It frees the re-entry guard and, if the open did not
                    // complete, closes and clears any transporter that is still set, then writes
                    // the log out.
                    threadID_Open = -1;
                    if (!isOpened)
                    {
                        if (transporter != null)
                        {
                            transporter.close();
                        }
                        transporter = null;
                        Logging.i(TAG, clientAddress, "Set transporter = null");
                        autoStatusUpdateListener = null;
                        Logging.i(TAG, clientAddress, "Set StatusCallbackHandler = null");
                        Logging.outputLog();
                    }
                    Logging.i(TAG, clientAddress, " ======================== Open end.");
                }
            }
            catch(PrinterException e) {
                // PrinterExceptions keep their error code; they are only logged here.
                Logging.e(TAG, "Open(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                // Anything else that escapes Open is reported as ERR_NOT_OPENED.
                Logging.e(TAG, "Open(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_NOT_OPENED, e.Message);
            }
        }

        /// <summary>
        /// Close the connection of having opened for a printer.
        /// </summary>
        public void Close()
        {
            // Close fails unless the manager is opened. Every path through the inner finally drops
            // the transporter, the model and the handler, and marks the manager closed.
            try
            {
                Logging.i(TAG, clientAddress, "!! PrinterManager.close() is called !!");
                assertConnection(CHECK_OPENED);

                // Same re-entry guard as Open, using its own thread-ID field, so a Close running
                // on one thread does not block an Open running on another.
                if (threadID_Close == System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    string message = "Called from the same thread ID. "
                        + "Thread ID = " + System.Threading.Thread.CurrentThread.ManagedThreadId;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_ACCESS, message);
                }
                threadID_Close = System.Threading.Thread.CurrentThread.ManagedThreadId;

                try
                {
                    lock (syncObject)
                    {
                        try
                        {
                            // A missing transporter becomes an IOException, which the catch below
                            // turns into ERR_CLOSE_FAIL. The finally block still resets all state.
                            if (transporter == null)
                            {
                                string message = "No connection exists.";
                                Logging.e(TAG, clientAddress, message);
                                throw new System.IO.IOException(message);
                            }

                            // An unfinished bulk transfer is discarded without sending, so its
                            // buffered data never reaches the printer on close.
                            if (transporter.isBulkTransfering())
                            {
                                Logging.w(TAG, clientAddress, "Bulktransfer is running. Stop it and clean up buffer.");
                                transporter.finishBulkTransferWithoutSending();
                            }

                            try
                            {
                                // An error or offline printer throws straight to the catch at the
                                // end of this block. That skips the response wait, but the
                                // transporter is still closed.
                                checkErrorStatus();
                                if (GetStatus().GetErrOffline())
                                {
                                    throw new PrinterException(ErrorCode.ERR_OFFLINE, "Offline status.");
                                }

                            // ptr marks the write position in the receive ring before the request
                            // is sent. Only bytes that arrive after it are searched for the reply.
                            long startTime = CurrentTimeMillis();

                            // Current write pointer
                            int ptr = transporter.getWritePointerLocation();

                            // To check that the processing response command has returned from printer
                            Boolean isReceivedResponse = false;

                                // Send respones request command
                            write(mPrinter.createExecutionResponseRequestCmd(mPrinter.CLOSE_RESPONSE_CMD), 0, mPrinter.CLOSE_RESPONSE_TIMEOUT, true);
                                
                                // Each pass sleeps 500 ms, rechecks error and offline status, and
                                // enforces mResponseTimeout. With the 10000 ms default that allows
                                // about 20 passes before ERR_WRITE_FAULT.
                                while (!isReceivedResponse)
                                {
                                    System.Threading.Thread.Sleep(500);

                                    checkErrorStatus(); // Do not modify this.

                                    if (GetStatus().GetErrOffline())
                                    {
                                        throw new PrinterException(ErrorCode.ERR_OFFLINE, "Offline status.");
                                    }

                                    if (CurrentTimeMillis() - startTime > mResponseTimeout)
                                    {
                                        string message = "Failed to wait for response 0x8a: " + "timeout(" + mResponseTimeout + " msec)";
                                        Logging.e(TAG, clientAddress, message);
                                        throw new PrinterException(ErrorCode.ERR_WRITE_FAULT, message);
                                    }

                                    // trailPtr is the ring's current write position. Any change
                                    // since ptr means new bytes have arrived.
                                    int trailPtr = transporter.getWritePointerLocation();
                                    // Check the received data which start from ptr.
                                    if (trailPtr != ptr)
                                    {
                                        // Byte count between the two positions. The ring is
                                        // treated as BUFFER_SIZE bytes long: with ptr 4000 and
                                        // trailPtr 100 the write position has wrapped, giving 4096
                                        // - 4000 + 100 = 196 bytes.
                                        int dataSize;
                                        if (trailPtr > ptr)
                                        {
                                            dataSize = trailPtr - ptr;
                                        }
                                        else
                                        {
                                            dataSize = BUFFER_SIZE - ptr + trailPtr;
                                        }

                                        // Copies the new bytes starting at ptr, so the scan sees
                                        // bytes from both ends of the ring when the write position
                                        // has wrapped.
                                        byte[] data = transporter.copyFromRing(ptr, dataSize);

                                        foreach (byte b in data)
                                        {
                                            // Any byte equal to the model's close response value
                                            // ends the wait. Bytes before it are only logged.
                                            if (b == mPrinter.CLOSE_RESPONSE_CMD)
                                            {
                                                Logging.i(TAG, clientAddress, "Found processing response 0x8a");
                                                isReceivedResponse = true;
                                                break;
                                            }
                                            else
                                            {
                                                Logging.d(TAG, clientAddress, String.Format("Data 0x{0:x2} != 0x8a, continue.", b));
                                            }
                                        }

                                        // Moving ptr to trailPtr means each received byte is
                                        // examined once across passes.
                                        ptr = trailPtr;
                                    }
                                }
                            }
                            catch (PrinterException be)
                            {
                                // Printer errors, offline status and the response timeout are
                                // logged and then ignored, so Close carries on to close the
                                // transporter instead of failing.
                                Logging.w(TAG, clientAddress, "Printer is in error state. Skip processing response step.");
                                Logging.w(TAG, clientAddress, "Error state: " + be);
                            }

                            // The 100 ms pause follows closing the transporter and comes before
                            // the state is cleared.
                            transporter.close();
                            System.Threading.Thread.Sleep(100);
                        }
                        catch (IOException e)
                        {
                            // IOExceptions from this block, including the missing-transporter
                            // case, surface as ERR_CLOSE_FAIL with their message.
                            throw new PrinterException(ErrorCode.ERR_CLOSE_FAIL, e.Message + getClassLine(e));
                        }
                        finally
                        {
                            // Resets the connection state and the model shared with PrinterStatus
                            // whether or not closing succeeded. A later Open then starts from a
                            // clean manager.
                            transporter = null;
                            Logging.i(TAG, clientAddress, "Set transporter = null");
                            isOpened = false;
                            Logging.i(TAG, clientAddress, "Set isOpened = false");
                            autoStatusUpdateListener = null;
                            Logging.i(TAG, clientAddress, "Set StatusCallbackHandler = null");
                            Logging.i(TAG, clientAddress, "======================== Connection closed.");
                            Logging.closeLogFile();
                            mPrinter = null;
                            PrinterStatus.setPrinterBase(null);
                        }
                    } // locked
                }
                finally
                {
                    // Always frees the Close re-entry guard. It also forces a garbage collection
                    // and logs device information after teardown.
                    GC.Collect();
                    threadID_Close = -1;
                    Logging.i(TAG, "", "------------------Close----------------");
                    outputDeviceInfo();
                    Logging.outputLog();
                }
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "Close(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "Close(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_CLOSE_FAIL, e.Message);
            }
        } // End Close

        /// <summary>
        /// Get status of a printer.
        /// </summary>
        /// <returns>PrinterStatus</returns>
        public PrinterStatus GetStatus()
        {
            // Status is read from the transporter's current snapshot, which requires an opened
            // manager and a running monitor. Non-printer exceptions become ERR_ACCESS.
            try
            {
                assertConnection(CHECK_OPENED);
                checkMonitoring();
                return transporter.getCurrentPrinterStatus();
            }
            catch(PrinterException e) {
                Logging.e(TAG, "GetStatus(), ", "PrinterException :" + e.ToString());
                throw;
            } catch (Exception e)
            {
                Logging.e(TAG, "GetStatus(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Start printer monitoring function for auto-status-notification.
        /// </summary>
        /// <param name="handler">delegate to listen the printer state from event handler.</param>
        public void StartCallbackFunction(StatusCallbackHandler handler)
        {
            try
            {
                Logging.i(TAG, clientAddress, "Register callback function --------------------");

                assertConnection(CHECK_OPENED);

                // Only one handler may be registered at a time. A second call fails with
                // ERR_INVALID_STATE until StopCallbackFunction is called.
                if (autoStatusUpdateListener != null)
                {
                    string message = "startCallbackFunction() has already called.";
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_INVALID_STATE, message);
                }
                // The field is set before registration, so the check above sees it even while
                // registration is running.
                autoStatusUpdateListener = handler;

                try
                {
                    // A NullReferenceException during registration is reported as ERR_PARAM. Other
                    // exceptions reach the outer handler as ERR_ACCESS.
                    transporter.registerStatusUpdateListener(autoStatusUpdateListener);
                }
                catch (NullReferenceException e)
                {
                    string msg = "startCallbackFunction() failed." + e.Message;
                    Logging.e(TAG, clientAddress, msg + getClassLine(e));
                    throw new PrinterException(ErrorCode.ERR_PARAM, e.Message);
                }
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "StartCallbackFunction(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "StartCallbackFunction(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Stop printer monitoring function for auto-status-notification.
        /// </summary>
        public void StopCallbackFunction()
        {
            try
            {
                Logging.i(TAG, clientAddress, "Unregister callback function --------------------");

                assertConnection(CHECK_OPENED);

                // Stopping with no handler registered fails with ERR_INVALID_STATE instead of
                // unregistering anything.
                checkNull(autoStatusUpdateListener, ErrorCode.ERR_INVALID_STATE, "StatusCallbackHandler is null!");

                // Unregisters from the transporter first and clears the field afterwards. If
                // unregistering throws, the field stays set.
                transporter.unregisterStatusUpdateListener();

                autoStatusUpdateListener = null;
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "StopCallbackFunction(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "StopCallbackFunction(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Read the specified size from output data buffer from a printer.
        /// </summary>
        /// <param name="bufferSize">The maximum size of readable data. (1 - 4096)</param>
        /// <returns>Read binary data.</returns>
        public byte[] Read(int bufferSize)
        {
            try
            {
                Logging.i(TAG, clientAddress, "read() start --------------------");

                assertConnection(CHECK_OPENED);
                // A bufferSize of zero or less fails with ERR_DATA_SIZE_ZERO. A bufferSize above
                // 4096 is lowered to 4096: a request for 10000 reads at most 4096 bytes.
                if (bufferSize < READ_DATA_BUFFER_SIZE_MIN)
                {
                    string message = "bufferSize is invalid: " + bufferSize;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_DATA_SIZE_ZERO, message);
                }
                if (bufferSize > READ_DATA_BUFFER_SIZE_MAX)
                {
                    Logging.w(TAG, clientAddress, "Buffer size is larger than max, set it to max size " + READ_DATA_BUFFER_SIZE_MAX);
                    bufferSize = READ_DATA_BUFFER_SIZE_MAX;
                }
                // Waits up to 300 × 10 ms, about 3 seconds, for the monitor to start while the
                // link stays connected. checkMonitoring then fails the call if it still is not
                // running.
                int waits = 300;
                while (!transporter.isMonitoring() && transporter.isConnected() && waits > 0)
                {
                    waits--;
                    System.Threading.Thread.Sleep(10);
                }
                checkMonitoring();

                Logging.i(TAG, clientAddress, "-------------------- read() finished.");
                // Copies up to bufferSize bytes from the receive ring and advances its read
                // position, so the same bytes are not returned twice.
                return transporter.copyFromRingAndUpdatePointer(bufferSize);
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "Read(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "Read(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Get read size.<br>
        /// Return size of read data buffer.(1 - 4096 byte)
        /// </summary>
        /// <returns>Size of read data.</returns>
        public int GetReadSize()
        {
            try
            {
                Logging.i(TAG, clientAddress, "getReadSize() start --------------------");

                assertConnection(CHECK_OPENED);
                checkMonitoring();
                // Reports how many bytes are currently waiting in the receive ring for Read. It
                // requires a running monitor, like Read.
                int size = transporter.getReadSize();
                Logging.i(TAG, clientAddress, "Read size = " + size);

                Logging.i(TAG, clientAddress, "-------------------- getReadSize() finished.");
                return size;
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "GetReadSize(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "GetReadSize(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Write binary data to transfer binary data to a printer's input data buffer.<br>
        /// Sent binary data directly, and you should make binary data array.
        /// </summary>
        /// <param name="binary">Sent binary data.</param>
        /// <param name="offset">The first array position where the write starts.</param>
        public void Write(byte[] binary, int offset)
        {
            try
            {
                // The offset must lie between 0 and binary.Length. With a 10-byte array, offset 10
                // passes and -1 or 11 fail with ERR_PARAM. A null array throws here and reaches
                // the outer handler as ERR_ACCESS.
                if (offset > binary.Length)
                {
                    string msg = "offset is invalid!";
                    Logging.e(TAG, clientAddress, msg);
                    throw new PrinterException(ErrorCode.ERR_PARAM, msg);
                }

                if (offset < 0)
                {
                    string msg = "offset is invalid!";
                    Logging.e(TAG, clientAddress, msg);
                    throw new PrinterException(ErrorCode.ERR_PARAM, msg);
                }

                // The length check uses the whole array, so the offset does not reduce the size
                // that is measured.
                if (binary.Length > BINARY_BYTES_MAX)
                {
                    string message = "binary size is larger than " + BINARY_BYTES_MAX;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_OVER_MAX_DATA_SIZE, message);
                }
                // Write is the only caller that passes stopIfResetting as true. Internal sends go
                // through write(), which passes false.
                _write(binary, offset, mWriteTimeout, false, true);

            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "Write(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "Write(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Print text in the selected character set and international character set.
        /// </summary>
        /// <param name="text">Text to print.</param>
        public void PrintText(string text)
        {
            try
            {
                Logging.i(TAG, clientAddress, "printText() start --------------------");

                // PrintText asserts CHECK_ALL before encoding. The send in _write then asserts
                // CHECK_OFFLINE again.
                assertConnection(CHECK_ALL);

                // Null or empty text fails with ERR_PARAM before any encoding is attempted.
                checkNullOrEmpty(text, ErrorCode.ERR_PARAM, "text is empty!");

                byte[] encoded;
                try
                {
                    // Characters that the code page lacks fail the call instead of printing as '?'.
                    encoded = System.Text.Encoding.GetEncoding(new _CharacterSet(codePage).getCodePage(),
                        System.Text.EncoderFallback.ExceptionFallback,
                        System.Text.DecoderFallback.ExceptionFallback).GetBytes(text);
                }
                catch (Exception e)
                {
                    string message = "Failed to encode text: " + e.Message;
                    Logging.e(TAG, clientAddress, message + getClassLine(e));
                    throw new PrinterException(ErrorCode.ERR_ENCODE_FAILED, message);
                }

                // The limit is checked on the encoded bytes, after encoding has succeeded.
                if (encoded.Length > TEXT_BYTES_MAX)
                {
                    string message = "text size is larger than " + TEXT_BYTES_MAX;
                    Logging.e(TAG, clientAddress, message);
                    throw new PrinterException(ErrorCode.ERR_OVER_MAX_DATA_SIZE, message);
                }

                // The model wraps the encoded bytes in a full print command. It takes the
                // character sets current at this call, and the transporter and address for its
                // logging.
                byte[] sendData = mPrinter.createPrintTextCmd(codePage, internationalCharacter, encoded,
                    transporter, clientAddress, DEBUG_DISP_SIZE);

                // Sent with mWriteTimeout and immediately set to false, through the wrapper that
                // does not stop if the printer is resetting.
                write(sendData, 0, mWriteTimeout, false);
                Logging.i(TAG, clientAddress, "-------------------- printText() finished.");
            }
            catch (PrinterException e)
            {
                Logging.e(TAG, "PrintText(), ", "PrinterException :" + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logging.e(TAG, "PrintText(), ", "Exception :" + e.ToString());
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Internal send path used by PrintText and Close. It always passes stopIfResetting as
        /// false, and any PrinterException passes through unchanged.
        /// </summary>
        private void write(byte[] binary, int offset, int timeout, Boolean immediately)
        {
            try
            {
                _write(binary, offset, timeout, immediately, false);
            }
            catch (PrinterException)
            {
                throw;
            }
        }

        /// <summary>
        /// Shared by Write and write. It asserts the connection, rejects empty data, and sends
        /// binary from offset to the end as one copy.
        /// </summary>
        private void _write(byte[] binary, int offset, int timeout, Boolean immediately, Boolean stopIfResetting)
        {
            Logging.i(TAG, clientAddress, "write() start --------------------");

            // Each send asserts CHECK_OFFLINE first, so data is refused whenever that check fails.
            assertConnection(CHECK_OFFLINE);

            // Null or zero-length arrays fail with ERR_DATA_SIZE_ZERO. The check is on the whole
            // array, not on the part after the offset.
            checkNullOrEmpty(binary, ErrorCode.ERR_DATA_SIZE_ZERO, "Data is empty!");

            try
            {
                // Only the bytes from offset onward are copied and sent: a 10-byte array with
                // offset 4 sends bytes 4 to 9.
                transporter.send(Arrays.copyOfRange(binary, offset, binary.Length),
                                            timeout, immediately, stopIfResetting);
            }
            catch (IOException e)
            {
                // Transport IOExceptions lose their detail in the thrown error, which carries only
                // a generic ERR_WRITE_FAULT message. The detail goes to the log.
                string msg = "Fail to send data!";
                Logging.e(TAG, clientAddress, msg + getClassLine(e));
                throw new PrinterException(ErrorCode.ERR_WRITE_FAULT, msg);
            }
            catch (PrinterException e)
            {
                // PrinterExceptions from the transporter keep their error code and are only logged
                // here before being rethrown.
                string msg = e.Message;
                Logging.e(TAG, clientAddress, msg + getClassLine(e));
                throw;
            }
            Logging.i(TAG, clientAddress, "-------------------- write() finished.");
        }
	}
}
