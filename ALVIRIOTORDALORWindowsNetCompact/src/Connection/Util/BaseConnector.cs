/*
 * Abstract base for connectors: it keeps the PrinterModel given to the constructor in a field that
 * subclasses read when connect builds a Controller.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public abstract class BaseConnector : Connector
    {
        protected internal PrinterModel printerModel;

        public abstract Controller connect();

        public BaseConnector(PrinterModel model)
        {
            printerModel = model;
        }
    }
}
