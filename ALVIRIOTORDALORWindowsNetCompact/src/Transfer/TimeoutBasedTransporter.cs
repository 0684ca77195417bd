using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    /// <summary>
    /// A data transporter which knows last active time of communication linkage
    /// </summary>
    public abstract class TimeoutBasedTransporter : MonitoringDataTransporter
    {
        /// <summary>
        /// socketKeepingTime is in seconds, as passed in. Expiry checks use the millisecond copy,
        /// e.g. a timeout of 30 gives 30000.
        /// </summary>
        protected int socketKeepingTime;
        protected int socketKeepingTimeMillis;
        protected long lastActiveTime;

        private static readonly string TAG = typeof(TimeoutBasedTransporter).Name;

        private readonly object syncObject = new object();

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="controller">The controller responsible for transporter socket</param>
        /// <param name="timeout">Keeping time of established communication channel</param>
        public TimeoutBasedTransporter(Controller controller, int timeout)
            : base(controller)
        {
            socketKeepingTime = timeout;
            socketKeepingTimeMillis = timeout * 1000;
            // The clock starts at construction, so a new transporter counts as active for one full
            // keeping time before its first send.
            lastActiveTime = PrinterManager.CurrentTimeMillis();
            Logging.i(TAG, getClientAddress(), "Set last active time = " + lastActiveTime);
        }

        /// <summary>
        /// Update last active time
        /// </summary>
        public void updateLastActiveTime()
        {
            lastActiveTime = PrinterManager.CurrentTimeMillis();
            Logging.i(TAG, getClientAddress(), "Set last active time = " + lastActiveTime);
        }

        /// <summary>
        /// Check last active time of transporter object
        /// </summary>
        /// <returns>whether last receiving time elapsed over socket's keeping time</returns>
        public bool checkLastActiveTimeValidity()
        {
            long currentTime = PrinterManager.CurrentTimeMillis();
            // The boundary is inclusive: at exactly socketKeepingTimeMillis since the last
            // activity the link already counts as expired.
            if (currentTime - lastActiveTime >= socketKeepingTimeMillis)
            {
                Logging.i(TAG, "current - lastActiveTime=" + (currentTime - lastActiveTime), ">= socketKeepingTimeMillis=" + socketKeepingTimeMillis);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get keeping time of communication socket
        /// </summary>
        /// <returns>Keeping time of communication socket</returns>
        public int getSocketKeepingTime()
        {
            return socketKeepingTime;
        }

        public override void onStateChanged(OnlineState online)
        {
            PrinterStatus status = getCurrentPrinterStatus();
            // Going offline while the status also reports the offline error restarts the idle
            // clock. The base class is notified either way.
            if ((OnlineState.TIMEOUT == online) && status.GetErrOffline())
            {
                updateLastActiveTime();
            }
            base.onStateChanged(online);
        }

        protected override void _send(int size, int timeout, bool stopIfResetting)
        {
           // Sends are serialized so each timestamp follows its own send. Only a send that returns
           // normally refreshes the time. An IOException leaves lastActiveTime unchanged and
           // reaches the caller.
           lock(syncObject)
            {
                try
                {
                    base._send(size, timeout, stopIfResetting);
                    updateLastActiveTime();
                }
                catch (System.IO.IOException)
                {
                    throw;
                }
            }
        }
    }
}
