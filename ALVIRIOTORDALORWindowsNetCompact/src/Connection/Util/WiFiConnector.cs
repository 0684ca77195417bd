/*
 * Opens a network printer connection on a background thread and waits for it within a time limit.
 * The constructor rejects a null address with a PrinterException and stores the address, port and
 * buffer size. connect builds a WiFiController from the model, address and buffer size, runs
 * ConnectRunnable.run on a background thread to call reconnect, and polls isConnected every 100 ms
 * for up to 5 seconds. It returns the controller as soon as it reports connected, or throws
 * IOException when time runs out.
 */
using System;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;
using System.Net.Sockets;
using System.Threading;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public class WiFiConnector : BaseConnector
    {
        private static readonly String TAG = typeof(WiFiConnector).Name;
        private String address;
        private int port;
        private int writeBufferSize;

        /// <summary>
        /// A PrinterException from the validity check reaches the caller unchanged.
        /// </summary>
        public WiFiConnector(string address, int port, PrinterModel model, int bufferSize)
            : base(model)
        {
            try
            {
                if (!checkValidity(address, port))
                {
                    throw new PrinterException(ErrorCode.ERR_PARAM, "Address or port number is invalid!");
                }
                this.address = address;
                this.port = port;
                this.writeBufferSize = bufferSize;
            }
            catch (PrinterException)
            {
                throw;
            }
        }

        public override Controller connect()
        {
            Logging.i(TAG, address, "Start to connect device through wifi: " + address + ":" + port);
            try
            {
                WiFiController controller = new WiFiController(printerModel, address, writeBufferSize);
                ConnectRunnable c = new ConnectRunnable(controller);
                Thread thread;
                thread = new Thread(
                     c.run);
                // As a background thread it does not keep the process alive, and it may still be
                // running when connect gives up.
                thread.IsBackground = true; 
                thread.Start();

                Thread.Sleep(100);

                long firstTime = PrinterManager.CurrentTimeMillis();
                // In the worst case this waits about 100 ms plus 5000 ms, checking roughly every
                // 100 ms against PrinterManager's clock.
                while ((PrinterManager.CurrentTimeMillis() - firstTime) < 5000)
                { 
                    if (controller.isConnected()) 
                    {
                        return controller;
                    }
                    Thread.Sleep(100);
                }
                throw new System.IO.IOException("Unable to connect.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only a null address fails; the port is logged, but any value passes.
        /// </summary>
        private bool checkValidity(String address, int port)
        {
            Logging.i(TAG, address, "Check parameter validity:");
            Logging.i(TAG, address, "Address = " + address);
            Logging.i(TAG, address, "Port = " + port);
            if (address == null)
            {
                Logging.e(TAG, address, "Address is empty!");
                return false;
            }
            return true;
        }

        public  class ConnectRunnable
        {
            private static readonly string SubTAG = typeof(ConnectRunnable).Name;

            private  WiFiController controller;

            public  ConnectRunnable( WiFiController controller)
            {      
                this.controller = controller;
            }

            /// <summary>
            /// Exceptions are logged and swallowed, so connect sees a failure only as isConnected
            /// staying false until its timeout.
            /// </summary>
            public void run() {
                try
                {
                    Logging.i(SubTAG, controller.getAddress(), "Start to connect socket ...");
                    // make sure leaving the previous socket
                    controller.reconnect();

                    if (controller.isConnected())
                    {
                        Logging.i(SubTAG, controller.getAddress(), "Connection established successfully.");
                    }
                    else
                    {
                        Logging.e(SubTAG, controller.getAddress(), "Socket is not connected.");

                    }
                }
                catch (Exception e)
                {
                    Logging.e(SubTAG, controller.getAddress(), e.Message);
                }
            }
        }
    }
}
