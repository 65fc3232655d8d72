/*
 * Finds machines on the local network by broadcasting one SNMP request and listing each replying
 * address with the text pulled from its reply. Choosing a list entry, or typing an address, opens
 * that machine's web page in the default browser. The form's Load handler and the Research button
 * both rebuild the list through getMachineList. That scan runs on the UI thread, so the window
 * does not respond until replies stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Network_Configrator
{
    public partial class Form1 : Form
    {
        private Label LAB_MainTitle;
        private Label label2;
        private ListBox LB_PrinterList;
        private Button BT_Research;
        private Button BT_Select;
        private Button BT_Close;
        private PictureBox PC_GaltenexLogo;
        private TextBox TB_DirectAddress;
        private Label label1;
        private Button BT_Connect;
        private IContainer components;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called only from Dispose(true). The null check covers a form that never created the
        /// container.
        /// </summary>
        private void ReleaseComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        /// <summary>
        /// Wires every event handler, including Load, which starts the first scan. The picture and
        /// icon are read from embedded resources by key.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.LAB_MainTitle = new Label();
            this.label2 = new Label();
            this.LB_PrinterList = new ListBox();
            this.BT_Research = new Button();
            this.BT_Select = new Button();
            this.PC_GaltenexLogo = new PictureBox();
            this.BT_Close = new Button();
            this.TB_DirectAddress = new TextBox();
            this.label1 = new Label();
            this.BT_Connect = new Button();
            ((ISupportInitialize)this.PC_GaltenexLogo).BeginInit();
            this.SuspendLayout();
            // 
            // LAB_MainTitle
            // 
            this.LAB_MainTitle.AutoSize = true;
            this.LAB_MainTitle.BackColor = Color.Transparent;
            this.LAB_MainTitle.Font = new Font("MS UI Gothic", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.LAB_MainTitle.ForeColor = Color.Navy;
            this.LAB_MainTitle.Location = new Point(25, 18);
            this.LAB_MainTitle.Name = "LAB_MainTitle";
            this.LAB_MainTitle.Size = new Size(253, 27);
            this.LAB_MainTitle.TabIndex = 0;
            this.LAB_MainTitle.Text = "Network Configurator";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.label2.ForeColor = Color.Navy;
            this.label2.Location = new Point(42, 68);
            this.label2.Name = "label2";
            this.label2.Size = new Size(112, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "Machine List";
            // 
            // LB_PrinterList
            // 
            this.LB_PrinterList.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.LB_PrinterList.FormattingEnabled = true;
            this.LB_PrinterList.ItemHeight = 16;
            this.LB_PrinterList.Location = new Point(49, 106);
            this.LB_PrinterList.Name = "LB_PrinterList";
            this.LB_PrinterList.Size = new Size(608, 180);
            this.LB_PrinterList.TabIndex = 3;
            this.LB_PrinterList.SelectedIndexChanged += new EventHandler(this.LB_PrinterList_SelectedIndexChanged);
            this.LB_PrinterList.DoubleClick += new EventHandler(this.LB_PrinterList_DoubleClick);
            // 
            // BT_Research
            // 
            this.BT_Research.ForeColor = Color.Navy;
            this.BT_Research.Location = new Point(481, 66);
            this.BT_Research.Name = "BT_Research";
            this.BT_Research.Size = new Size(78, 28);
            this.BT_Research.TabIndex = 4;
            this.BT_Research.Text = "Research";
            this.BT_Research.UseVisualStyleBackColor = true;
            this.BT_Research.Click += new EventHandler(this.BT_Research_Click);
            // 
            // BT_Select
            // 
            this.BT_Select.ForeColor = Color.Navy;
            this.BT_Select.Location = new Point(582, 66);
            this.BT_Select.Name = "BT_Select";
            this.BT_Select.Size = new Size(78, 28);
            this.BT_Select.TabIndex = 5;
            this.BT_Select.Text = "Select";
            this.BT_Select.UseVisualStyleBackColor = true;
            this.BT_Select.Click += new EventHandler(this.BT_Select_Click);
            // 
            // PC_GaltenexLogo
            // 
            this.PC_GaltenexLogo.BackColor = Color.Transparent;
            this.PC_GaltenexLogo.Cursor = Cursors.Default;
            this.PC_GaltenexLogo.Image = ((Image)(resources.GetObject("PC_GaltenexLogo.Image")));
            this.PC_GaltenexLogo.Location = new Point(533, 20);
            this.PC_GaltenexLogo.Name = "PC_GaltenexLogo";
            this.PC_GaltenexLogo.Size = new Size(124, 25);
            this.PC_GaltenexLogo.TabIndex = 112;
            this.PC_GaltenexLogo.TabStop = false;
            // 
            // BT_Close
            // 
            this.BT_Close.ForeColor = Color.Navy;
            this.BT_Close.Location = new Point(582, 320);
            this.BT_Close.Name = "BT_Close";
            this.BT_Close.Size = new Size(78, 28);
            this.BT_Close.TabIndex = 113;
            this.BT_Close.Text = "Exit";
            this.BT_Close.UseVisualStyleBackColor = true;
            this.BT_Close.Click += new EventHandler(this.BT_Close_Click);
            // 
            // TB_DirectAddress
            // 
            this.TB_DirectAddress.Location = new Point(49, 325);
            this.TB_DirectAddress.Name = "TB_DirectAddress";
            this.TB_DirectAddress.Size = new Size(404, 19);
            this.TB_DirectAddress.TabIndex = 114;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.label1.ForeColor = Color.Navy;
            this.label1.Location = new Point(42, 303);
            this.label1.Name = "label1";
            this.label1.Size = new Size(130, 19);
            this.label1.TabIndex = 115;
            this.label1.Text = "Direct Address";
            // 
            // BT_Connect
            // 
            this.BT_Connect.ForeColor = Color.Navy;
            this.BT_Connect.Location = new Point(481, 320);
            this.BT_Connect.Name = "BT_Connect";
            this.BT_Connect.Size = new Size(78, 28);
            this.BT_Connect.TabIndex = 116;
            this.BT_Connect.Text = "Connect";
            this.BT_Connect.UseVisualStyleBackColor = true;
            this.BT_Connect.Click += new EventHandler(this.BT_Connect_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(694, 377);
            this.Controls.Add(this.BT_Connect);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TB_DirectAddress);
            this.Controls.Add(this.BT_Close);
            this.Controls.Add(this.PC_GaltenexLogo);
            this.Controls.Add(this.BT_Select);
            this.Controls.Add(this.BT_Research);
            this.Controls.Add(this.LB_PrinterList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.LAB_MainTitle);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new Size(710, 438);
            this.Name = "Form1";
            this.Text = "Network Configurator Ver.1.2";
            this.Load += new EventHandler(this.Form1_Load);
            ((ISupportInitialize)this.PC_GaltenexLogo).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The button is greyed out while the blocking scan runs and is enabled again once it
        /// returns.
        /// </summary>
        private void BT_Research_Click(object sender, EventArgs e)
        {
            BT_Research.Enabled = false;
            getMachineList();
            BT_Research.Enabled = true;
        }

        private void BT_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Load fires before the form is first shown, so the window appears only after the first
        /// scan ends.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            getMachineList();

        }

        private void LB_PrinterList_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void LB_PrinterList_DoubleClick(object sender, EventArgs e)
        {
            BT_Select_Click(sender, e);
        }

        private void BT_Select_Click(object sender, EventArgs e)
        {
            if (LB_PrinterList.SelectedItem != null)
            {
                openMachinePage(LB_PrinterList.SelectedItem.ToString().Split(' ')[0]);
            }
        }

        private void BT_Connect_Click(object sender, EventArgs e)
        {
            string address = TB_DirectAddress.Text.Trim();
            if (address.Length > 0)
            {
                openMachinePage(address);
            }
        }

        private void openMachinePage(string address)
        {
            // A network printer serves its settings as a web page; the default browser opens it.
            string url = "http://" + address + "/";
            // On Unix the URL goes to xdg-open as its argument; elsewhere the URL itself is passed
            // as the file to start.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", url);
            }
            else
            {
                Process.Start(url);
            }
        }

        // SNMPv1 GetRequest, community "public", for sysDescr.0 (1.3.6.1.2.1.1.1.0).
        private static readonly byte[] SysDescrRequest =
        {
            0x30, 0x26, 0x02, 0x01, 0x00, 0x04, 0x06, 0x70, 0x75, 0x62, 0x6C, 0x69, 0x63,
            0xA0, 0x19, 0x02, 0x01, 0x01, 0x02, 0x01, 0x00, 0x02, 0x01, 0x00,
            0x30, 0x0E, 0x30, 0x0C, 0x06, 0x08, 0x2B, 0x06, 0x01, 0x02, 0x01, 0x01, 0x01, 0x00, 0x05, 0x00
        };

        private void getMachineList()
        {
            LB_PrinterList.Items.Clear();
            // An absent or malformed BroadcastAddress setting makes Parse throw here, outside the
            // SocketException handler.
            IPAddress broadcast = IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"]);
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                // Each Receive waits up to 2000 ms, so the scan ends two seconds after the last
                // reply.
                client.Client.ReceiveTimeout = 2000;
                try
                {
                    // Port 161 is the standard SNMP agent port.
                    client.Send(SysDescrRequest, SysDescrRequest.Length, new IPEndPoint(broadcast, 161));
                    // The loop ends only when Receive throws.
                    while (true)
                    {
                        IPEndPoint machine = null;
                        byte[] reply = client.Receive(ref machine);
                        LB_PrinterList.Items.Add(machine.Address + "  " + getDescription(reply));
                    }
                }
                catch (SocketException)
                {
                    // No reply for two seconds, or no network: the list keeps what was found.
                }
            }
        }

        private static string getDescription(byte[] reply)
        {
            // Walks the reply's BER elements; the variable binding's OCTET STRING comes last.
            string description = "";
            int pos = 0;
            while (pos + 1 < reply.Length)
            {
                byte tag = reply[pos++];
                // A length below 0x80 is the length itself.
                int length = reply[pos++];
                if (length > 0x80)
                {
                    // In long form, the low seven bits count the length bytes that follow; 0x82
                    // 0x01 0x2C gives 300.
                    int count = length & 0x7F;
                    length = 0;
                    while (count-- > 0)
                    {
                        length = (length << 8) | reply[pos++];
                    }
                }
                // Constructed elements, such as SEQUENCE 0x30 or the response PDU, are not
                // skipped. Their content is walked next as child elements.
                if ((tag & 0x20) != 0)
                {
                    continue;
                }
                // The community string is also an OCTET STRING, but each later match overwrites
                // it, so the last one wins. If there is no match, the result is "".
                if (tag == 0x04)
                {
                    description = Encoding.ASCII.GetString(reply, pos, length);
                }
                pos += length;
            }
            return description;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseComponents();
                }
                finally
                {
                    // The finally block makes sure the base form is disposed even if releasing the
                    // components throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
