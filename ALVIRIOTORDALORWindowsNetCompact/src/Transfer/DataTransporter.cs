/*
 * Buffers outgoing printer data in one byte array sized by the controller and passes it to the
 * Controller, either on each call or, during a bulk transfer, all at once. send appends each
 * payload to writeBuffer under syncObject; outside bulk mode it sends everything buffered, and in
 * bulk mode it only gathers unless told to send the new bytes immediately. _send writes the bytes
 * between a computed start and write_buffer_pointer, then moves the pointer back to that start
 * whether the write succeeds or fails. finishBulkTransfer copies out the gathered bytes and sends
 * them in one write. The reset methods set a flag on both this object and the controller so that
 * chunked writes can stop.
 */
using System;

using System.Text;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    public abstract class DataTransporter : Transporter
    {
        private static readonly String TAG = typeof(DataTransporter).Name;

        private const int WRITE_BUFFER_SIZE = 1024 * 1024 * 10;

        protected Controller controller;

        private readonly Object syncObject = new Object();

        /// <summary>
        /// Write timeout for the final bulk send; overwritten by each startBulkTransfer and
        /// finishBulkTransfer call.
        /// </summary>
        private int bulkTransferWriteTimeout = 10000;

        protected bool onBulkTransfer = false;
        private bool onReset = false;

        /// <summary>
        /// Pending bytes occupy indexes 0 up to write_buffer_pointer (exclusive); writeBufferSize
        /// is the array length taken from the controller.
        /// </summary>
        private byte[] writeBuffer;
        private int write_buffer_pointer = 0;
        private int writeBufferSize;

        public abstract void close();
        public abstract void reset();
        public abstract PrinterInterface getPrinterInterface();
        public abstract byte[] copyFromRing(int start, int length);
        public abstract long getCallbackThreadId();
        public abstract int getWritePointerLocation();
        public abstract PrinterStatus getCurrentPrinterStatus();
        public abstract bool isMonitoring();
        public abstract void unregisterStatusUpdateListener();
        public abstract void registerStatusUpdateListener(StatusCallbackHandler listener);
        public abstract void startReceivingAndMonitoringThread();
        public abstract void setResponseTimeout(int timeout);
        public abstract byte[] copyFromRingAndUpdatePointer(int length);
        public abstract int getReadSize();

        public DataTransporter(Controller controller)
        {
            try
            {
                this.controller = controller;

                // The size comes from the controller's getWriteBufferSize, so each controller
                // decides how much can be queued.
                writeBufferSize = controller.getWriteBufferSize();

                Logging.i(TAG, getClientAddress(), "new Byte[WRITE_BUFFER_SIZE] start");
                try
                {
                    // Out-of-memory becomes a PrinterException with ERR_WORKAREA_NO_MEMORY; the
                    // outer catch then closes the controller and rethrows it.
                    writeBuffer = new Byte[writeBufferSize];
                }
                catch (OutOfMemoryException e)
                {
                    Logging.e(TAG, getClientAddress(), e.Message);
                    Logging.e(TAG, getClientAddress(), "Could not allocate memory. size=" + writeBufferSize);
                    throw new PrinterException(ErrorCode.ERR_WORKAREA_NO_MEMORY, e.Message);
                }

                Array.Clear(writeBuffer, 0, writeBuffer.Length);
                Logging.i(TAG, getClientAddress(), "new Byte[WRITE_BUFFER_SIZE] end");

            }
            catch (Exception e)
            {
                Logging.e(TAG, getClientAddress(), e.Message);

                // Any failure during construction closes the controller that was passed in before
                // the exception is rethrown.
                if (this.controller != null)
                {
                    Logging.i(TAG, getClientAddress(), "controller.close()");
                    this.controller.close();
                }

                throw;
            }
        }
        public bool isConnected()
        {
            return this.controller.isConnected();
        }

        public bool isBulkTransfering()
        {
            return this.onBulkTransfer;
        }

        public Controller getController()
        {
            return this.controller;
        }

        public String getClientAddress()
        {
            return this.controller.getAddress();
        }

        public PrinterModel getPrinterModel()
        {
            return this.controller.getPrinterModel();
        }

        /// <summary>
        /// Returns true only when this call turned bulk mode on; if it was already on, the pointer
        /// is reset so the bytes gathered so far will be overwritten, and false is returned.
        /// </summary>
        public bool startBulkTransfer(int timeout)
        {
            lock (syncObject)
            {
                this.bulkTransferWriteTimeout = timeout;

                if (this.onBulkTransfer)
                {
                    write_buffer_pointer = 0;
                    return false;
                }
                else
                {
                    Logging.i(TAG, getClientAddress(), "Set onBulkTransfer = true");
                    this.onBulkTransfer = true;
                    return true;
                }
            }
        }

        public bool finishBulkTransfer(int timeout)
        {
            try
            {
                this.bulkTransferWriteTimeout = timeout;

                // Returns false without sending when bulk mode is off.
                if (this.onBulkTransfer)
                {
                    byte[] sendData;

                    // The snapshot is taken and bulk mode ended under the lock, so later send
                    // calls start from an empty buffer; the copy is then written in one call with
                    // the reset check enabled.
                    lock (syncObject)
                    {
                        sendData = new byte[write_buffer_pointer];
                        Array.Copy(writeBuffer, sendData, write_buffer_pointer);

                        write_buffer_pointer = 0;
                        Array.Clear(writeBuffer, 0, writeBuffer.Length);

                        Logging.i(TAG, getClientAddress(), "Set onBulkTransfer = false");
                        this.onBulkTransfer = false;
                    }

                    this._sendByteArray(sendData, this.bulkTransferWriteTimeout);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.IO.IOException)
            {
                // An IOException from the write becomes a false return; other exceptions, such as
                // PrinterException, propagate.
                return false;
            }
        }

        /// <summary>
        /// Check bulk transfer state is on.
        /// if on, set bulk transfer off and clean up buffer without sending.
        /// </summary>
        /// <returns></returns>
        public bool finishBulkTransferWithoutSending()
        {
            lock (syncObject)
            {
                if (this.onBulkTransfer)
                {
                    write_buffer_pointer = 0;
                    Array.Clear(writeBuffer, 0, writeBuffer.Length);

                    Logging.i(TAG, getClientAddress(), "Set onBulkTransfer = false");
                    this.onBulkTransfer = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Prepare to process reset.
        /// When bulk transfering, don't reset buffer.Printer reset by manual is problem not a bug.
        /// </summary>
        /// <param name="timeout"></param>
        public void startReset(int timeout)
        {
            Logging.i(TAG, getClientAddress(), "Start to process reset ...");

            //レスポンスタイムアウトの指定をしている
            this.controller.setResponseTimeout(timeout);

            // Sets the flag on both this transporter and the controller, so a chunked write
            // running with stopIfResetting stops before its next chunk.
            this.setResetFlag(true);

            // In bulk mode the pointer is kept, so bytes already gathered survive the reset;
            // otherwise pending bytes are dropped.
            if (this.onBulkTransfer)
            {
                Logging.i(TAG, getClientAddress(), "On bulk transfering. Do not clean buffer.");
            }
            else
            {
                Logging.i(TAG, getClientAddress(), "Clean up buffer.");
                write_buffer_pointer = 0;
            }
        }

        public void cancelReset()
        {
            this.setResetFlag(false);
        }


        public void send(byte[] data, int timeout, bool immediately, bool stopIfResetting)
        {
            try
            {
                lock (syncObject)
                {
                    // The overflow check counts what is already buffered: with writeBufferSize
                    // 1000 and 900 bytes pending, a 200-byte payload gives 1100 and throws
                    // ERR_OVER_MAX_DATA_SIZE, leaving the buffer unchanged.
                    int lastIndex = write_buffer_pointer + data.Length;

                    if (lastIndex > writeBufferSize)
                    {
                        String error = "No buffer space for new data! Max buffer size = " + writeBufferSize + "bytes, Current data size = " + lastIndex + "bytes";
                        throw new PrinterException(ErrorCode.ERR_OVER_MAX_DATA_SIZE, error);
                    }


                    Buffer.BlockCopy(data, 0, writeBuffer, write_buffer_pointer, data.Length);
                    write_buffer_pointer += data.Length;
                }


                // At log level 3 or higher, up to the first 1000 bytes of each payload are logged
                // in hex, followed by "..." when longer.
                if (Logging.getLogLevel() >= 3)
                {
                    StringBuilder sb = new StringBuilder();

                    if (data.Length > 1000)
                    {
                        sb.Append(printBytes(data, 0, 1000));
                        sb.Append("...");
                    }
                    else
                    {
                        sb.Append(printBytes(data, 0, data.Length));
                    }
                    Logging.i(TAG, getClientAddress(), "data(hex): " + sb.ToString());

                }



                // Outside bulk mode the whole buffer from index 0 is sent, which is just this
                // payload when the buffer was empty. In bulk mode an immediate send writes only
                // the last data.Length bytes, this payload, and removes them from the buffer.
                if (!onBulkTransfer)
                {
                    _send(write_buffer_pointer, timeout, stopIfResetting);
                }
                else
                {
                    if (immediately)
                    {
                        _send(data.Length, timeout, stopIfResetting);
                    }
                }

            }
            catch (PrinterException)
            {
                throw;
            }
            catch (System.IO.IOException)
            {
                throw;
            }
        }


        /// <summary>
        /// Sends the last size bytes of the buffer, then moves write_buffer_pointer back by size.
        /// Example: pointer 500 and size 200 send indexes 300 to 499 and leave the pointer at 300.
        /// The pointer moves back on success and on any exception, so failed bytes are not resent
        /// by the next call.
        /// </summary>
        protected virtual void _send(int size, int timeout, bool stopIfResetting)
        {
            int newPointer;
            lock (syncObject)
            {
                // Set under the lock so this timeout holds for this write until the next
                // setWriteTimeout.
                controller.setWriteTimeout(timeout);
                newPointer = write_buffer_pointer - size;
                try
                {
                    controller.write(Arrays.copyOfRange(writeBuffer, newPointer, write_buffer_pointer), stopIfResetting);
                }
                catch (PrinterException)
                {
                    write_buffer_pointer = newPointer;
                    Logging.d(TAG, getClientAddress(), "Write failed! Set write_buffer_pointer=" + write_buffer_pointer);
                    throw;
                }
                catch (Exception)
                {
                    write_buffer_pointer = newPointer;
                    Logging.d(TAG, getClientAddress(), "Write failed! Set write_buffer_pointer=" + write_buffer_pointer);
                    throw;
                }
                write_buffer_pointer = newPointer;
            }
        }

        /// <summary>
        /// Writes a whole array with stopIfResetting true, so a reset started during the bulk send
        /// stops it between chunks; write_buffer_pointer is not touched.
        /// </summary>
        private void _sendByteArray(byte[] data, int timeout)
        {
            lock (syncObject)
            {
                try
                {
                    controller.setWriteTimeout(timeout);


                    if (Logging.getLogLevel() >= 3)
                    {
                        Logging.d(TAG, getClientAddress(), "data to sent: " + printBytes(data, 0, data.Length));
                    }

                    controller.write(data, true);
                }
                catch (PrinterException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }


        private void printWriteBuffer()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("WriteBuffer: ");

            for (int i = 0; i < write_buffer_pointer; i++)
            {
                sb.Append(String.Format("{0:X2} ", writeBuffer[i]));
            }

            Logging.i(TAG, getClientAddress(), sb.ToString());
        }

        /// <summary>
        /// Formats data from start up to end (exclusive, not a length) as lower-case two-digit hex
        /// separated by spaces.
        /// </summary>
        private String printBytes(byte[] data, int start, int end)
        {
            StringBuilder b = new StringBuilder();

            for (int i = start; i < end; i++)
            {
                b.Append(String.Format("{0:x2} ", data[i]));
            }
            return b.ToString();

        }

        /// <summary>
        /// Set reset flag. If true, That will stop sending data to printer(OutputStream).
        /// But that won't make printer reset. Actually reset is executed in read thread.
        /// </summary>
        /// <param name="isResetting"></param>
        public void setResetFlag(bool isResetting)
        {
            // The local flag is only what getResetFlag reports; the write loops check the
            // controller's copy.
            this.onReset = isResetting;
            this.controller.setResetFlag(onReset);
        }

        public bool getResetFlag()
        {
            return this.onReset;
        }

        public bool checkRegistoryALVIRIO()
        {

            // Opens HKEY_CURRENT_USER\Software read-only and returns true if a value (not a
            // subkey) with the name below sits directly under it; a missing key gives false.
            Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software", false);
            if (localMachine != null)
            {
                string[] names = localMachine.GetValueNames();

                foreach (string name in names)
                {
                    if (name == "ALVIRIO")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected void clearWriteBuffer()
        {
            // After this writeBuffer is null, so send, _send and the bulk methods would fail on
            // it; the forced collection is there to release the large array.
            Array.Clear(writeBuffer, 0, writeBuffer.Length);
            writeBuffer = null;

            //ガベージコレクト
            System.GC.Collect();

            Logging.i(TAG, "clearWriteBuffer", "writeBuffer = null");
        }
    }

}
