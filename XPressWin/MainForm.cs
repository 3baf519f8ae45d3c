/*
 * Builds a window that lists USB adapters when it loads and, when the button is clicked, reads one
 * 256-byte settings block from the selected adapter into a Smart shown in a property grid. The usb
 * field is the state both handlers share: MainForm_Load only lists devices, and btnRead_Click
 * calls Init, SetExpectedDevice and GetBuffer on it in that order. Each failure ends the handler
 * early with a message in lblStatus.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using EKClasses;
using XPressUSBCommunication;

namespace XPressWin
{
    /// <summary>
    /// Hauptfenster: listet die Adapter und liest die Einstellungen eines Smart Geraetes aus
    /// </summary>
    public class MainForm : Form
    {
        private IUSBCommunication usb = new PG1Communication();
        private ComboBox cbDevices = new ComboBox();
        private Button btnRead = new Button();
        private Label lblStatus = new Label();
        private PropertyGrid pgSmart = new PropertyGrid();

        public MainForm()
        {
            Text = "XPressWin";
            ClientSize = new Size(480, 560);
            cbDevices.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDevices.SetBounds(8, 8, 300, 24);
            btnRead.Text = "Read device";
            btnRead.SetBounds(316, 8, 156, 24);
            btnRead.Click += new EventHandler(btnRead_Click);
            lblStatus.SetBounds(8, 40, 464, 20);
            pgSmart.SetBounds(8, 64, 464, 488);
            pgSmart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { cbDevices, btnRead, lblStatus, pgSmart });
            // Listing runs on Load, after the constructor has added the controls, so the combo box
            // already exists when it is filled.
            Load += new EventHandler(MainForm_Load);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            string errmsg;
            ArrayList devList;
            if (!usb.ListAvailableDevices(out errmsg, out devList))
            {
                lblStatus.Text = errmsg;
                return;
            }
            cbDevices.Items.AddRange(devList.ToArray());
            // Selecting the first entry gives the read button a device; with no entries
            // SelectedIndex stays -1.
            if (cbDevices.Items.Count > 0)
                cbDevices.SelectedIndex = 0;
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            string errmsg;
            byte[] buffer = new byte[256];
            // Clearing first keeps an earlier device's values from staying on screen if this read
            // fails.
            pgSmart.SelectedObject = null;
            if (!usb.Init((uint)cbDevices.SelectedIndex, (string)cbDevices.SelectedItem, out errmsg))
            {
                lblStatus.Text = errmsg;
                return;
            }
            // The || short-circuits, so GetBuffer runs only after SetExpectedDevice has succeeded.
            if (!usb.SetExpectedDevice(DeviceClasses.EK22Smart) || !usb.GetBuffer(ref buffer))
            {
                lblStatus.Text = "Reading the device failed";
                return;
            }
            Smart smart = new Smart();
            smart.FillFromBuffer(buffer);
            pgSmart.SelectedObject = smart;
            lblStatus.Text = "Read " + smart.Alias;
        }
    }
}
