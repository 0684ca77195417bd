/*
 * Reports online state for a USB transport to an OfflineStateListener: init signals online at
 * once, and each checkOfflineState call reports LOST or ESTABLISHED to the listener and returns
 * the same result as a bool.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

public class UsbOfflineStateMonitor : AbstractOfflineStateMonitor
{
    private static readonly string TAG = typeof(UsbOfflineStateMonitor).Name;
    private string address;

    public UsbOfflineStateMonitor(OfflineStateListener osl, Transporter t)
        : base(osl, t)
    {
        // The client address is read once here and used only as log context.
        this.address = t.getClientAddress();
    }

    public override void init()
    {
        Logging.i(TAG, this.address, "Init: register USB broadcast receiver.");
        this.notifyOnlineStateChanged(true);
    }

    public override bool checkOfflineState()
    {
        // Either a cleared deviceConnected or a disconnected transporter gives LOST; the two
        // branches differ only in their log text.
        if (!this.deviceConnected || !this.transporter.isConnected())
        {
            if (!this.transporter.isConnected())
            {
                Logging.w(TAG, this.address, "Usb state is changed to offline!");
                this.offlineStateListener.onStateChanged(OnlineState.LOST);
                return false;
            }

            Logging.w(TAG, this.address, "State is changed to offline!");
            this.offlineStateListener.onStateChanged(OnlineState.LOST);
            return false;
        }

        this.offlineStateListener.onStateChanged(OnlineState.ESTABLISHED);
        return true;
    }

    public override void clean()
    {
        Logging.i(TAG, this.address, "Unregister USB broadcast receiver.");
    }
}
