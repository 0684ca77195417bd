/*
 * Receives the printer library's discovery callbacks and forwards them to a DiscoveryForm through
 * Control.Invoke on the form's public delegate fields, so the form's UI work runs on its own
 * thread. A finished callback is always forwarded. A canceled callback is forwarded only while the
 * form's bCancel flag is set, so a cancel that closing the form triggers produces no dialog.
 */
using System;
using System.Windows.Forms;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

namespace LanroVex
{
    public class PrinterDiscoveryHandler : DiscoveryHandler
    {
        DiscoveryForm discoveryForm = null;
        public PrinterDiscoveryHandler(DiscoveryForm d)
        {
            discoveryForm = d;
        }

        public void DiscoveryFinished()
        {
            try
            {
                // Invoke blocks this callback until the form's DiscoveryFinished has run on the UI
                // thread.
                this.discoveryForm.Invoke(this.discoveryForm.discoveredFinishedHandler);
            }
            catch (PrinterException _e)
            {
                MessageBox.Show("ErrorCode = " + _e.GetErrorCode());
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
            }
        }

        public void DiscoveryCanceled()
        {
            // bCancel is set only by the Cancel button, so cancels coming from a closing form stop
            // here.
            if (!this.discoveryForm.bCancel)
            {
                return;
            }
            try
            {
                this.discoveryForm.Invoke(this.discoveryForm.discoveredCanceledHandler);
            }
            catch (PrinterException _e)
            {
                MessageBox.Show("ErrorCode = " + _e.GetErrorCode());
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
            }
        }
    }
}
