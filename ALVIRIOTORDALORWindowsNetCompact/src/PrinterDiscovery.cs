/*
 * Runs one printer search at a time through a single discoverer field. StartDiscoveryPrinter
 * refuses USB, cancels any search still running, builds a Bluetooth or Wi-Fi discoverer (clamping
 * the Wi-Fi retry and timeout first) and starts it. CancelDiscoveryPrinter and GetFoundPrinter
 * then act on that same discoverer. Failures in all three methods surface as PrinterException:
 * those already of that type are logged and rethrown, and the rest are logged and wrapped as
 * ERR_INIT_FAILED.
 */
using System;
using System.Collections.Generic;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter {
    public class PrinterDiscovery {
        public static readonly String TAG = typeof(PrinterDiscovery).Name;

        private Discoverer discoverer;

        private PrinterModel printerModel;

        private const int TIMEOUT_MIN = 3;
        private const int TIMEOUT_MAX = 60;

        private const int RETRY_MIN = 1;
        private const int RETRY_MAX = 5;

        private String NO_ADDRESS = "";
        /// <summary>
        /// The log file is set up here, so logging works before any discovery call.
        /// </summary>
        public PrinterDiscovery() {
            Logging.setupLogFile();
            Logging.i(TAG, NO_ADDRESS, "============ Discovery Log start ============");
        }

        public void StartDiscoveryPrinter(DiscoveryHandler handler, PrinterInterface printerInterface, int retry, int timeout) {
            try {
                Logging.i(TAG, NO_ADDRESS, "Start discovery, interface: " + printerInterface + ", retry: " + retry + ", timeout: " + timeout);

                // USB is refused before the running discovery is touched, so a USB request leaves
                // any current search going.
                if (printerInterface == PrinterInterface.PRN_IF_USB) {
                    throw new PrinterException(ErrorCode.ERR_PARAM, "Can not discovery USB device!");
                }

                // A search that is still running is cancelled and replaced instead of being
                // refused.
                if (discoverer != null && discoverer.IsDiscovering()) {
                    Logging.w(TAG, NO_ADDRESS, "Discovery is already running. Stop current discovery and restart a new one.");
                    discoverer.CancelDiscovery();
                }

                switch (printerInterface) {
                    case PrinterInterface.PRN_IF_BT:
                        Logging.w(TAG, NO_ADDRESS, "Interface is Bluetooth. Ignore retry and timeout parameter.");
                        discoverer = new BluetoothDiscoverer(printerModel, handler);
                        break;
                    case PrinterInterface.PRN_IF_TCP:
                        // Only Wi-Fi uses the limits: a timeout of 0 becomes 3 and 90 becomes 60,
                        // and a retry of 0 becomes 1 and 8 becomes 5.
                        if (timeout < TIMEOUT_MIN) {
                            Logging.w(TAG, NO_ADDRESS, "timeout < 3, set timeout to 3");
                            timeout = TIMEOUT_MIN;
                        } else if (timeout > TIMEOUT_MAX) {
                            Logging.w(TAG, NO_ADDRESS, "timeout > 60, set timeout to 60");
                            timeout = TIMEOUT_MAX;
                        }

                        if (retry < RETRY_MIN) {
                            Logging.w(TAG, NO_ADDRESS, "retry < 1, set retry to 1");
                            retry = RETRY_MIN;
                        } else if (retry > RETRY_MAX) {
                            Logging.w(TAG, NO_ADDRESS, "retry > 5, set retry to 5");
                            retry = RETRY_MAX;
                        }

                        discoverer = new WiFiDiscoverer(printerModel, handler, retry, timeout);
                        break;
                    default:
                        throw new PrinterException(ErrorCode.ERR_PARAM, "Unknown interface!");
                }

                try {
                    discoverer.StartDiscovery();
                } catch (System.IO.IOException e) {
                    Logging.e(TAG, NO_ADDRESS, "Failed to start discovery: " + e);
                    throw new PrinterException(ErrorCode.ERR_INIT_FAILED, "Failed to start disocvery: " + e);
                }
            } catch (PrinterException e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to start discovery: " + e.ToString());
                throw;
            } catch (Exception e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to start discovery: " + e.ToString());
                throw new PrinterException(ErrorCode.ERR_INIT_FAILED, e.Message);
            }
        }

        public void CancelDiscoveryPrinter() {
            try {
                // A discoverer that has already finished counts as not started, which gives
                // ERR_INVALID_STATE.
                if (discoverer == null || !discoverer.IsDiscovering()) {
                    throw new PrinterException(ErrorCode.ERR_INVALID_STATE, "Discovery is not yet started.");
                }

                discoverer.CancelDiscovery();
            } catch (PrinterException e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to cancel discovery: " + e.ToString());
                throw;
            } catch (Exception e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to cancel discovery: " + e.ToString());
                throw new PrinterException(ErrorCode.ERR_INIT_FAILED, "Failed to cancel disocvery: " + e.Message);
            }
        }

        public List<DiscoveredPrinter> GetFoundPrinter() {
            try {
                // Returns the list of the most recently created discoverer, even after a cancel.
                // Before the first StartDiscoveryPrinter the field is null, and the exception this
                // raises reaches the general catch and comes back as ERR_INIT_FAILED.
                return discoverer.GetDiscoveredPrinter();
            } catch (PrinterException e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to get discovered printer: " + e.ToString());
                throw;
            } catch (Exception e) {
                Logging.e(TAG, NO_ADDRESS, "Failed to get discovered printer: " + e.ToString());
                throw new PrinterException(ErrorCode.ERR_INIT_FAILED, e.Message);
            }
        }
    }
}
