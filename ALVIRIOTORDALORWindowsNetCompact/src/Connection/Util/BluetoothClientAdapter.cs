/*
 * Wraps an InTheHand BluetoothClient to open a serial-port-profile connection to one device
 * address and to expose byte reads and writes over its stream. The constructor only checks the
 * radio and stores the address and timeout. Connect creates the client, retries until it is
 * connected or the time runs out, and keeps the NetworkStream that Write, Read and Flush then use.
 * Close tears down the stream and the client and resets the recreate flag, so Connect must run
 * before any I/O call.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public class BluetoothClientAdapter
    {
        public static readonly String TAG = typeof(BluetoothClientAdapter).Name;
        private BluetoothClient client;
        private BluetoothAddress address;
        /// <summary>
        /// Connection retry budget in milliseconds; the constructor always replaces this default.
        /// </summary>
        private int connectTimeout = 20000;
        /// <summary>
        /// Set only by Connect; it is null before Connect and after Close, and Write, Read and
        /// Flush dereference it directly.
        /// </summary>
        private NetworkStream Stream = null;
        /// <summary>
        /// True from the moment Connect builds a fresh client until an attempt succeeds. While it
        /// is false, the next Connect closes and rebuilds the client, so a repeat call tears down
        /// even a connected adapter and reconnects it.
        /// </summary>
        private bool mOnceCreatedInstance = false;

        public BluetoothClientAdapter(String macAddress, int timeout)
        {
            Utility.Logging.i(TAG, "BluetoothClientAdapter(), ", "constructor");
            // Throws if the radio cannot be brought to running, so no adapter is built while the
            // radio stays off; a missing radio only logs.
            EnsureBluetoothIsEnabled();
            BluetoothAddress ba = BluetoothAddress.Parse(macAddress);
            initialize(ba, timeout);
        }

        ~BluetoothClientAdapter()
        {
            Utility.Logging.i(TAG, "~BluetoothClientAdapter(), ", "distractor ");
            this.Close();
        }

        private void initialize(BluetoothAddress address, int timeout)
        {
            this.address = address;
            this.connectTimeout = timeout;
        }

        public virtual void Close()
        {
            if (this.Stream != null) {
                this.Stream.Close();
                this.Stream.Dispose();
                this.Stream = null;
            }

            if (this.client != null) {
                this.client.Close();
                this.client.Dispose();
                this.client = null;
            }

            // Every call pays this 500 ms pause, even when nothing was open.
            Thread.Sleep(500);
            mOnceCreatedInstance = false;
        }

        public NetworkStream GetStream()
        {
            // Reads from the client, not from the cached Stream; before the first Connect the
            // client is null.
            return client.GetStream();
        }

        public void Connect()
        {
            try {
                if (!mOnceCreatedInstance) {

                    // Releases any earlier stream and client before a new BluetoothClient replaces
                    // them.
                    this.Close();

                    EnsureBluetoothIsEnabled();

                    client = new BluetoothClient();
                    mOnceCreatedInstance = true;
                    Utility.Logging.i(TAG, "Connect(), ", "mOnceConnected = true");
                }

                long startTime = PrinterManager.CurrentTimeMillis();

                while (!client.Connected) {
                    try {
                        Utility.Logging.i(TAG, "Connect(), ", "client.Connect in");
                        // A failure is logged and retried. With the default 20000 ms budget,
                        // attempts repeat every call time plus 100 ms until about 20 s have
                        // passed.
                        client.Connect(address, BluetoothService.SerialPort);
                        Utility.Logging.i(TAG, "Connect(), ", "client.Connect out");
                        // Clearing the flag after a success means the next Connect starts over
                        // with a new client.
                        mOnceCreatedInstance = false;

                    } catch (Exception e) {
                       Utility.Logging.e(TAG, "Connect(), ", "Exception :" + e.ToString());
                    }
                    Thread.Sleep(100);
                    // The timeout is checked only after an attempt and its sleep, so at least one
                    // attempt always runs.
                    if (PrinterManager.CurrentTimeMillis() - startTime > connectTimeout) {
                        Utility.Logging.e(TAG, "Connect(), ", "Timeout !");
                        break;
                    }
                }
                // This also runs after a timeout. Anything thrown lands in the outer catch and is
                // only logged, so callers learn of a failure through IsConnected, not through an
                // exception.
                this.Stream = this.GetStream();
            } catch (Exception ex) {
                Utility.Logging.e(TAG,"Connect(), ","Exception :" + ex.ToString());
            }
        }

        public static void EnsureBluetoothIsEnabled()
        {
            try {

                // With no radio it logs and returns without throwing, and callers go on as if
                // Bluetooth were enabled.
                if (BluetoothRadio.PrimaryRadio == null) {

                    Utility.Logging.e(TAG, "EnsureBluetoothIsEnabled, ", "BluetoothRadio.PrimaryRadio == null.");
                    return ;
                }

                if (BluetoothRadio.PrimaryRadio.HardwareStatus != HardwareStatus.Running) {
                    BluetoothRadio.PrimaryRadio.Mode = RadioMode.Connectable;
                    int num = 0;
                    // Polls every 100 ms; num counts the waited milliseconds and reaches 8000
                    // after 80 polls.
                    while (num < 8000 && BluetoothRadio.PrimaryRadio.HardwareStatus != HardwareStatus.Running) {
                        Thread.Sleep(100);
                        num += 100;
                    }

                    if (num >= 8000) { throw new PrinterException(ErrorCode.ERR_ACCESS, "BluetoothClientAdapter::EnsureBluetoothIsEnabled():num >= 8000"); } //BT was not turned on
                }

            } catch (Exception ex) {
                Utility.Logging.e(TAG, "EnsureBluetoothIsEnabled, ", "Exception :" + ex.ToString());
                // Rethrows everything after logging, including the PrinterException raised above.
                throw;
            }
        }

        public bool IsConnected()
        {
            if (client != null) {
                long startTime = PrinterManager.CurrentTimeMillis();

                // Waits up to 3000 ms, in 50 ms steps, for Connected to turn true.
                while (!client.Connected) {

                    if (PrinterManager.CurrentTimeMillis() - startTime > 3000) {
                        Logging.i(TAG, "client.Connected = false  ", "Timeout ! >3000s");
                        return false;
                    }
                    Thread.Sleep(50);
                }
                return client.Connected; 
            } else {
                Utility.Logging.w(TAG, "IsConnected(), ", "client = null.");
                return false;
            }
        }

        public void Write(byte[] data, int offset, int length)
        {
            // When the stream is not writable, the data is dropped without an error.
            if (this.Stream.CanWrite) {
                this.Stream.Write(data, offset, length);
            }
        }

        public int Read(byte[] byteData)
        {
            return this.Read(byteData, 0, byteData.Length);
        }

        public int Read(byte[] data, int offset, int length)
        {
            if (this.Stream.CanRead) {
                return this.Stream.Read(data, offset, length);
            }
            // Zero is also returned when the stream cannot be read.
            return 0;
        }

        public void Flush()
        {
            this.Stream.Flush();
        }

    }
}
