using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using PrinterStandIn;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    /// <summary>
    /// Bluetooth through the InTheHand stand-in and USB through a pseudo-terminal, both played by
    /// the printer stand-in.
    /// </summary>
    public class BluetoothUsbTests : IDisposable
    {
        /// <summary>
        /// Written with colons, while the devices file has 0011223344AA; BluetoothAddress.Parse
        /// strips the colons, so both parse to the same value and Connect finds this line.
        /// </summary>
        private const string PRINTER_ADDRESS = "00:11:22:33:44:AA";
        private readonly Printer printer = StandIn.Ready();
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder for the
        /// devices file, the pty link and the fifo.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bt-usb-tests-" + Guid.NewGuid());
        private Process bridge;

        public BluetoothUsbTests()
        {
            Directory.CreateDirectory(folder);
            string devices = Path.Combine(folder, "devices.txt");
            // The first line's endpoint is Printer.DATA_PORT; the second line has class other,
            // which the stub reads as DeviceClass.Miscellaneous, so discovery has a non-printer to
            // leave out (see Assert.Single below).
            File.WriteAllText(devices, "0011223344AA,MP-B30,printer,127.0.0.1:9100\n001122334455,Headset,other,127.0.0.1:9\n");
            // The stub rereads this file on every Connect and every discovery, so the variable
            // must be set before any manager is opened.
            Environment.SetEnvironmentVariable("INTHEHAND_DEVICES", devices);
        }

        public void Dispose()
        {
            // bridge stays null in tests that never call UsbPort.
            if (bridge != null && !bridge.HasExited)
            {
                bridge.Kill();
            }
            // Recursive, so it also removes devices.txt, the pty link and the fifo.
            Directory.Delete(folder, true);
        }

        private static PrinterManager OpenBluetooth(PrinterModel model)
        {
            PrinterManager manager = new PrinterManager();
            manager.Open(PrinterInterface.PRN_IF_BT, model, PRINTER_ADDRESS, 0);
            return manager;
        }

        /// <summary>
        /// A pseudo-terminal at the returned path, bridged to the stand-in's port once opened.
        /// </summary>
        private string UsbPort()
        {
            string path = Path.Combine(folder, "usb");
            // pty with raw,echo=0 passes bytes through unchanged, link puts a symlink to the
            // pseudo-terminal at path, and wait-slave holds off the TCP connection until the
            // library opens the pty.
            bridge = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,wait-slave,link=" + path + " tcp:127.0.0.1:" + Printer.DATA_PORT) { UseShellExecute = false });
            // socat creates the link on its own time, so the path is only handed out once it
            // exists.
            Assert.True(StandIn.WaitFor(() => File.Exists(path)));
            return path;
        }

        [Fact]
        public void BluetoothDiscoveryFindsOnlyThePrinter()
        {
            Recorder recorder = new Recorder();
            PrinterDiscovery discovery = new PrinterDiscovery();

            discovery.StartDiscoveryPrinter(recorder, PrinterInterface.PRN_IF_BT, 1, 3);

            // The stub's inquiry sleeps 500 ms before reading the devices file, so 10 s leaves
            // ample margin.
            Assert.True(recorder.Finished.WaitOne(10000));
            DiscoveredPrinter found = Assert.Single(discovery.GetFoundPrinter());
            Assert.Equal("MP-B30", found.GetPrinterModel());
            Assert.Equal(PRINTER_ADDRESS, found.GetBluetoothAddress());

            // Started again and cancelled at once, while the stub's inquiry thread is still
            // sleeping, so the cancel comes before any result.
            discovery.StartDiscoveryPrinter(recorder, PrinterInterface.PRN_IF_BT, 1, 3);
            discovery.CancelDiscoveryPrinter();
            Assert.True(recorder.Canceled.WaitOne(10000));
        }

        [Fact]
        public void EachModelPrintsOverBluetooth()
        {
            foreach (PrinterModel model in new[] { PrinterModel.PRN_MODEL_MP_A40, PrinterModel.PRN_MODEL_MP_B30, PrinterModel.PRN_MODEL_MP_B20 })
            {
                PrinterManager manager = OpenBluetooth(model);
                try
                {
                    Assert.False(manager.GetStatus().GetErrOffline());
                    byte[] sent = StandIn.Sent(() =>
                    {
                        manager.PrintText("over bluetooth\n");
                        manager.PrintBarcode(TypeBarcode.TYPE_BARCODE_CODE39, "BT", ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2, 0,
                            HriPositionBarcode.HRI_BARCODE_NONE, NwRatioBarcode.NWRATIO_BARCODE_1TO2);
                    });
                    Assert.True(StandIn.Contains(sent, Encoding.ASCII.GetBytes("over bluetooth\n")));
                    Assert.True(StandIn.Contains(sent, 0x1D, 0x6B, 0x45, 2, 0x42, 0x54));
                    if (model == PrinterModel.PRN_MODEL_MP_B20)
                    {
                        StandIn.Fails(ErrorCode.ERR_UNSUPPORTED_METHOD,
                            () => manager.SelectPageMode(0, 0, 100, 100, Direction.DIRECTION_LEFT_TO_RIGHT));
                        // The ROTATE_180 call must fail with ERR_PARAM and put no byte on the
                        // link.
                        Assert.Empty(StandIn.Sent(() => StandIn.Fails(ErrorCode.ERR_PARAM,
                            () => manager.SetStandardModeBarcodeDirection(Rotate.ROTATE_180))));
                    }
                }
                finally
                {
                    manager.Close();
                }
                Assert.False(manager.IsOpened);
            }
        }

        [Fact]
        public void AnUnknownBluetoothAddressFailsOpen()
        {
            PrinterManager manager = new PrinterManager();
            manager.SetConnectTimeout(1000);

            // This address is on no line of the devices file, so the stub's Connect throws
            // SocketException with HostNotFound; the test expects the manager to report it as a
            // PrinterException and stay closed.
            Assert.Throws<PrinterException>(() => manager.Open(PrinterInterface.PRN_IF_BT, PrinterModel.PRN_MODEL_MP_B30, "00:11:22:33:44:CC", 0));

            Assert.False(manager.IsOpened);
        }

        [Fact]
        public void ABluetoothLinkIsReconnectedAndResetRestartsThePrinter()
        {
            PrinterManager manager = OpenBluetooth(PrinterModel.PRN_MODEL_MP_B30);
            try
            {
                int connections = printer.Connections;
                printer.DropLinks();
                Assert.True(StandIn.WaitFor(() => printer.Connections == connections + 1));
                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOffline()));

                byte[] sent = StandIn.Sent(() => manager.Reset());
                Assert.True(StandIn.Contains(sent, 0x13, 0x28, 0x72, 0x65, 0x73, 0x65, 0x74, 0x13, 0x72, 0x65, 0x73, 0x65, 0x74, 0x29));
                Assert.True(StandIn.WaitFor(() => printer.Connections == connections + 2));
                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOffline()));
                Assert.True(StandIn.Contains(StandIn.Sent(() => manager.PrintText("back\n")), Encoding.ASCII.GetBytes("back\n")));
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void UsbOpensPrintsAndCloses()
        {
            PrinterManager manager = new PrinterManager();
            // The path "none" does not exist in the folder, so opening it is expected to fail with
            // ERR_ACCESS and leave the manager closed.
            StandIn.Fails(ErrorCode.ERR_ACCESS,
                () => manager.Open(PrinterInterface.PRN_IF_USB, PrinterModel.PRN_MODEL_MP_B30, Path.Combine(folder, "none"), 0));
            Assert.False(manager.IsOpened);

            manager.Open(PrinterInterface.PRN_IF_USB, PrinterModel.PRN_MODEL_MP_B30, UsbPort(), 0);
            try
            {
                Assert.False(manager.GetStatus().GetErrOffline());
                Assert.True(StandIn.Contains(StandIn.Sent(() => manager.PrintText("over usb\n")), Encoding.ASCII.GetBytes("over usb\n")));
                StandIn.Fails(ErrorCode.ERR_INIT_FAILED, () => manager.Reset());
            }
            finally
            {
                manager.Close();
            }
            Assert.False(manager.IsOpened);

            // A reconnect of an open port, and another after it, opens the port again each time.
            string fifo = Path.Combine(folder, "fifo");
            // mkfifo makes a named pipe at the path, which UsbController then opens as its port
            // instead of a terminal.
            Process.Start("mkfifo", fifo).WaitForExit();
            UsbController controller = new UsbController(fifo, PrinterModel.PRN_MODEL_MP_B30, 1024);
            Assert.True(controller.reconnect());
            Assert.True(controller.reconnect());
            controller.write(Encoding.ASCII.GetBytes("again\n"), false);
            controller.close();
            Assert.False(controller.isConnected());
        }

        [Fact]
        public void AProgramPrintingOverUsbExitsAfterClose()
        {
            string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintExample.exe");
            // Runs PrintExample.exe under mono with the interface, the model and the pty path; the
            // test passes only if it exits within 30 s with code 0, and otherwise shows its
            // standard error.
            Process run = Process.Start(new ProcessStartInfo("mono", example + " usb MP_B30 " + UsbPort())
                { UseShellExecute = false, RedirectStandardError = true });

            Assert.True(run.WaitForExit(30000));
            Assert.True(run.ExitCode == 0, run.StandardError.ReadToEnd());
        }
    }
}
