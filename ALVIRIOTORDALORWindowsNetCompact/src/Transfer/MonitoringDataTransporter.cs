/*
 * Receives printer data on a background thread into a 4096-byte ring buffer, extracts printer
 * status from it and passes status changes to one registered listener.
 * startReceivingAndMonitoringThread turns monitoring on and starts ReceivingAndMonitoringRunnable,
 * which picks an offline-state monitor by interface, reads from the controller, completes partial
 * status bytes and hands each chunk to copyToRingAndUpdatePointer. That method stores the bytes,
 * moves the write pointer and scans the new bytes for status blocks, feeding updateStatus. Readers
 * drain the ring through copyFromRingAndUpdatePointer and getReadSize, and syncObject guards the
 * ring, pointers and status. onStateChanged reconnects after a lost link until close sets
 * closeCalled.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    public abstract class MonitoringDataTransporter : DataTransporter, OfflineStateListener
    {
        static readonly string TAG = typeof(MonitoringDataTransporter).Name;
        public const int BUFFER_SIZE = 4096;
        private const int REQUEST_UPDATE_STATUS = 1;

        protected Thread receivingAndMonitoringThread;

        private bool onMonitoring = false;
        /// <summary>
        /// Set only by close; it ends the reconnect loop in onStateChanged.
        /// </summary>
        private bool closeCalled = false;

        private bool isCallbackStarted = false;
        /// <summary>
        /// Passed to startReset by reset; setResponseTimeout changes it for later resets.
        /// </summary>
        private int responseTimeout = 10000;

        private readonly object syncObject=new object();
        /// <summary>
        /// Ring storage: the write pointer marks where the next received byte goes and the read
        /// pointer marks the oldest unread byte; equal pointers mean empty unless
        /// catchUpWithReadPointer says the ring is full.
        /// </summary>
        private byte[] bufferRing = new byte[BUFFER_SIZE];

        private int read_buffer_write_pointer = 0;
        private int read_buffer_read_pointer = 0;
        /// <summary>
        /// Set when incoming data reached the read pointer, so the ring holds a full 4096 bytes
        /// instead of none; a consuming read clears it.
        /// </summary>
        private bool catchUpWithReadPointer = false;
        private ReceivingAndMonitoringRunnable receivingAndMonitoringRunnable;

        private PrinterStatus printerStatus;
        /// <summary>
        /// Last status handed to the listener; null means the next updateStatus call notifies
        /// unconditionally.
        /// </summary>
        private PrinterStatus notifiedPrinterStatus;

        private StatusCallbackHandler statusUpdateListener;

         private long callbackThreadId = 0;
         

        /// <summary>
        /// Starts with a status built only from the client address and with no notification sent,
        /// so a listener registered later receives this status at once.
        /// </summary>
        public MonitoringDataTransporter(Controller controller):base(controller)
        {
            PrinterStatus.PrinterStatusBuilder builder = new PrinterStatus.PrinterStatusBuilder(getClientAddress());
            printerStatus = builder.build();
            isCallbackStarted = false;
            notifiedPrinterStatus = null;
        }
        /// <summary>
        /// Stores every status, but calls the listener only while callbacks are started: the first
        /// call after registering always notifies, and later calls notify only when Equals reports
        /// a change. StatusChanged runs while syncObject is held, so ring reads and writes on other
        /// threads wait until it returns.
        /// </summary>
        private void updateStatus(PrinterStatus updated)
        {
            lock (syncObject)
            {
                // Always update status
                printerStatus = updated;
                // Read once: an unregister on another thread may clear the field meanwhile.
                StatusCallbackHandler listener = statusUpdateListener;

                // If server connected, notify status
                if (isCallbackStarted && updated != null)
                {
                    if (notifiedPrinterStatus == null)
                    { // Initial callback will be executed by registering callback handler.
                        notifiedPrinterStatus = updated;
                        if (listener != null)
                        {
                            listener.StatusChanged(notifiedPrinterStatus);
                        }
                    }
                    else if (!updated.Equals(notifiedPrinterStatus))
                    { // Only if status is changed, notify the status
                        Logging.i(TAG, getClientAddress(), "Status has been changed. Notify update status.");
                        notifiedPrinterStatus = updated;
                      
                        if (listener != null)
                        {
                            Logging.i(TAG, "", "Status Changed.");
                            listener.StatusChanged(notifiedPrinterStatus);
                        }
                    }
                }
            }
        }

        public override PrinterStatus getCurrentPrinterStatus()
        {
            return printerStatus;
        }
        
        public override long getCallbackThreadId()
        {
            return callbackThreadId;
        }
        /// <summary>
        /// Registering replaces any earlier listener and pushes the current status through
        /// updateStatus. notifiedPrinterStatus is null after construction or after unregistering,
        /// so that push always reaches the new listener, while a second registration without
        /// unregistering notifies only if the status changed.
        /// </summary>
        public override void registerStatusUpdateListener(StatusCallbackHandler listener)
        {
            Logging.i(TAG, getClientAddress(), "Register PrinterStateUpdateListener.");
            if (listener == null)
            {
                throw new NullReferenceException("PrinterAutoStateUpdateListener is null!");
            }
            statusUpdateListener = listener;

            // Send event to the application to notify current status.
            isCallbackStarted = true;
            PrinterStatus status = getCurrentPrinterStatus();
            updateStatus(status);
        }

        /// <summary>
        /// These fields are cleared without taking syncObject.
        /// </summary>
        public override void unregisterStatusUpdateListener()
        {
            Logging.i(TAG, getClientAddress(), "Unregister PrinterStateUpdateListener.");
            statusUpdateListener = null;
            isCallbackStarted = false;
            notifiedPrinterStatus = null;
        }
        /// <summary>
        /// Monitoring is switched on before the thread starts because Run loops only while
        /// isMonitoring is true and would otherwise exit at once; the 100 ms sleep gives the thread
        /// time to begin.
        /// </summary>
        public override void startReceivingAndMonitoringThread()
        {
            updateMonitoringState(true);
            receivingAndMonitoringRunnable = new ReceivingAndMonitoringRunnable(this, controller);
            receivingAndMonitoringThread = new Thread(receivingAndMonitoringRunnable.Run);
            receivingAndMonitoringThread.Start();
            Thread.Sleep(100);
        }

        public override bool isMonitoring()
        {
            return onMonitoring;
        }

        public override int getWritePointerLocation()
        {
            return read_buffer_write_pointer;
        }

        /// <summary>
        /// Logs all 4096 bytes as hex, regardless of where the pointers are.
        /// </summary>
        private void printBufferRing()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("BufferRing: ");
            for (int i = 0; i < BUFFER_SIZE; i++)
            {
                builder.Append(String.Format("{0:X2} ", bufferRing[i]));
            }
            Logging.i(TAG, getClientAddress(), builder.ToString());
        }

        /**
         * @param data      Data to be stored
         * @param totalSize total size of the Data
         * @param offset   Location to store the data (next storage location)
         * @return the next storage location
         */
        private int copyToRingAndUpdatePointer(byte[] data, int totalSize, int offset)
        {

                lock (syncObject) 
                {
                
                // current keeps where the new bytes start, so the status scan below covers only
                // them; the caller passes this same write pointer as offset.
                int current = read_buffer_write_pointer;

                // Store data from offset.
                for (int i = 0; i < totalSize; i++)
                {
                    // Both offset and the index wrap modulo 4096. Example: with read at 0 and
                    // write at 4000, 200 new bytes fill 4000 to 4095, then offset wraps to 0 and
                    // meets the read pointer, which sets the flag, and positions 0 to 103 are
                    // overwritten.
                    bufferRing[offset % BUFFER_SIZE] = data[i];
                    offset = (offset + 1) % BUFFER_SIZE;

                    // Remember if the write pointer catches up with the read pointer.
                    if (read_buffer_read_pointer == offset)
                    {
                        catchUpWithReadPointer = true;
                    }
                }

                // Update pointer
                read_buffer_write_pointer = offset;
              
                // If catched up, set read_buffer_read_pointer to read_buffer_write_pointer.
                if (catchUpWithReadPointer)
                {
                    Logging.w(TAG, getClientAddress(), "Remaining data of read buffer is larger than " + BUFFER_SIZE + "! , Set read_pointer "
                            + read_buffer_read_pointer + " to " + read_buffer_write_pointer);
                    // After an overflow the read pointer joins the write pointer, at 104 in that
                    // example, and with the flag set a reader gets all 4096 bytes, oldest
                    // surviving byte first.
                    read_buffer_read_pointer = read_buffer_write_pointer;
                }

                // Also analyze status information from the received data...
                for (int i = current; i + PrinterStatus.ASBINFO_SIZE <= current + totalSize; )
                {
                    // The scan window slides one byte when parsePrinterStatus returns null and
                    // jumps a whole ASBINFO_SIZE block when it parses, so a block may begin
                    // anywhere in the new bytes; a trailing piece shorter than a block is not
                    // scanned. updateStatus re-enters the lock this thread already holds.
                    PrinterStatus updated = PrinterStatus.parsePrinterStatus(getClientAddress(), bufferRing, 
                            i % BUFFER_SIZE, PrinterStatus.ASBINFO_SIZE);
                    if (updated != null)
                    {
                        updateStatus(updated);
                        i += PrinterStatus.ASBINFO_SIZE;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            // read_buffer_write_pointer already holds this value; the caller does not store it
            // again outside the lock.
            return offset;
        }

        /// <summary>
        /// Reads from any start without consuming, stopping at the write pointer in the same way as
        /// the private overload.
        /// </summary>
        public override byte[] copyFromRing(int start, int length)
        {
            return copyFromRing(start, length, false);
        }
        
        /// <summary>
        /// Consumes up to length bytes from the read pointer and advances it by the count actually
        /// copied.
        /// </summary>
        public override byte[] copyFromRingAndUpdatePointer(int length)
        {
            // The read pointer is taken under the same lock that copyFromRing holds.
            lock (syncObject)
            {
                return copyFromRing(read_buffer_read_pointer, length, true);
            }
        }
        /// <summary>
        /// Counts unread bytes. Example: write at 10 and read at 4090 give (4096 + 10 - 4090) %
        /// 4096 = 16. After an overflow the pointers are equal, so the flag is checked first to
        /// report 4096 rather than 0.
        /// </summary>
        public override int getReadSize()
        {
            lock (syncObject)
            {
                if (catchUpWithReadPointer)
                {
                    return BUFFER_SIZE;
                }
                else
                {
                    return (BUFFER_SIZE + read_buffer_write_pointer - read_buffer_read_pointer) % BUFFER_SIZE;
                }
            }
        }
        /// <summary>
        /// Copies at most length bytes from start, stopping early at the write pointer unless the
        /// ring is full, and returns only the bytes copied; an empty ring gives an empty array.
        /// Example: read at 4094, write at 3 and length 10 copy positions 4094, 4095, 0, 1 and 2,
        /// then stop, so a consuming call moves the read pointer to 3 and clears the full flag.
        /// </summary>
        private byte[] copyFromRing(int start, int length, bool updatePointer)
        {
            byte[] ret;
            lock (syncObject) 
            {
                byte[] copied = new byte[length];

                int i;
                for (i = 0; i < copied.Length; i++)
                {
                    int cursor = (start + i) % BUFFER_SIZE;
                    if ((!catchUpWithReadPointer) && (cursor == read_buffer_write_pointer))
                    {
                        break;
                    }
                    copied[i] = bufferRing[cursor];
                }
                if (updatePointer)
                {
                    read_buffer_read_pointer = (read_buffer_read_pointer + i) % BUFFER_SIZE;
                    catchUpWithReadPointer = false;
                }
                ret = Arrays.copyOfRange(copied, 0, i);
            }
            return ret;
        }

        private void updateMonitoringState(bool b)
        {
            Logging.i(TAG, getClientAddress(), "Update monitoring state: " + b);
            this.onMonitoring = b;
        }

        /// <summary>
        /// Only ESTABLISHED, TIMEOUT and LOST are handled; any other state does nothing.
        /// </summary>
        public virtual void onStateChanged(OnlineState online)
        {
            PrinterStatus status = getCurrentPrinterStatus();
            switch (online)
            {
                case OnlineState.ESTABLISHED:
                    // On ESTABLISHED, a status derived with parsePrinterStatus(status, true) is
                    // stored only while the current status still shows offline.
                    if (status.GetErrOffline())
                    {
                        Logging.i(TAG, getClientAddress(), "Online status changed: " + online);
                        updateStatus(PrinterStatus.parsePrinterStatus(status, true));
                    }
                    break;
                case OnlineState.TIMEOUT:
                case OnlineState.LOST:

                    // If reset command processor is waiting for a repond from the printer... then
                    // cancel waiting.
                    setResetFlag(false);

                    // Only LOST stores a status derived with false here; TIMEOUT changes no status
                    // in this method, and neither state does once the status already shows
                    // offline.
                    if (!status.GetErrOffline())
                    {// Prevent from sending onStateChange even continuously.
                        Logging.i(TAG, getClientAddress(), "Online status changed: " + online);
                        if (online == OnlineState.LOST)
                        { // Receive FIN from the printer --> physical disconnect --> status update immediately
                            // Otherwise, printer will delay updating status when printer offline.
                            updateStatus(PrinterStatus.parsePrinterStatus(status, false));
                        }
                    }
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch (IOException e)
                    {
                        Logging.e(TAG, getClientAddress(), e.Message);
                    }
                    // After a one-second pause, reconnect is retried every 100 ms until it
                    // succeeds or close sets closeCalled, so this call blocks its caller for the
                    // whole outage.
                    bool connected = reconnect();
                    while ((!connected) && (!closeCalled))
                    {
                        connected = reconnect();
                        Thread.Sleep(100);
                    }
                    break;
            }
        }
        /// <summary>
        /// Arms the reset wait with responseTimeout before sending the command. Every failure path
        /// cancels the wait first: IOException and TimeoutException are rethrown as new exceptions
        /// of the same type with the original text in the message, and anything else is rethrown
        /// unchanged.
        /// </summary>
        public override void reset()
        {
            startReset(responseTimeout);
            try
            {
                
            
                controller.reset();
                

            }
            catch (Exception e)
            {
                if (e is IOException)
                {
                    cancelReset();
                    Logging.e(TAG, getClientAddress(), "Failed to send reset command! " + e);
                    throw new IOException("Failed to send reset command! " + e);
                }
                else if (e is TimeoutException)
                {
                    cancelReset();
                    Logging.e(TAG, getClientAddress(), "Failed to receive reset response! " + e);
                    throw new TimeoutException("Failed to receive reset response! " + e);
                }
                else
                {
                    cancelReset();
                    throw;
                }

            }
            finally
            {
                // Runs on success and failure alike, discarding everything received up to this
                // point.
                clearRingBuffer();
            }

        }
        public override void setResponseTimeout(int timeout)
        {
            responseTimeout = timeout;
        }
        private void clearRingBuffer()
        {
            lock (syncObject) 
            {
                read_buffer_read_pointer = 0;
                read_buffer_write_pointer = 0;
                // The full flag goes too, so the emptied ring reads as empty.
                catchUpWithReadPointer = false;
                Array.Clear(bufferRing, 0, bufferRing.Length);
            }
        }

        public bool reconnect()
        {
            return controller.reconnect();
        }
        /// <summary>
        /// closeCalled is set first so that a reconnect loop in onStateChanged stops after its
        /// current attempt. Join waits at most 3 seconds for Run to see monitoring off. If the
        /// thread was never started the field is null, so Join throws; the exception is logged, and
        /// the finally block still closes the controller and clears the write buffer.
        /// </summary>
        public override void close() // called only once
        {
            Logging.i(TAG, getClientAddress(), "Close connection and quit receiving thread.");
            closeCalled = true;
            try
            {
                updateMonitoringState(false);
                receivingAndMonitoringThread.Join(3000);

            }
            catch (Exception e)
            {
                String msg = "Fail to close transporter: " + e.Message;
                Logging.w(TAG, "", msg);
            }
            finally
            {
                controller.close();
                clearWriteBuffer();
            }
        }


        /// <summary>
        /// Body of the receiving thread; it uses the outer transporter's private ring and
        /// monitoring members directly.
        /// </summary>
        private class ReceivingAndMonitoringRunnable
        {
            private MonitoringDataTransporter transporter;
            private Controller controller;
            public static readonly string SubTAG = typeof (ReceivingAndMonitoringRunnable).Name;
            public ReceivingAndMonitoringRunnable(MonitoringDataTransporter dt, Controller cl)
            {
                transporter = dt;
                controller = cl;
            }
            

            public void Run()
            {
                Logging.i(SubTAG, transporter.getClientAddress(), "Receiving and monitoring thread start --------------------");
                try
                {
                    StringBuilder builder = new StringBuilder();
                    // Holds one read plus any follow-up reads, never more than 4096 bytes.
                    byte[] buf = new byte[BUFFER_SIZE];

                    OfflineStateMonitor monitor;
                   
                    // The interface picks the monitor. The TCP case casts the transporter to
                    // TimeoutBasedTransporter, which throws if it is not one and so ends the
                    // thread through the outer catch.
                    switch (transporter.getPrinterInterface())
                    {
                        case PrinterInterface.PRN_IF_TCP:
                            monitor = new WiFiOfflineStateMonitor(transporter.getClientAddress(),
                                    transporter, (TimeoutBasedTransporter)transporter);
                            break;
                        case PrinterInterface.PRN_IF_USB:
                            monitor = new UsbOfflineStateMonitor(transporter, transporter);
                            break;
                        case PrinterInterface.PRN_IF_BT:
                            monitor = new BluetoothOfflineStateMonitor(transporter, transporter);
                            break;
                        default:
                            // Not reached!
                            Logging.e(SubTAG, transporter.getClientAddress(), "Unrecognized offline state monitor! Stop monitoring.");
                            transporter.updateMonitoringState(false);
                            return;
                    }
                    monitor.init();

                    // Each pass reads only when checkOfflineState returns true, then sleeps 500
                    // ms; the loop runs until close or the default case turns monitoring off.
                    while (transporter.isMonitoring())
                    {
                        if (!monitor.checkOfflineState())
                        {
                            Logging.d(SubTAG, transporter.getClientAddress(), "checkOfflineState() = false");
                        } 
                        
                        else 
                       {   
                            
                            try
                            {
                                // An IOException from this read is logged, and the loop continues.
                                int readsize = controller.read(buf);

                                if (readsize > 0)
                                {
                                    builder.Append("Received data: ");
                                    int i;
                                    for (i = 0; i < readsize; i++)
                                    {
                                        builder.Append(String.Format("{0:X2}", buf[i]));
                                    }
                                    Logging.i(SubTAG, transporter.getClientAddress(), builder.ToString());


                                    // Sometimes, control code and status information do not come simultaneously... because of fragmentation style of the TCP.

                                    // Read ASB until receive StatusInfo
                                    byte[] additional;
                                    int additionalTotal = 0;
                                    // Keeps reading while the last byte's upper four bits are 12,
                                    // or while they are 13 and either fewer than 8 bytes have been
                                    // read or the byte seven places earlier does not have 12
                                    // there. The readsize < 8 test comes first, so buf[readsize -
                                    // 8] is never indexed below zero. Example: 5 bytes ending in
                                    // 0xD3 loop for more.
                                    while (((buf[readsize - 1] >> 4) == 12) ||
                                           ((readsize < 8)
                                            && (buf[readsize - 1] >> 4) == 13) ||
                                           ((buf[readsize - 1] >> 4) == 13 && (buf[readsize - 8] >> 4) != 12)
                                        )
                                    {
                                        // Stops once buf is full, since more bytes would not fit.
                                        if (readsize >= buf.Length)
                                        {
                                            break;
                                        }
                                        Logging.i(SubTAG, transporter.getClientAddress(), "Read ASB data again! ");
                                        // Each follow-up read asks for at most 256 bytes and no
                                        // more than buf still has room for; an oversize count is
                                        // clamped.
                                        additional = new byte[Math.Min(256, buf.Length - readsize)];
                                        additionalTotal = controller.read(additional);
                                        if (additionalTotal > additional.Length)
                                        {
                                            additionalTotal = additional.Length;
                                        }
                                        // A read of zero leaves the last byte unchanged, so the
                                        // loop polls every 100 ms until data arrives or monitoring
                                        // stops.
                                        if (additionalTotal > 0)
                                        {
                                            flushStringBuilder(builder);
                                            builder.Append("Received data again: ");
                                            for (int j = 0; j < additionalTotal; j++)
                                            {
                                                builder.Append(String.Format("{0:X2}", additional[j]));
                                                buf[readsize + j] = additional[j];
                                            }
                                            Logging.i(SubTAG, transporter.getClientAddress(), builder.ToString());
                                            readsize += additionalTotal;

                                            additionalTotal = 0;

                                            Array.Clear(additional, 0, additional.Length);
                                        }
                                        additional = null;

                                        Logging.i(SubTAG, "", "End reception! ");
                                        if (!(transporter.isMonitoring()))
                                        {
                                            Logging.i(SubTAG, "", "Interrupt reception! ");
                                            break;
                                        }
                                        Thread.Sleep(100);
                                    }

                                    // The chunk is stored at the current write pointer, which
                                    // copyToRingAndUpdatePointer also uses as the start of its
                                    // status scan.
                                    transporter.copyToRingAndUpdatePointer(buf, readsize,
                                            transporter.read_buffer_write_pointer);
                                }
                                // The builder is emptied on each pass so the next log line holds
                                // only the next read's bytes.
                                flushStringBuilder(builder);
                            }
                            catch (IOException e)
                            {
                                Logging.w(SubTAG, transporter.getClientAddress(), "Got exception: " + e);
                            }
                        }
                        try
                        {
                            Thread.Sleep(500);
                        }
                        catch (IOException e)
                        {
                            Logging.w(SubTAG, transporter.getClientAddress(), "Got exception: " + e);
                        }
                    }
                    // Reached only when the loop ends normally; an exception skips clean and is
                    // only logged.
                    monitor.clean();

                }
                catch (Exception e)
                {
                    Logging.w(TAG, transporter.getClientAddress(), "Exception: " + e);
                }
                Logging.i(SubTAG, transporter.getClientAddress(), "-------------------- Receiving thread finished.");
            }

            private void flushStringBuilder(StringBuilder builder)
            {
                builder.Remove(0, builder.Length);
            }
        }
    }
}
