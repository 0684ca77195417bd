/*
 * A TCP open to an address where nothing listens must throw PrinterException and leave IsOpened
 * false. Repeating the same Open on that PrinterManager checks that the failed attempt did not
 * leave the manager marked as opened.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void OpenOverWiFiWithNoPrinterFailsAndLeavesTheManagerClosed()
        {
            PrinterManager manager = new PrinterManager();

            // 127.0.0.2 is loopback, and nothing listens on its port 9100.
            PrinterException first = Assert.Throws<PrinterException>(
                () => manager.Open(PrinterInterface.PRN_IF_TCP, PrinterModel.PRN_MODEL_MP_B30, "127.0.0.2", 60));
            Assert.False(manager.IsOpened);

            PrinterException second = Assert.Throws<PrinterException>(
                () => manager.Open(PrinterInterface.PRN_IF_TCP, PrinterModel.PRN_MODEL_MP_B30, "127.0.0.2", 60));
            // Any error code other than ERR_OPENED passes here.
            Assert.NotEqual(ErrorCode.ERR_OPENED, second.GetErrorCode());
        }
    }
}
