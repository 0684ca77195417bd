/*
 * Three connection states (established, timed out or lost) passed to OfflineStateListener.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    public enum OnlineState
    {
        ESTABLISHED,
        TIMEOUT,
        LOST
    }
}
