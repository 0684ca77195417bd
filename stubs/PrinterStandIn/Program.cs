// Printer stand-in's command line (see Printer.cs for what it plays).
//   PrinterStandIn [--model NAME] [--mac 12HEX] [--serial TEN] [--output FILE]
// Lines on standard input change its state while it runs:
//   paper out | paper in | cover open | cover closed | battery low | battery ok | drop | quit
using System;

namespace PrinterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Printer printer = new Printer();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--model": printer.ModelName = args[i + 1]; break;
                    case "--mac": printer.MacAddress = args[i + 1]; break;
                    case "--serial": printer.SerialNumber = args[i + 1]; break;
                    case "--output": printer.OutputFile = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("Unknown option: " + args[i]);
                        return 2;
                }
            }
            printer.Start();
            Console.WriteLine(printer.ModelName + " stand-in on 127.0.0.1:" + Printer.DATA_PORT);
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                switch (line.Trim())
                {
                    case "paper out": printer.SetPaperOut(true); break;
                    case "paper in": printer.SetPaperOut(false); break;
                    case "cover open": printer.SetCoverOpen(true); break;
                    case "cover closed": printer.SetCoverOpen(false); break;
                    case "battery low": printer.SetBatteryLow(true); break;
                    case "battery ok": printer.SetBatteryLow(false); break;
                    case "drop": printer.DropLinks(); break;
                    default: Console.WriteLine("?"); continue;
                }
                Console.WriteLine("ok");
            }
            // Without standard input (started in the background) it runs until it is killed.
            if (line == null)
            {
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            printer.Dispose();
            return 0;
        }
    }
}
