/*
 * Shared base for connection-state monitors: holds the listener to notify and the transporter to
 * query, and keeps a deviceConnected flag that subclasses set through notifyOnlineStateChanged and
 * read when checking state.
 */
using System;



using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    public abstract class AbstractOfflineStateMonitor : OfflineStateMonitor
    {
        private static readonly String TAG = typeof(AbstractOfflineStateMonitor).Name;

        protected OfflineStateListener offlineStateListener;
        protected Transporter transporter;
        protected bool online;
        protected bool deviceConnected;
        public AbstractOfflineStateMonitor(OfflineStateListener osl, Transporter t)
        {
            this.offlineStateListener = osl;
            this.transporter = t;
        }

        public abstract void clean();
        public abstract bool checkOfflineState();

        /// <summary>
        /// Only records the flag and logs it; offlineStateListener is not called here.
        /// </summary>
        protected void notifyOnlineStateChanged(bool b)
        {

            Logging.i(TAG, "", "Set deviceConnected = " + b);

            deviceConnected = b;
        }
        public abstract void init();

    }
}
