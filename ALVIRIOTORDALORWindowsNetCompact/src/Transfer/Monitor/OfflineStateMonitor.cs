/*
 * Declares setup, a boolean offline-state check and teardown; implementations supply all
 * behaviour.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    public interface OfflineStateMonitor
    {
        void init();
        bool checkOfflineState();
        void clean();
    }

}
