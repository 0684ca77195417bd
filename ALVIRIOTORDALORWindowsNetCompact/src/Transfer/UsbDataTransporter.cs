using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    /// <summary>
    /// Monitoring transporter for USB. It reports PRN_IF_USB, so the receiving thread picks the
    /// USB offline monitor.
    /// </summary>
    public class UsbDataTransporter : MonitoringDataTransporter
    {
        public UsbDataTransporter(Controller controller) : base(controller)
        {
        }

        public override PrinterInterface getPrinterInterface()
        {
            return PrinterInterface.PRN_IF_USB;
        }
    }
}
