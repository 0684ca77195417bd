using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery;
using PrinterStandIn;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    /// <summary>
    /// Discovery, connection, status, raw data, text and reset over Wi-Fi to the stand-in.
    /// </summary>
    public class WiFiTests
    {
        [Fact]
        public void WiFiDiscoveryFindsTheStandIn()
        {
            StandIn.Ready();
            Environment.SetEnvironmentVariable(WiFiDiscoverer.DISCOVERY_ADDRESS_SETTING, "127.0.0.1");
            Recorder recorder = new Recorder();
            PrinterDiscovery discovery = new PrinterDiscovery();

            // Discovery runs in the background and reports the end through DiscoveryFinished,
            // which sets Finished, so the test blocks on that event for up to 10 s.
            discovery.StartDiscoveryPrinter(recorder, PrinterInterface.PRN_IF_TCP, 1, 3);

            Assert.True(recorder.Finished.WaitOne(10000));
            DiscoveredPrinter found = Assert.Single(discovery.GetFoundPrinter());
            Assert.Equal("MP-A40", found.GetPrinterModel());
            Assert.Equal("127.0.0.1", found.GetIpAddress());
            Assert.Equal("00:11:22:33:44:AA", found.GetMacAddress());
            Assert.Equal("A000000001", found.GetSerialNumber());
            // Equal printers hash alike, so a set holds one of them.
            Assert.Contains(found, new HashSet<DiscoveredPrinter>
                { new DiscoveredPrinter("MP-A40", PrinterInterface.PRN_IF_TCP, "127.0.0.1", "00:11:22:33:44:AA", "A000000001") });

            // A second run where the printer no longer answers finds nothing.
            WiFiDiscoverer again = new WiFiDiscoverer(PrinterModel.PRN_MODEL_MP_A40, recorder, 1, 3);
            // Finished is a manual-reset event still signaled from the first run, so without Reset
            // WaitOne would return at once.
            recorder.Finished.Reset();
            again.StartDiscovery();
            Assert.True(recorder.Finished.WaitOne(10000));
            Assert.Single(again.GetDiscoveredPrinter());
            Environment.SetEnvironmentVariable(WiFiDiscoverer.DISCOVERY_ADDRESS_SETTING, "127.0.0.3");
            recorder.Finished.Reset();
            again.StartDiscovery();
            Assert.True(recorder.Finished.WaitOne(10000));
            // The test expects a rerun to replace the earlier result rather than add to it, since
            // one printer was found before.
            Assert.Empty(again.GetDiscoveredPrinter());
        }

        [Fact]
        public void WiFiDiscoveryOnAnEmptyNetworkFinishesEmptyAndCanBeCanceled()
        {
            // Nothing answers on 127.0.0.3.
            Environment.SetEnvironmentVariable(WiFiDiscoverer.DISCOVERY_ADDRESS_SETTING, "127.0.0.3");
            Recorder recorder = new Recorder();
            PrinterDiscovery discovery = new PrinterDiscovery();

            // With nothing answering, discovery must still signal Finished and leave the found
            // list empty.
            discovery.StartDiscoveryPrinter(recorder, PrinterInterface.PRN_IF_TCP, 1, 3);
            Assert.True(recorder.Finished.WaitOne(10000));
            Assert.Empty(discovery.GetFoundPrinter());

            // The recorder is reused; Canceled has never been set, so it needs no reset before the
            // cancel is awaited.
            discovery.StartDiscoveryPrinter(recorder, PrinterInterface.PRN_IF_TCP, 1, 3);
            discovery.CancelDiscoveryPrinter();
            Assert.True(recorder.Canceled.WaitOne(10000));
        }

        [Fact]
        public void OpenAndCloseOverWiFiFollowEachModelsRules()
        {
            Printer printer = StandIn.Ready();
            PrinterManager closed = new PrinterManager();
            // A manager that was never opened rejects status and print calls with ERR_NOT_OPENED.
            StandIn.Fails(ErrorCode.ERR_NOT_OPENED, () => closed.GetStatus());
            StandIn.Fails(ErrorCode.ERR_NOT_OPENED, () => closed.PrintText("text"));
            // The test expects the MP-B20 model to be refused over TCP with ERR_PARAM, while the
            // two models in the loop below open.
            StandIn.Fails(ErrorCode.ERR_PARAM,
                () => closed.Open(PrinterInterface.PRN_IF_TCP, PrinterModel.PRN_MODEL_MP_B20, "127.0.0.1", 60));

            foreach (PrinterModel model in new[] { PrinterModel.PRN_MODEL_MP_A40, PrinterModel.PRN_MODEL_MP_B30 })
            {
                PrinterManager manager = StandIn.Open(model);
                Assert.True(manager.IsOpened);
                // A second Open on an open manager fails with ERR_OPENED.
                StandIn.Fails(ErrorCode.ERR_OPENED,
                    () => manager.Open(PrinterInterface.PRN_IF_TCP, model, "127.0.0.1", 60));

                int mark = printer.Received().Length;
                manager.Close();
                Assert.False(manager.IsOpened);
                // Close asks for the execution response (DC2 q 0x8A) and waits for it.
                Assert.True(StandIn.Contains(StandIn.ReceivedSince(mark), 0x12, 0x71, 0x8A));
                Assert.True(StandIn.WaitFor(() => printer.LinkCount == 0));
            }
        }

        [Fact]
        public void StatusFollowsThePrinterAndAnErrorStopsPrinting()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_A40);
            try
            {
                Assert.False(manager.GetStatus().GetErrOffline());
                Recorder recorder = new Recorder();
                // Registering the recorder delivers a first status straight away, as the NotNull
                // check expects.
                manager.StartCallbackFunction(recorder);
                Assert.NotNull(recorder.Last);

                printer.SetPaperOut(true);
                // The paper-out change must reach the recorder through the callback, without any
                // status request from the test.
                Assert.True(StandIn.WaitFor(() => recorder.Last.GetErrOutOfPaper()));
                Assert.True(manager.GetStatus().GetErrOutOfPaper());
                // While an error is flagged, PrintText throws ERR_PRINTER_STATUS_ERROR.
                StandIn.Fails(ErrorCode.ERR_PRINTER_STATUS_ERROR, () => manager.PrintText("text"));

                printer.SetCoverOpen(true);
                printer.SetBatteryLow(true);
                Assert.True(StandIn.WaitFor(() => manager.GetStatus().GetErrCoverOpen() && manager.GetStatus().GetErrBattery()));
                Assert.True(recorder.Last.GetErrBattery());

                manager.StopCallbackFunction();
                // From here GetStatus must keep following the printer, but no further status may
                // reach the stopped callback.
                int delivered = recorder.Statuses.Count;
                printer.SetPaperOut(false);
                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOutOfPaper()));
                Assert.Equal(delivered, recorder.Statuses.Count);
            }
            finally
            {
                // Clears the error flags even when an assertion failed, so later tests start from
                // a normal status.
                StandIn.Ready();
                manager.Close();
            }
        }

        [Fact]
        public void ALostLinkIsReconnected()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_B30);
            try
            {
                int connections = printer.Connections;
                printer.DropLinks();

                Assert.True(StandIn.WaitFor(() => printer.Connections == connections + 1));
                // The status has to return to online before printing is tried on the new link.
                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOffline()));
                int mark = printer.Received().Length;
                manager.PrintText("again\n");
                Assert.True(StandIn.WaitFor(() => StandIn.Contains(StandIn.ReceivedSince(mark), Encoding.ASCII.GetBytes("again\n"))));
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void AnIdleLinkIsReestablishedOnceAndStaysUsable()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_A40);
            try
            {
                int connections = printer.Connections;

                // The keeping time is at least 60 s; the link is opened again once after it.
                Thread.Sleep(60000);
                Assert.True(StandIn.WaitFor(() => printer.Connections == connections + 1));
                // Three more seconds without a further connection show that the link is reopened
                // once and not repeatedly.
                Thread.Sleep(3000);
                Assert.Equal(connections + 1, printer.Connections);

                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOffline()));
                int mark = printer.Received().Length;
                manager.PrintText("still here\n");
                Assert.True(StandIn.WaitFor(() => StandIn.Contains(StandIn.ReceivedSince(mark), Encoding.ASCII.GetBytes("still here\n"))));
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void WriteReachesThePrinterAndReadReturnsItsReply()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_A40);
            try
            {
                int mark = printer.Received().Length;
                // Offset 1 skips the first byte; DC2 q n asks the printer to answer n.
                manager.Write(new byte[] { 0x00, 0x12, 0x71, 0x41 }, 1);
                // Only the three bytes after the offset may arrive, so the comparison is for
                // equality, not containment.
                Assert.True(StandIn.WaitFor(() => StandIn.ReceivedSince(mark).SequenceEqual(new byte[] { 0x12, 0x71, 0x41 })));

                // The reply is buffered until Read drains it; its last byte is the 0x41 that DC2 q
                // asked for, and the buffer is empty afterwards.
                Assert.True(StandIn.WaitFor(() => manager.GetReadSize() > 0 && manager.Read(4096).LastOrDefault() == 0x41));
                Assert.Equal(0, manager.GetReadSize());
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void PrintTextSendsTheSelectedCharacterSetsAndTheEncodedText()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_B30);
            try
            {
                // Both selections are remembered by the manager and sent ahead of the text on
                // every PrintText, as the expected bytes show.
                manager.SelectCharacterSet(CharacterSet.CODEPAGE_437);
                manager.SelectInternationalCharacterSet(InternationalCharacterSet.INT_CHAR_SET_FRANCE);
                Assert.Equal(CharacterSet.CODEPAGE_437, manager.GetCharacterSet());
                Assert.Equal(InternationalCharacterSet.INT_CHAR_SET_FRANCE, manager.GetInternationalCharacterSet());
                int mark = printer.Received().Length;

                manager.PrintText("Caf\u00e9\n");

                // ESC t 0, ESC R 1, FS C 0, FS . and the text in code page 437, where e-acute is 0x82.
                byte[] expected = { 0x1B, 0x74, 0, 0x1B, 0x52, 1, 0x1C, 0x43, 0, 0x1C, 0x2E, 0x43, 0x61, 0x66, 0x82, 0x0A };
                Assert.True(StandIn.WaitFor(() => StandIn.ReceivedSince(mark).SequenceEqual(expected)));

                manager.SelectCharacterSet(CharacterSet.CODEPAGE_1252);
                // Code page 1252 selects table 16 with ESC t and encodes e-acute as the single
                // byte 0xE9.
                Assert.True(StandIn.Contains(StandIn.Sent(() => manager.PrintText("\u00e9")), 0x1B, 0x74, 16, 0x1B, 0x52, 1, 0x1C, 0x43, 0, 0x1C, 0x2E, 0xE9));

                // An empty string is refused with ERR_PARAM.
                StandIn.Fails(ErrorCode.ERR_PARAM, () => manager.PrintText(""));
                // Characters with no form in the selected code page raise ERR_ENCODE_FAILED.
                StandIn.Fails(ErrorCode.ERR_ENCODE_FAILED, () => manager.PrintText("\u65e5\u672c"));
                // A string of 16,385 characters is over the size limit and raises
                // ERR_OVER_MAX_DATA_SIZE.
                StandIn.Fails(ErrorCode.ERR_OVER_MAX_DATA_SIZE, () => manager.PrintText(new string('a', 16385)));
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void ResetOverWiFiRestartsThePrinterAndTheLinkComesBack()
        {
            Printer printer = StandIn.Ready();
            PrinterManager manager = StandIn.Open(PrinterModel.PRN_MODEL_MP_A40);
            try
            {
                int connections = printer.Connections;
                // Replies beyond the ring's 4096 bytes fill it; the reset empties it.
                manager.Write(Enumerable.Repeat(new byte[] { 0x12, 0x71, 0x41 }, 4200).SelectMany(b => b).ToArray(), 0);
                Assert.True(StandIn.WaitFor(() => manager.GetReadSize() == 4096));

                manager.Reset();
                // Checked without waiting: the buffer has already been emptied when Reset returns.
                Assert.True(manager.GetReadSize() < 4096);

                // The restart drops the link, and the library opens a new one, seen as one more
                // connection.
                Assert.True(StandIn.WaitFor(() => printer.Connections == connections + 1));
                Assert.True(StandIn.WaitFor(() => !manager.GetStatus().GetErrOffline()));
                int mark = printer.Received().Length;
                manager.Write(new byte[] { 0x41, 0x0A }, 0);
                // Plain data written after reconnecting arrives exactly, with nothing left over
                // from before the reset.
                Assert.True(StandIn.WaitFor(() => StandIn.ReceivedSince(mark).SequenceEqual(new byte[] { 0x41, 0x0A })));
            }
            finally
            {
                manager.Close();
            }
        }
    }
}
