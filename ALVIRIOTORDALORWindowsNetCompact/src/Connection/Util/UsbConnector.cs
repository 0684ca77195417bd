/*
 * Builds the USB controller for the given port, model and buffer size as soon as the connector is
 * created. Any failure there becomes a PrinterException with ERR_ACCESS that keeps the original
 * message.
 */
using System;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public class UsbConnector : BaseConnector
    {
        private UsbController usbController;
        private PrinterModel printerModel;
        private String portName;

        public UsbConnector(String portName, PrinterModel model, int bufferSize)
            : base(model)
        {
            try
            {
                this.usbController = new UsbController(portName, model, bufferSize);
                this.printerModel = model;
                this.portName = portName;
            }
            catch (Exception e)
            {
                // Error
                throw new PrinterException(ErrorCode.ERR_ACCESS, e.Message);
            }
        }

        /// <summary>
        /// Returns the controller made in the constructor; every call gives back that same
        /// instance.
        /// </summary>
        public override Controller connect()
        {
            return usbController;
        }
    }
}
