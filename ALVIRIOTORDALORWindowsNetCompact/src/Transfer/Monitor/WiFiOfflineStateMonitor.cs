/*
 * Decides on each check whether the Wi-Fi link is lost, idle too long or up, and tells the
 * listener. A lost link is checked before idle time, so a dead link is reported as LOST, never
 * TIMEOUT. Both failure cases return false; only ESTABLISHED returns true.
 */
using System;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    /// <summary>
    /// Wi-Fi monitor: LOST when the link is gone, TIMEOUT when it has been idle past the socket
    /// keeping time, ESTABLISHED otherwise.
    /// </summary>
    public class WiFiOfflineStateMonitor : AbstractOfflineStateMonitor
    {
        private static readonly String TAG = typeof(WiFiOfflineStateMonitor).Name;

        private String address;
        private TimeoutBasedTransporter timeoutBasedTransporter;

        public WiFiOfflineStateMonitor(String address, OfflineStateListener osl, TimeoutBasedTransporter t)
            : base(osl, t)
        {
            this.address = address;
            this.timeoutBasedTransporter = t;
        }

        public override void init()
        {
            Logging.i(TAG, address, "Init: start watching the Wi-Fi link.");
            // The link counts as online from the start, and checkOfflineState reports its state
            // after that.
            notifyOnlineStateChanged(true);
        }

        public override bool checkOfflineState()
        {
            // deviceConnected and transporter come from the base class, and either one failing
            // means LOST.
            if (!deviceConnected || !transporter.isConnected())
            {
                Logging.w(TAG, address, "State is changed to offline!");
                offlineStateListener.onStateChanged(OnlineState.LOST);
                return false;
            }

            if (!timeoutBasedTransporter.checkLastActiveTimeValidity())
            {
                Logging.w(TAG, address, "Socket keeping time is over. Re-establish the link.");
                offlineStateListener.onStateChanged(OnlineState.TIMEOUT);
                // The link was opened again by the listener; its idle time starts now.
                timeoutBasedTransporter.updateLastActiveTime();
                return false;
            }

            // ESTABLISHED is sent on every passing check, not only when the state changes.
            offlineStateListener.onStateChanged(OnlineState.ESTABLISHED);
            return true;
        }

        public override void clean()
        {
            Logging.i(TAG, address, "Stop watching the Wi-Fi link.");
        }
    }
}
