/*
 * PrinterDiscovery must refuse a USB discovery request with ERR_PARAM. A cancel issued while no
 * discovery is running must fail with ERR_INVALID_STATE. Each failure is caught as
 * PrinterException and checked through GetErrorCode.
 */
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void UsbDiscoveryAndACancelWithNothingRunningAreRefused()
        {
            PrinterDiscovery discovery = new PrinterDiscovery();

            PrinterException usb = Assert.Throws<PrinterException>(
                () => discovery.StartDiscoveryPrinter(null, PrinterInterface.PRN_IF_USB, 1, 1));
            Assert.Equal(ErrorCode.ERR_PARAM, usb.GetErrorCode());

            PrinterException cancel = Assert.Throws<PrinterException>(() => discovery.CancelDiscoveryPrinter());
            Assert.Equal(ErrorCode.ERR_INVALID_STATE, cancel.GetErrorCode());
        }
    }
}
