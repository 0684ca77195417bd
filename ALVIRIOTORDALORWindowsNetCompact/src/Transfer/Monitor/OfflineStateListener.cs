/*
 * Implementers receive an OnlineState value each time onStateChanged is called.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor
{
    public interface OfflineStateListener
    {
        void onStateChanged(OnlineState state);
    }

}
