/*
 * Builds a Bluetooth controller for one printer address and makes a single connect attempt through
 * the nested ConnectRunnable, which logs any exception instead of throwing it. connect then asks
 * the controller whether the link came up. If it did not, connect closes the controller and throws
 * an IOException, so the caller gets either a controller reporting itself connected or an
 * exception.
 */
using System;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    /// <summary>
    /// Opens the serial port service of a Bluetooth printer at a given address.
    /// </summary>
    public class BluetoothConnector : BaseConnector
    {
        private static readonly String TAG = typeof(BluetoothConnector).Name;
        private String address;
        private int connectTimeout;
        private int writeBufferSize;

        public BluetoothConnector(String address, PrinterModel model, int connectTimeout, int bufferSize)
            : base(model)
        {
            // Only null is rejected here; an empty string passes this check.
            if (address == null)
            {
                throw new PrinterException(ErrorCode.ERR_PARAM, "Address is invalid!");
            }
            this.address = address;
            this.connectTimeout = connectTimeout;
            this.writeBufferSize = bufferSize;
        }

        public override Controller connect()
        {
            Logging.i(TAG, address, "Start to connect device through bluetooth: " + address);
            BluetoothController controller = new BluetoothController(printerModel, address, connectTimeout, writeBufferSize);
            // run is called directly, so the attempt runs on the calling thread and connect blocks
            // until it ends; exceptions from Connect are swallowed inside run and never reach this
            // method.
            new ConnectRunnable(controller).run();
            if (!controller.isConnected())
            {
                // The controller is closed before throwing because nobody else receives it, so
                // nothing else could release what the failed attempt opened.
                controller.close();
                throw new System.IO.IOException("Unable to connect.");
            }
            return controller;
        }

        /// <summary>
        /// One connect attempt; failures are only logged, and the caller sees them through
        /// isConnected.
        /// </summary>
        public class ConnectRunnable
        {
            private static readonly string SubTAG = typeof(ConnectRunnable).Name;

            private BluetoothController controller;

            public ConnectRunnable(BluetoothController controller)
            {
                this.controller = controller;
            }

            public void run()
            {
                try
                {
                    Logging.i(SubTAG, controller.getAddress(), "Start to connect bluetooth ...");
                    controller.Connect();
                }
                catch (Exception e)
                {
                    Logging.e(SubTAG, controller.getAddress(), e.Message);
                }
            }
        }
    }
}
