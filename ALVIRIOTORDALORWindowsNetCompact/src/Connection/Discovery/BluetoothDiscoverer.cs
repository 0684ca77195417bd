using System;
using System.Collections.Generic;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery
{
    /// <summary>
    /// Bluetooth Discoverer class
    /// </summary>
    public class BluetoothDiscoverer : Discoverer
    {
        /// <summary>
        /// Define the maximum number of bluetooth devices.
        /// </summary>
        private const int MAX_DEVICES = 255;
        private DiscoveryHandler _discoveryHandler;
        private bool _isDiscovering;
        /// <summary>
        /// Static, so all instances share it. A new discoverer replaces it and each run clears it.
        /// GetDiscoveredPrinter hands out this live list, not a copy.
        /// </summary>
        private static List<DiscoveredPrinter> _discoveredPrinterList;

        private static readonly string TAG = typeof(BluetoothDiscoverer).Name;

        /// <summary>
        /// Start Bluetooth Discovery
        /// </summary>
        /// <param name="model">Printer's model</param>
        /// <param name="handler">Discovery handler</param>
        public BluetoothDiscoverer(PrinterModel model, DiscoveryHandler handler)
        {
            // With a null handler, discovery still runs but reports no finish or cancel callbacks.
            if (handler != null)
            {
                _discoveryHandler = handler;
            }

            //initialize the discovered printer list
            _discoveredPrinterList = new List<DiscoveredPrinter>();
            // Any failure of the Bluetooth check surfaces as ERR_INIT_FAILED, so no discoverer is
            // built while this check throws.
            try
            {
                //detect the Bluetooth is whether enabled or not
                BluetoothClientAdapter.EnsureBluetoothIsEnabled();
            }
            catch (Exception)
            {
                // Bluetooth is not enabled.
                throw new PrinterException(ErrorCode.ERR_INIT_FAILED, "Bluetooth is not enabled!");
            }
        }

        /// <summary>
        /// BluetoothDiscoverer destructor
        /// </summary>
        ~BluetoothDiscoverer()
        {
            Logging.d(TAG, "", "BluetoothDiscoverer dispose");
        }

        /// <summary>
        /// Start bluetooth discovery
        /// </summary>
        public void StartDiscovery()
        {
            Logging.i(TAG, "", "Start bluetooth discovery. Register bluetooth device broadcast receiver.");
            //if bluetooth discovery is in the process, cancel this discovery
            if (_isDiscovering)
            {
                Logging.w(TAG, "", "Bluetooth discovery is running. Stop it and restart.");
                // This blocks for about a second and fires DiscoveryCanceled before the new run
                // begins.
                CancelDiscovery();
            }

            // Set before the thread starts so that a callback from the new run is not taken for a
            // cancelled one.
            _isDiscovering = true;
            //start the discovery thread for bluetooth discovery
            Thread thread = new Thread(new ThreadStart(startDiscoveryPrinter));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Cancel the bluetooth discovery
        /// </summary>
        public void CancelDiscovery()
        {
            Logging.i(TAG, "", "Cancel bluetooth discovery. Unregister broadcast receiver.");
            // Clearing the flag is the only cancel signal. A pending callback sees it, ends the
            // async call and reports no result.
            _isDiscovering = false;
            //wait for the discovery thread to end
            Thread.Sleep(1000);
            //discovery cancel callback function
            if (_discoveryHandler != null)
                _discoveryHandler.DiscoveryCanceled();
        }

        /// <summary>
        /// Judge the discoverer is running or not
        /// </summary>
        /// <returns>Boolean value</returns>
        public bool IsDiscovering()
        {
            return _isDiscovering;
        }

        /// <summary>
        /// Get discovered printer
        /// </summary>
        /// <returns>discovered printer list</returns>
        public List<DiscoveredPrinter> GetDiscoveredPrinter()
        {
            return _discoveredPrinterList;
        }

        /// <summary>
        /// Thread function for discovery
        /// </summary>
        private void startDiscoveryPrinter()
        {
            Logging.i(TAG, "", "Start Bluetooth discovery.");
            try
            {
                //reset the discovered printer list
                _discoveredPrinterList.Clear();

                //detect the Bluetooth is whether enabled or not
                BluetoothClientAdapter.EnsureBluetoothIsEnabled();

                using (BluetoothClient cli = new BluetoothClient())
                {
                    // start the bluetooth discovery
                    cli.BeginDiscoverDevices(MAX_DEVICES,    // maximum number of bluetooth devices that can be detected.
                                             true,          // return right away when the detection is completed.
                                             true,          // read remote device's name.
                                             true,          // read remote device's authentication status.
                                             false,         // read remote device's category.
                                             DiscoverDevicesCallback, // discovery callback function when it detects a new device or completes detection.
                                             cli);
                }
            }
            catch (Exception ex)
            {
                // A run that could not start ends as cancelled, as a failed Wi-Fi run does.
                Logging.w(TAG, "", "Bluetooth discovery is running. Stop it and restart." + ex);
                _isDiscovering = false;
                if (_discoveryHandler != null)
                    _discoveryHandler.DiscoveryCanceled();
            }
        }

        /// <summary>
        /// Discovery callback function
        /// </summary>
        /// <param name="result">Discovery result</param>
        private void DiscoverDevicesCallback(IAsyncResult result)
        {
            // AsyncState carries the client given as the last BeginDiscoverDevices argument.
            BluetoothClient cli = result.AsyncState as BluetoothClient;

            //if the discovery is canceled.
            if (!_isDiscovering)
            {
                try
                {
                    // The async call is still ended after a cancel. A failure to end it is only
                    // logged.
                    cli.EndDiscoverDevices(result);
                }
                catch
                {
                    Logging.w(TAG,"","Fail to EndDiscoverDevices");
                }
                return;
            }
            if (result.IsCompleted)
            {
                try
                {
                    // ending bluetooth device detection and fill detection result.
                    BluetoothDeviceInfo[] availableDevices = cli.EndDiscoverDevices(result);
                    if (availableDevices != null)
                    {
                        for (int i = 0; i < availableDevices.Length; i++)
                        {
                            BluetoothDeviceInfo device = availableDevices[i];

                            // judge whether the detected bluetooth device is printer or not...
                            // major device class = imaging, minor device class = printer
                            if (device.ClassOfDevice.Device == DeviceClass.ImagingPrinter)
                            {
                                string address = device.DeviceAddress.ToString();
                                // Inserts colons between the six byte pairs of the 12 hex digits,
                                // e.g. "001122334455" becomes "00:11:22:33:44:55".
                                address = address.Substring(0, 2) + ":" +
                                          address.Substring(2, 2) + ":" +
                                          address.Substring(4, 2) + ":" +
                                          address.Substring(6, 2) + ":" +
                                          address.Substring(8, 2) + ":" +
                                          address.Substring(10, 2);
                                // printer bluetooth device found, add device info to list.
                                DiscoveredPrinter printer = new DiscoveredPrinter(device.DeviceName,
                                                                                            PrinterInterface.PRN_IF_BT,
                                                                                            address,
                                                                                            null,
                                                                                            null);
                                _discoveredPrinterList.Add(printer);
                                Logging.i(TAG, "", "Printer device found, DeviceName:" + device.DeviceName);
                            }
                        }
                        // Rechecked so that a cancel landing during the loop suppresses
                        // DiscoveryFinished. The handler is still told when no printer matched.
                        if ((_discoveryHandler != null) && (_isDiscovering))
                        {
                            if (_discoveredPrinterList.Count == 0)
                            {
                                Logging.w(TAG, "", "No device found!");
                            }
                            _discoveryHandler.DiscoveryFinished();
                            // Cleared after the callback, so IsDiscovering still reads true inside
                            // DiscoveryFinished.
                            _isDiscovering = false;
                        }
                    }
                }
                catch
                {
                    // A failure while ending discovery or building the list is only logged, and
                    // DiscoveryFinished is then not called.
                    Logging.w(TAG,"","can't get BluetoothDeviceInfo");
                }
            }
        }
    }
}
