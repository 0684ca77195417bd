/*
 * Bluetooth variant of the monitoring transporter that adds only its interface type.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer.Monitor;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer
{
    public class BluetoothDataTransporter : MonitoringDataTransporter
    {
        public BluetoothDataTransporter(Controller controller):base(controller)
        {
        }
         
        /// <summary>
        /// This value makes the receiving thread create a BluetoothOfflineStateMonitor.
        /// </summary>
        public override PrinterInterface getPrinterInterface() 
        {
            return PrinterInterface.PRN_IF_BT;
        }

    }
}
