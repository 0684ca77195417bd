using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery;
using LanroVex;
using Xunit;

namespace ALVIRIOTORDALOR.Tests
{
    /// <summary>
    /// The sample program's main window and its discovery dialog, against the stand-in (needs a
    /// display; .ci/run starts Xvfb).
    /// </summary>
    public class SampleProgramTests
    {
        [Fact]
        public void DiscoverFillsTheAddressOfThePickedPrinter()
        {
            StandIn.Ready();
            Environment.SetEnvironmentVariable(WiFiDiscoverer.DISCOVERY_ADDRESS_SETTING, "127.0.0.1");
            string devices = Path.GetTempFileName();
            // One device line with address 0011223344AA; the dialog lists it as
            // MP-A40(00:11:22:33:44:AA), with colons between byte pairs.
            File.WriteAllText(devices, "0011223344AA,MP-A40,printer,127.0.0.1:9100\n");
            Environment.SetEnvironmentVariable("INTHEHAND_DEVICES", devices);

            string[] listed = new string[2];
            string[] addresses = new string[2];
            PrinterInterface[] chosen = new PrinterInterface[3];
            Thread ui = new Thread(() =>
            {
                MPSample main = new MPSample();
                ComboBox interfaces = (ComboBox)main.Controls["cmbInterface"];
                Button discover = (Button)main.Controls["button_Discover"];
                int round = 0;
                // Picks the first printer once the dialog lists one.
                System.Windows.Forms.Timer picker = new System.Windows.Forms.Timer { Interval = 200 };
                picker.Tick += delegate
                {
                    DiscoveryForm dialog = Application.OpenForms.OfType<DiscoveryForm>().FirstOrDefault();
                    ListBox list = dialog == null ? null : (ListBox)dialog.Controls["lsbDevices"];
                    // SelectedIndex < 0 stops repeat selections while the dialog stays open, and
                    // round tells which entry of listed to fill.
                    if (list != null && list.Items.Count > 0 && list.SelectedIndex < 0)
                    {
                        listed[round] = (string)list.Items[0];
                        list.SelectedIndex = 0;
                    }
                };
                main.Shown += delegate
                {
                    // Entries 0, 1 and 2 must map to TCP, BT and USB; only the first two are then
                    // used for discovery.
                    for (int i = 0; i < 3; i++)
                    {
                        interfaces.SelectedIndex = i;
                        chosen[i] = main.GetCurrentInterface();
                    }
                    picker.Start();
                    for (round = 0; round < 2; round++)
                    {
                        interfaces.SelectedIndex = round;
                        discover.PerformClick();
                        // txtAddress is read as soon as PerformClick returns, so the dialog must
                        // have closed with the picked printer by then.
                        addresses[round] = main.Controls["txtAddress"].Text;
                    }
                    main.Close();
                };
                Application.Run(main);
            });
            // WinForms forms and their message loop need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // Join waits at most 60 seconds, so a dialog that never closes fails the test instead
            // of hanging it.
            Assert.True(ui.Join(60000));
            File.Delete(devices);
            Assert.Equal(new[] { PrinterInterface.PRN_IF_TCP, PrinterInterface.PRN_IF_BT, PrinterInterface.PRN_IF_USB }, chosen);
            Assert.Equal(new[] { "MP-A40(127.0.0.1)", "MP-A40(00:11:22:33:44:AA)" }, listed);
            Assert.Equal(new[] { "127.0.0.1", "00:11:22:33:44:AA" }, addresses);
        }
    }
}
