using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using PrinterStandIn;
using Xunit;

// The stand-in holds fixed ports and the library keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALVIRIOTORDALOR.Tests
{
    /// <summary>
    /// The printer stand-in, started once for the test run, and helpers to wait on it.
    /// </summary>
    public static class StandIn
    {
        private static Printer printer;

        /// <summary>
        /// The stand-in, started if need be, with its status back to normal.
        /// </summary>
        public static Printer Ready()
        {
            if (printer == null)
            {
                printer = new Printer { ModelName = "MP-A40" };
                printer.Start();
            }
            printer.SetPaperOut(false);
            printer.SetCoverOpen(false);
            printer.SetBatteryLow(false);
            return printer;
        }

        public static PrinterManager Open(PrinterModel model)
        {
            Ready();
            PrinterManager manager = new PrinterManager();
            manager.Open(PrinterInterface.PRN_IF_TCP, model, "127.0.0.1", 60);
            return manager;
        }

        /// <summary>
        /// Waits up to 15 s for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// What reached the stand-in since mark (a length of Received()).
        /// </summary>
        public static byte[] ReceivedSince(int mark)
        {
            return printer.Received().Skip(mark).ToArray();
        }

        /// <summary>
        /// What reached the stand-in from the call, once its stream has settled.
        /// </summary>
        public static byte[] Sent(Action call)
        {
            int mark = printer.Received().Length;
            call();
            int last = -1;
            for (int i = 0; i < 50 && printer.Received().Length != last; i++)
            {
                last = printer.Received().Length;
                Thread.Sleep(150);
            }
            return ReceivedSince(mark);
        }

        public static bool Contains(byte[] data, params byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                {
                    return true;
                }
            }
            return false;
        }

        public static PrinterException Fails(ErrorCode expected, Action call)
        {
            PrinterException e = Assert.Throws<PrinterException>(() => call());
            Assert.Equal(expected, e.GetErrorCode());
            return e;
        }
    }

    /// <summary>
    /// Records what the library reports to a discovery handler and a status callback.
    /// </summary>
    public class Recorder : DiscoveryHandler, StatusCallbackHandler
    {
        public readonly ManualResetEvent Finished = new ManualResetEvent(false);
        public readonly ManualResetEvent Canceled = new ManualResetEvent(false);
        public readonly List<PrinterStatus> Statuses = new List<PrinterStatus>();

        public void DiscoveryFinished() { Finished.Set(); }
        public void DiscoveryCanceled() { Canceled.Set(); }
        public void StatusChanged(PrinterStatus status) { lock (Statuses) { Statuses.Add(status); } }

        public PrinterStatus Last
        {
            get { lock (Statuses) { return Statuses.LastOrDefault(); } }
        }
    }
}
