using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    /// <summary>
    /// A controller class to make Wi-Fi data transporter
    /// </summary>
    public class WiFiDataTransporter : TimeoutBasedTransporter
    {
        /// <summary>
        /// Constructor of WiFiDataTransporter
        /// </summary>
        /// <param name="controller">Communicate controller</param>
        /// <param name="socketKeepingTime">Keeping time of communication socket</param>
        public WiFiDataTransporter(Controller controller, int socketKeepingTime)
            : base(controller, socketKeepingTime)
        {
        }

        /// <summary>
        /// Get Wi-Fi printer interface
        /// </summary>
        /// <returns>Wi-Fi printer interface</returns>
        public override PrinterInterface getPrinterInterface()
        {
            // Wi-Fi links report the TCP interface. The idle timeout in seconds goes unchanged to
            // TimeoutBasedTransporter.
            return PrinterInterface.PRN_IF_TCP;
        }
    }

}
