/*
 * Wraps a device path opened as a FileStream and turns its exceptions into integer result codes.
 * Open starts a background thread that reads the device in blocks and pushes each byte into a
 * shared queue. Read takes bytes from that queue and waits briefly when it is empty. The queue is
 * also the lock and monitor for deviceGone, which the reader thread or Close sets and which makes
 * Read and Write report the device as gone. Write can also fail once the time set through
 * SetUserTimeout has passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    /// <summary>
    /// The printer's USB port, reached through its device path, opened for reading and writing.
    /// Results are 0 or an error code: 2 not found, 5 access denied, 1460 timeout, 1167 device gone.
    /// </summary>
    public class PortLPT
    {
        public const int ERROR_DEVICE_NOT_CONNECTED = 1167;
        public const int ERROR_TIMEOUT = 1460;
        /// <summary>
        /// How long one Read waits for data on an empty queue, so a caller polling in a loop is
        /// never blocked indefinitely.
        /// </summary>
        private const int READ_WAIT_MILLIS = 500;

        private FileStream stream;
        private readonly Queue<byte> received = new Queue<byte>();
        private bool deviceGone = false;
        private long startTime;
        private int timeout = Timeout.Infinite;

        public int Open(string portName)
        {
            try
            {
                // Only not-found and access errors become codes; any other exception from opening
                // reaches the caller.
                stream = new FileStream(portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }
            catch (FileNotFoundException)
            {
                return (int)APIErrors.ERROR_FILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException)
            {
                return (int)APIErrors.ERROR_FILE_NOT_FOUND;
            }
            catch (UnauthorizedAccessException)
            {
                return (int)APIErrors.ERROR_ACCESS_DENIED;
            }
            // Reset on each open so a port closed earlier can be opened again, since Close leaves
            // it true.
            deviceGone = false;
            // A device read blocks until data comes, so it runs on a background thread that cannot
            // keep the process alive; Read only waits a short while for what that thread queued.
            Thread reader = new Thread(ReadDevice);
            reader.IsBackground = true;
            reader.Start(stream);
            return 0;
        }

        private void ReadDevice(object device)
        {
            FileStream input = (FileStream)device;
            byte[] buffer = new byte[1024];
            try
            {
                int size;
                // A return of 0 at end of stream ends the loop the same way an exception does, and
                // both lead to the block below.
                while ((size = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (received)
                    {
                        for (int i = 0; i < size; i++)
                        {
                            received.Enqueue(buffer[i]);
                        }
                        // Wakes a Read waiting in Monitor.Wait as soon as bytes are queued,
                        // instead of after the full wait.
                        Monitor.PulseAll(received);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (received)
            {
                // Only the thread of the current stream marks the device gone; after Close and a
                // new Open, the old thread ending here must not flag the new stream.
                if (input == stream)
                {
                    deviceGone = true;
                }
                Monitor.PulseAll(received);
            }
        }

        public int Read(ref byte[] buffer, int length, ref int size)
        {
            lock (received)
            {
                // A single wait, not a loop: if nothing arrives within READ_WAIT_MILLIS, the call
                // returns size 0 with result 0.
                if (received.Count == 0 && !deviceGone)
                {
                    Monitor.Wait(received, READ_WAIT_MILLIS);
                }
                size = 0;
                // Copies at most length bytes and leaves the rest queued for the next Read.
                // Example: with 1500 bytes queued and length 1024, size is 1024 and 476 bytes
                // remain.
                while (size < length && received.Count > 0)
                {
                    buffer[size++] = received.Dequeue();
                }
                // Bytes queued before the device went away are still handed out; the error code
                // comes only once the queue is empty.
                return (size == 0 && deviceGone) ? ERROR_DEVICE_NOT_CONNECTED : 0;
            }
        }

        public int Write(byte[] data, int length, ref int written)
        {
            if (stream == null || deviceGone)
            {
                return ERROR_DEVICE_NOT_CONNECTED;
            }
            // Measured from the caller's startTime, not from this call. Example: startTime 10000,
            // timeout 3000 and a clock at 13500 give 3500 > 3000, so the result is ERROR_TIMEOUT.
            if (timeout != Timeout.Infinite && PrinterManager.CurrentTimeMillis() - startTime > timeout)
            {
                return ERROR_TIMEOUT;
            }
            try
            {
                stream.Write(data, 0, length);
                stream.Flush();
                // All length bytes are sent or the call fails; on failure written keeps its
                // earlier value.
                written = length;
                return 0;
            }
            catch (IOException)
            {
                return ERROR_DEVICE_NOT_CONNECTED;
            }
        }

        /// <summary>
        /// Drops what was received and not yet read.
        /// </summary>
        public int Reset()
        {
            if (stream == null)
            {
                return (int)APIErrors.ERROR_INVALID_HANDLE;
            }
            lock (received)
            {
                received.Clear();
            }
            return 0;
        }

        public void Close()
        {
            lock (received)
            {
                FileStream old = stream;
                // Cleared under the lock so the reader thread's comparison with stream no longer
                // matches and a waiting Read wakes to find deviceGone set.
                stream = null;
                deviceGone = true;
                Monitor.PulseAll(received);
                if (old != null)
                {
                    old.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes after timeout milliseconds from startTime fail with the timeout code.
        /// </summary>
        public void SetUserTimeout(long startTime, int timeout)
        {
            this.startTime = startTime;
            this.timeout = timeout;
        }
    }
}
