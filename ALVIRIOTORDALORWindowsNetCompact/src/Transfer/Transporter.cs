/*
 * Declares the contract for a printer transport: connection, bulk-transfer and monitoring state, a
 * receive ring read through a write pointer and read size, bulk transfers with start and finish
 * calls that take timeouts, sending, resetting, and registering one status listener. Callers work
 * only through these methods; implementations supply all behaviour.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    /// <summary>
    /// The interface defines the definition of the public methods of 
    /// the Transporter clases.
    /// </summary>
    public interface Transporter
    {
        void startReceivingAndMonitoringThread();

        void registerStatusUpdateListener(StatusCallbackHandler listener);

        void unregisterStatusUpdateListener();

        bool isConnected();

        bool isBulkTransfering();

        bool isMonitoring();

        Controller getController();

        string getClientAddress();

        PrinterStatus getCurrentPrinterStatus();

        int getWritePointerLocation();

        int getReadSize();

        long getCallbackThreadId();

        /// <summary>
        /// Two ring reads: this one takes an explicit start offset, while the next takes only a
        /// length.
        /// </summary>
        byte[] copyFromRing(int start, int length);

        byte[] copyFromRingAndUpdatePointer(int length);

        PrinterInterface getPrinterInterface();

        PrinterModel getPrinterModel();

        bool startBulkTransfer(int timeout);

        bool finishBulkTransfer(int timeout);

        bool finishBulkTransferWithoutSending();

        /// <summary>
        /// Besides the data, each send carries a timeout and two flags, one for immediacy and one
        /// for reset handling.
        /// </summary>
        void send(byte[] data, int timeout, bool immediately, bool stopIfResetting);

        void reset();

        void setResponseTimeout(int timeout);

        void close();

        void setResetFlag(bool isResetting);

        bool getResetFlag();

        bool checkRegistoryALVIRIO();
    }

}
