// Example: open a printer, print a line of text, a barcode and a QR code, feed, show the status,
// close.   PrintExample tcp|bt|usb MP_A40|MP_B30|MP_B20 ADDRESS
using System;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

/// <summary>
/// Exit code 2 means wrong arguments, 1 a printer error and 0 success.
/// </summary>
public static class PrintExample
{
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: PrintExample tcp|bt|usb MP_A40|MP_B30|MP_B20 ADDRESS");
            return 2;
        }
        // Any first argument other than tcp or bt selects USB without an error.
        PrinterInterface printerInterface = args[0] == "tcp" ? PrinterInterface.PRN_IF_TCP
            : args[0] == "bt" ? PrinterInterface.PRN_IF_BT : PrinterInterface.PRN_IF_USB;
        // Builds the enum name from the argument, so MP_B30 becomes PRN_MODEL_MP_B30; a name
        // Enum.Parse does not know throws ArgumentException before the printer is created.
        PrinterModel model = (PrinterModel)Enum.Parse(typeof(PrinterModel), "PRN_MODEL_" + args[1]);

        PrinterManager printer = new PrinterManager();
        try
        {
            printer.Open(printerInterface, model, args[2], 60);
            printer.PrintText("Hello from the example\n");
            printer.PrintBarcode(TypeBarcode.TYPE_BARCODE_CODE128, "{BABC-123", ModuleWidthBarcode.MODULE_WIDTH_BARCODE_2,
                0, HriPositionBarcode.HRI_BARCODE_BOTTOM_FONT_A, NwRatioBarcode.NWRATIO_BARCODE_1TO2);
            printer.Print2Dcode(Type2Dcode.TYPE_2DCODE_QR_CODE, "https://example.com", Mode2Dcode.MODE_2DCODE_QR_CODE_MODEL2,
                ModuleSize2Dcode.MODULE_SIZE_2DCODE_4, 0, 0, 0, ErrorCorrect2Dcode.ERR_CORRECTION_2DCODE_QR_CODE_M);
            printer.FeedLine(3);
            Console.WriteLine("Status: " + printer.GetStatus());
            return 0;
        }
        catch (PrinterException e)
        {
            Console.Error.WriteLine("Error " + e.GetErrorCode() + ": " + e.Message);
            return 1;
        }
        finally
        {
            // Runs after either return as well as after an exception, and closes only a printer
            // that was actually opened, so a failed Open leaves nothing to close.
            if (printer.IsOpened)
            {
                printer.Close();
            }
        }
    }
}
