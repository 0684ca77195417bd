/*
 * Main window of the sample, with a fixed list of interfaces, an address box and a button that
 * opens DiscoveryForm. GetCurrentInterface maps the selected row to a PrinterInterface through
 * INTERFACES. A discovery dialog closed with OK copies its Address into the address box.
 */
using System;
using System.Windows.Forms;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter;

namespace LanroVex
{
    /// <summary>
    /// Main window: the interface to use, and the address of the printer picked in DiscoveryForm.
    /// </summary>
    public class MPSample : System.Windows.Forms.Form
    {
        /// <summary>
        /// Rows of the interface box, in the order of INTERFACES.
        /// </summary>
        private static readonly PrinterInterface[] INTERFACES =
            { PrinterInterface.PRN_IF_TCP, PrinterInterface.PRN_IF_BT, PrinterInterface.PRN_IF_USB };

        private System.Windows.Forms.ComboBox cmbInterface;
        private System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.Button button_Discover;
        private System.Windows.Forms.Label lblInterface;
        private System.Windows.Forms.Label lblAddress;

        public MPSample()
        {
            InitializeComponent();
        }

        public PrinterInterface GetCurrentInterface()
        {
            // The combo box is a drop-down list with index 0 preset, so SelectedIndex stays within
            // INTERFACES while its three items match the array's order.
            return INTERFACES[this.cmbInterface.SelectedIndex];
        }

        private void button_Discover_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog after it closes, whatever the result.
            using (DiscoveryForm discoveryForm = new DiscoveryForm(this))
            {
                if (discoveryForm.ShowDialog() == DialogResult.OK)
                {
                    this.txtAddress.Text = discoveryForm.Address;
                }
            }
        }

        private void InitializeComponent()
        {
            this.lblInterface = new System.Windows.Forms.Label();
            this.cmbInterface = new System.Windows.Forms.ComboBox();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.button_Discover = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInterface
            // 
            this.lblInterface.Location = new System.Drawing.Point(6, 10);
            this.lblInterface.Name = "lblInterface";
            this.lblInterface.Size = new System.Drawing.Size(70, 20);
            this.lblInterface.Text = "Interface";
            // 
            // cmbInterface
            // 
            this.cmbInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbInterface.Items.AddRange(new object[] { "LAN", "Bluetooth", "USB" });
            this.cmbInterface.Location = new System.Drawing.Point(80, 7);
            this.cmbInterface.Name = "cmbInterface";
            this.cmbInterface.Size = new System.Drawing.Size(150, 22);
            this.cmbInterface.SelectedIndex = 0;
            this.cmbInterface.TabIndex = 0;
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(6, 40);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(70, 20);
            this.lblAddress.Text = "Address";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(80, 37);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(150, 21);
            this.txtAddress.TabIndex = 1;
            // 
            // button_Discover
            // 
            this.button_Discover.Location = new System.Drawing.Point(80, 67);
            this.button_Discover.Name = "button_Discover";
            this.button_Discover.Size = new System.Drawing.Size(150, 23);
            this.button_Discover.TabIndex = 2;
            this.button_Discover.Text = "Discover";
            this.button_Discover.Click += button_Discover_Click;
            // 
            // MPSample
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 100);
            this.Controls.Add(this.lblInterface);
            this.Controls.Add(this.cmbInterface);
            this.Controls.Add(this.lblAddress);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.button_Discover);
            this.Name = "MPSample";
            this.Text = "MPSample";
            this.ResumeLayout(false);
        }
    }
}
