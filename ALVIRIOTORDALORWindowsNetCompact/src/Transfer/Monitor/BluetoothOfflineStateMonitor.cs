/*
 * Bluetooth connection-state monitor that treats the device as connected once init runs and, on
 * each check, reports LOST or ESTABLISHED to the listener from that flag and the transporter's
 * connection state.
 */
using System;



using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    public class BluetoothOfflineStateMonitor : AbstractOfflineStateMonitor
    {
        private static readonly String TAG = typeof(BluetoothOfflineStateMonitor).Name;

        private String address;


        public BluetoothOfflineStateMonitor(OfflineStateListener osl, Transporter t)
            : base(osl, t)
        {
            // The address is read once at construction and used only for logging.
            this.address = t.getClientAddress();
        }


        public override void init()
        {
            Logging.i(TAG, address, "Init: register Bluetooth broadcast receiver.");
            notifyOnlineStateChanged(true);
        }

        public override bool checkOfflineState()
        {
            // Offline when init has not yet set deviceConnected or the transporter has lost its
            // connection; the listener is told on every call, not only when the state changes.
            if (deviceConnected == false || !transporter.isConnected())
            {
                Logging.w(TAG, address, "State is changed to offline!");

                offlineStateListener.onStateChanged(OnlineState.LOST);
                return false;
            }

            offlineStateListener.onStateChanged(OnlineState.ESTABLISHED);

            return true;
        }

        public override void clean()
        {
            Logging.i(TAG, address, "Unregister Bluetooth broadcast receiver.");

        }
    }

}
