/*
 * A dialog that searches for printers over the main form's current interface (TCP or Bluetooth)
 * and lists what it finds. The constructor starts a search at once, and the Discover button starts
 * another. Each search runs on a background thread, and the library reports back through a
 * PrinterDiscoveryHandler, which marshals onto the UI thread through the two public delegate
 * fields. The flags bDiscovering and bCancel are shared between the UI thread, the worker threads
 * and that handler. The static discoveredPrinterList lines up index-for-index with the list box
 * rows, which is how Address finds the selected printer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

namespace LanroVex
{
    public class DiscoveryForm : System.Windows.Forms.Form
    {
        public delegate void DiscoveryFinishedHandler();
        /// <summary>
        /// Public so PrinterDiscoveryHandler can Invoke them on the UI thread; the constructor
        /// points them at DiscoveryFinished and DiscoveryCanceled.
        /// </summary>
        public DiscoveryFinishedHandler discoveredFinishedHandler;
        public delegate void DiscoveryCanceledHandler();
        public DiscoveryCanceledHandler discoveredCanceledHandler;


        private MPSample mainForm = null;

        private PrinterDiscovery discoverer = null;

        private PrinterInterface currentInterface;

        private DiscoveryHandler discoveryHandler = null;
		private PrinterDiscoveryHandler printerDiscoveryHandler = null;

        /// <summary>
        /// Static, so every instance shares it, and each constructor replaces it with a new list.
        /// </summary>
        private static List<DiscoveredPrinter> discoveredPrinterList;

        /// <summary>
        /// True only from a Cancel click until DiscoveryCanceled runs; the handler drops cancel
        /// callbacks while it is false.
        /// </summary>
        public bool bCancel = false;
        /// <summary>
        /// True while a search is running; a Cancel click and closing the form only ask the library
        /// to cancel while this is set.
        /// </summary>
        public bool bDiscovering = false;

        #region form coding

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lsbDevices;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button button_Discover;

        /// <summary>
        /// Controls must exist and both delegates must be set before discoverPrinter runs, because
        /// the search touches the controls and its callbacks invoke those delegates.
        /// </summary>
        public DiscoveryForm(MPSample mainForm)
        {
            this.mainForm = mainForm;
            InitializeComponent();
            
			discoverer = new PrinterDiscovery();
			discoveredPrinterList = new List<DiscoveredPrinter>();
			

            printerDiscoveryHandler = new PrinterDiscoveryHandler(this);

				discoveryHandler = printerDiscoveryHandler;
            discoveredFinishedHandler = DiscoveryFinished;
            discoveredCanceledHandler = DiscoveryCanceled;

            // Read once per form; Address and the list rows both use it to choose between IP and
            // Bluetooth addresses.
            currentInterface = mainForm.GetCurrentInterface();
            discoverPrinter();
        }

        ~DiscoveryForm()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns "" when no row is selected, or when the interface is neither TCP nor Bluetooth;
        /// otherwise the row index is used directly as an index into discoveredPrinterList.
        /// </summary>
        public string Address
        {
            get
            {
                if (this.lsbDevices.SelectedIndex.Equals(-1))
                {
                    return "";
                }
                DiscoveredPrinter dp = discoveredPrinterList[this.lsbDevices.SelectedIndex];
                if (currentInterface == PrinterInterface.PRN_IF_TCP)
                {
                    return dp.GetIpAddress();
                }
                else if (currentInterface == PrinterInterface.PRN_IF_BT)
                {
                    return dp.GetBluetoothAddress();
                }
                return "";
            }
        }
        #endregion

        private void button_Discover_Click(object sender, EventArgs e)
        {
            discoverPrinter();
        }

        private void discoverPrinter()
        {
            this.button_Discover.Enabled = false;
            this.button_Cancel.Enabled = true;
            this.lblMessage.Text = "Searching for printer...";
            // Refresh repaints the label now, because control does not return to the message loop
            // until the worker thread has been started.
            this.lblMessage.Refresh();
            clearDiscoveryList();
            startDiscover();
        }

        private void clearDiscoveryList()
        {
            this.lsbDevices.Items.Clear();
        }

        private void startDiscover()// 开始发现打印机
        {
            // Set on the UI thread before the worker starts, so a cancel pressed at once is seen.
            this.bDiscovering = true;
            this.bCancel = false;
            // A background thread keeps the UI responsive and does not keep the process alive if
            // the form closes mid-search.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(StartDiscoveryPrinter));
            t.IsBackground = true;
            t.Start();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.bCancel = true;
            cancelDiscoverPrinter();
        }

        private void cancelDiscoverPrinter()// 取消打印机发现
        {
            this.button_Discover.Enabled = true;
            this.button_Cancel.Enabled = false;
            this.lblMessage.Text = "Discovered printers list.";
            this.lblMessage.Refresh();

            clearDiscoveryList();
            // With no search running, only the UI is reset and the library is not asked to cancel.
            if (!bDiscovering)
            {
                return;
            }
            cancelDiscover();
        }

        private void cancelDiscover()
        {
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(CancelDiscoveryPrinter));
            t.IsBackground = true;
            t.Start();
        }
        
        private void StartDiscoveryPrinter()
        {
            System.Threading.Thread.Sleep(10);

            try
            {
                 // Results do not come back as a return value; they arrive later through
                 // discoveryHandler's DiscoveryFinished callback.
                 discoverer.StartDiscoveryPrinter(this.discoveryHandler,
                            this.currentInterface, 1, 10);

            }
            catch (PrinterException _e)
            {
                MessageBox.Show(_e.Message + "\nErrorCode = " + _e.GetErrorCode());
                // Clearing the flag after a failed start means neither Cancel nor closing the form
                // will send a cancel request.
                bDiscovering = false;
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
                bDiscovering = false;
            }
        }

        private void CancelDiscoveryPrinter()
        {
            System.Threading.Thread.Sleep(10);

            try
            {
                // The result arrives through the handler's DiscoveryCanceled, which is forwarded
                // only if bCancel was set by the Cancel button.
                discoverer.CancelDiscoveryPrinter();
            }
            catch (PrinterException _e)
            {
                MessageBox.Show(_e.Message + "\nErrorCode = " + _e.GetErrorCode());
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread through DiscoveryFinished; it swaps in the library's found list,
        /// and when that list is empty it shows a message and leaves the list box empty.
        /// </summary>
        public void CreateDiscoveredPrinterList()
        {
            this.lblMessage.Text = "Discovered printers list.";
            this.lblMessage.Refresh();

            discoveredPrinterList.Clear();
			discoveredPrinterList = discoverer.GetFoundPrinter();
			if(discoveredPrinterList.Count == 0){
				MessageBox.Show("No found!");
				return;
			}

			// In TCP or Bluetooth mode each printer adds exactly one row, so row indexes match
			// list indexes; for example, selecting row 1 makes Address read
			// discoveredPrinterList[1].
			foreach (DiscoveredPrinter printer in discoveredPrinterList)
			{
				if (currentInterface == PrinterInterface.PRN_IF_TCP)
				{
					this.lsbDevices.Items.Add(printer.GetPrinterModel() + "(" + printer.GetIpAddress() + ")");
				}
				else if (currentInterface == PrinterInterface.PRN_IF_BT)
				{
					this.lsbDevices.Items.Add(printer.GetPrinterModel() + "(" + printer.GetBluetoothAddress() + ")");
				}
			}
			this.lblMessage.Text = "Discovery finished! Select a printer.";
		}
        

      

        private void lsbDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting DialogResult ends a modal ShowDialog with OK, so any selection closes the
            // dialog.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Reached only through the handler's Invoke; if building the list throws, bDiscovering
        /// stays true.
        /// </summary>
        public void DiscoveryFinished()
        {
            this.button_Discover.Enabled = true;
            this.button_Cancel.Enabled = false;
            try
            {
                CreateDiscoveredPrinterList();
                this.bDiscovering = false;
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
            this.button_Discover.Enabled = true;
            this.button_Cancel.Enabled = false;
            // Both flags are reset, so the next Cancel click or close starts from an idle state.
            this.bCancel = false;
            this.bDiscovering = false;
            this.lblMessage.Text = "Discovery canceled!";
            MessageBox.Show("DiscoveryCanceled!");
        }
        private void DiscoveryForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancels asynchronously without setting bCancel, so the handler does not forward the
            // canceled callback.
            if (this.bDiscovering)
                cancelDiscover();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.lsbDevices = new System.Windows.Forms.ListBox();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.button_Discover = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lsbDevices
            // 
            this.lsbDevices.Location = new System.Drawing.Point(3, 33);
            this.lsbDevices.Name = "lsbDevices";
            this.lsbDevices.Size = new System.Drawing.Size(234, 142);
            this.lsbDevices.TabIndex = 0;
            this.lsbDevices.SelectedIndexChanged+=lsbDevices_SelectedIndexChanged;
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(125, 181);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(112, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.Click+=button_Cancel_Click;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(6, 7);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(231, 20);
            this.lblMessage.Text = "Scanning devices......";
            // 
            // button_Discover
            // 
            this.button_Discover.Location = new System.Drawing.Point(3, 181);
            this.button_Discover.Name = "button_Discover";
            this.button_Discover.Size = new System.Drawing.Size(112, 23);
            this.button_Discover.TabIndex = 1;
            this.button_Discover.Text = "Discover";
            this.button_Discover.Click+=button_Discover_Click;
            // 
            // DiscoveryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Discover);
            this.Controls.Add(this.lsbDevices);
            this.Name = "DiscoveryForm";
            this.Text = "Printer List";
            this.Closing+=DiscoveryForm_Closing;
            this.ResumeLayout(false);
        }
    }
}
