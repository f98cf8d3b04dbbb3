using System;
using System.IO.Ports;
using System.Windows.Forms;
using Utilities;

namespace LanraRex.ReceiverSettings
{
    public partial class ReceiverSettingsScreen : UserControl, IReceiverSettingsScreenView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.serialportCombobox = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.programmedDateTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.programmedByTextBox = new System.Windows.Forms.TextBox();
            this.versionTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.manufacturingDatetextBox = new System.Windows.Forms.TextBox();
            this.ManufacturingSNTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.serialNumberTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.isTxIDPacketDescriminationEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txIDTextbox = new System.Windows.Forms.TextBox();
            this.modbusAddressTextBox = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.uploadConfigButton = new System.Windows.Forms.Button();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.connectButton);
            this.groupBox5.Controls.Add(this.serialportCombobox);
            this.groupBox5.Location = new System.Drawing.Point(24, 3);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(397, 83);
            this.groupBox5.TabIndex = 20;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Connect";
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(162, 41);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(135, 23);
            this.connectButton.TabIndex = 17;
            this.connectButton.Text = "Connect Receiver ";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += connectButton_Click;
            // 
            // serialportCombobox
            // 
            this.serialportCombobox.FormattingEnabled = true;
            this.serialportCombobox.Location = new System.Drawing.Point(14, 41);
            this.serialportCombobox.Name = "serialportCombobox";
            this.serialportCombobox.Size = new System.Drawing.Size(121, 21);
            this.serialportCombobox.TabIndex = 0;
            this.serialportCombobox.DropDown += new System.EventHandler(this.serialportCombobox_DropDown);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.programmedDateTextBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.programmedByTextBox);
            this.groupBox1.Controls.Add(this.versionTextBox);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.manufacturingDatetextBox);
            this.groupBox1.Controls.Add(this.ManufacturingSNTextBox);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.serialNumberTextBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(24, 92);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(397, 167);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "MetaData";
            // 
            // programmedDateTextBox
            // 
            this.programmedDateTextBox.Location = new System.Drawing.Point(245, 133);
            this.programmedDateTextBox.MaxLength = 20;
            this.programmedDateTextBox.Name = "programmedDateTextBox";
            this.programmedDateTextBox.Size = new System.Drawing.Size(130, 20);
            this.programmedDateTextBox.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 133);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(95, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Programmed Date:";
            // 
            // programmedByTextBox
            // 
            this.programmedByTextBox.Location = new System.Drawing.Point(245, 113);
            this.programmedByTextBox.MaxLength = 20;
            this.programmedByTextBox.Name = "programmedByTextBox";
            this.programmedByTextBox.Size = new System.Drawing.Size(130, 20);
            this.programmedByTextBox.TabIndex = 6;
            // 
            // versionTextBox
            // 
            this.versionTextBox.Enabled = false;
            this.versionTextBox.Location = new System.Drawing.Point(245, 93);
            this.versionTextBox.Name = "versionTextBox";
            this.versionTextBox.Size = new System.Drawing.Size(130, 20);
            this.versionTextBox.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 113);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(84, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Programmed By:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 73);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Manufacturing Date:";
            // 
            // manufacturingDatetextBox
            // 
            this.manufacturingDatetextBox.Enabled = false;
            this.manufacturingDatetextBox.Location = new System.Drawing.Point(245, 73);
            this.manufacturingDatetextBox.MaxLength = 20;
            this.manufacturingDatetextBox.Name = "manufacturingDatetextBox";
            this.manufacturingDatetextBox.Size = new System.Drawing.Size(130, 20);
            this.manufacturingDatetextBox.TabIndex = 8;
            // 
            // ManufacturingSNTextBox
            // 
            this.ManufacturingSNTextBox.Enabled = false;
            this.ManufacturingSNTextBox.Location = new System.Drawing.Point(245, 53);
            this.ManufacturingSNTextBox.MaxLength = 20;
            this.ManufacturingSNTextBox.Name = "ManufacturingSNTextBox";
            this.ManufacturingSNTextBox.Size = new System.Drawing.Size(130, 20);
            this.ManufacturingSNTextBox.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 93);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "Version:";
            // 
            // serialNumberTextBox
            // 
            this.serialNumberTextBox.Location = new System.Drawing.Point(245, 33);
            this.serialNumberTextBox.MaxLength = 20;
            this.serialNumberTextBox.Name = "serialNumberTextBox";
            this.serialNumberTextBox.Size = new System.Drawing.Size(130, 20);
            this.serialNumberTextBox.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Manufacturer SN:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(25, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "SN:";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.textBox1);
            this.groupBox3.Controls.Add(this.isTxIDPacketDescriminationEnabledCheckBox);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.txIDTextbox);
            this.groupBox3.Controls.Add(this.modbusAddressTextBox);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Location = new System.Drawing.Point(24, 265);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(397, 149);
            this.groupBox3.TabIndex = 21;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Modbus Parameters";
            // 
            // textBox1
            // 
            this.textBox1.Enabled = false;
            this.textBox1.Location = new System.Drawing.Point(6, 48);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(374, 45);
            this.textBox1.TabIndex = 12;
            this.textBox1.Text = "Set up receiver to only place wireless gauge packets data onto the modbus if the" +
    " transmitter ID matches the ID selected below";
            // 
            // isTxIDPacketDescriminationEnabledCheckBox
            // 
            this.isTxIDPacketDescriminationEnabledCheckBox.AutoSize = true;
            this.isTxIDPacketDescriminationEnabledCheckBox.Location = new System.Drawing.Point(245, 99);
            this.isTxIDPacketDescriminationEnabledCheckBox.Name = "isTxIDPacketDescriminationEnabledCheckBox";
            this.isTxIDPacketDescriminationEnabledCheckBox.Size = new System.Drawing.Size(15, 14);
            this.isTxIDPacketDescriminationEnabledCheckBox.TabIndex = 11;
            this.isTxIDPacketDescriminationEnabledCheckBox.UseVisualStyleBackColor = true;
            this.isTxIDPacketDescriminationEnabledCheckBox.CheckedChanged += new System.EventHandler(this.isTxIDPacketDescriminationEnabledCheckBox_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 123);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(181, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "TxID packets to descriminate (0-63): ";
            // 
            // txIDTextbox
            // 
            this.txIDTextbox.Location = new System.Drawing.Point(245, 123);
            this.txIDTextbox.Name = "txIDTextbox";
            this.txIDTextbox.Size = new System.Drawing.Size(130, 20);
            this.txIDTextbox.TabIndex = 8;
            // 
            // modbusAddressTextBox
            // 
            this.modbusAddressTextBox.Location = new System.Drawing.Point(245, 22);
            this.modbusAddressTextBox.Name = "modbusAddressTextBox";
            this.modbusAddressTextBox.Size = new System.Drawing.Size(130, 20);
            this.modbusAddressTextBox.TabIndex = 5;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(6, 99);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(139, 13);
            this.label13.TabIndex = 1;
            this.label13.Text = "Descriminate TxID Packets:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(6, 25);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(125, 13);
            this.label14.TabIndex = 0;
            this.label14.Text = "Modbus Address (0-255):";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.progressBar1);
            this.groupBox6.Controls.Add(this.uploadConfigButton);
            this.groupBox6.Location = new System.Drawing.Point(24, 420);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(397, 94);
            this.groupBox6.TabIndex = 22;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Upload Configuration";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 54);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(366, 23);
            this.progressBar1.TabIndex = 17;
            // 
            // uploadConfigButton
            // 
            this.uploadConfigButton.Location = new System.Drawing.Point(14, 19);
            this.uploadConfigButton.Name = "uploadConfigButton";
            this.uploadConfigButton.Size = new System.Drawing.Size(135, 23);
            this.uploadConfigButton.TabIndex = 16;
            this.uploadConfigButton.Text = "Upload Configuration";
            this.uploadConfigButton.UseVisualStyleBackColor = true;
            this.uploadConfigButton.Click += uploadConfigButton_Click;
            // 
            // ReceiverSettingsScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox1);
            this.Name = "ReceiverSettingsScreen";
            this.Size = new System.Drawing.Size(455, 528);
            this.groupBox5.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        public ReceiverSettingsScreen()
        {
            InitializeComponent();
            serialportCombobox.Items.Add(" ");
        }
        
        public event EventHandler ConnectButtonEvent;
        public event EventHandler UploadConfiguration;
        public event EventHandler TxDescriminatorEnabled;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.ComboBox serialportCombobox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox programmedDateTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox programmedByTextBox;
        private System.Windows.Forms.TextBox versionTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox manufacturingDatetextBox;
        private System.Windows.Forms.TextBox ManufacturingSNTextBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox serialNumberTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox isTxIDPacketDescriminationEnabledCheckBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txIDTextbox;
        private System.Windows.Forms.TextBox modbusAddressTextBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button uploadConfigButton;
        private System.Windows.Forms.TextBox textBox1;

        public void EnableUploadConfigButton(bool isEnabled)
        {
            uploadConfigButton.Enabled = isEnabled;
        }

        public string GetCOMPort()
        {
            if (serialportCombobox.SelectedItem == null)
                return "";
            else return serialportCombobox.SelectedItem.ToString();
        }

        public string GetModbusAddress()
        {
            return modbusAddressTextBox.Text;
        }
        public string GetProgrammedBy()
        {
            return programmedByTextBox.Text;
        }

        public string GetSerialNumber()
        {
            return serialNumberTextBox.Text;
        }

        public string GetTransmitterIDToDescriminate()
        {
            return txIDTextbox.Text;
        }

        public void SetLogParams(string logEntryCount, string logSpaceRemaining)
        {
        }

        public void SetMetaData(string serialNumber, string ManufacturingSerialNumber, string manufacturingDate, string version, string programmedBy, string programmedDate)
        {

            serialNumberTextBox.Text = serialNumber;
            manufacturingDatetextBox.Text = manufacturingDate;
            ManufacturingSNTextBox.Text = ManufacturingSerialNumber;
            versionTextBox.Text = version;
            programmedByTextBox.Text = programmedBy;
            programmedDateTextBox.Text = programmedDate;
        }

        public void SetModbusParams(string modbusAddress, string txIDToDescriminate, bool isTxDescriminationEnabled)
        {
            
            modbusAddressTextBox.Text = modbusAddress;
            txIDTextbox.Text = txIDToDescriminate;
            isTxIDPacketDescriminationEnabledCheckBox.Checked = isTxDescriminationEnabled;
            if(isTxDescriminationEnabled==false)
            {
                txIDTextbox.Enabled = false;

            }
            else
            {
                txIDTextbox.Enabled = true;
            }
            

        }

        private void serialportCombobox_DropDown(object sender, EventArgs e)
        {
            serialportCombobox.Items.Clear();
            serialportCombobox.Items.AddRange(SerialPort.GetPortNames());
        }

        private void isTxIDPacketDescriminationEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if(isTxIDPacketDescriminationEnabledCheckBox.Checked)
            {
                txIDTextbox.Enabled = true;
            }
            else
            {
                txIDTextbox.Enabled = false;
            }
        }
        public bool GetisTxIDDescriminatorEnabled()
        {
            return isTxIDPacketDescriminationEnabledCheckBox.Checked;
        }
       

        private void connectButton_Click(object sender, EventArgs e)
        {
            ConnectButtonEvent.Raise(this, e);
        }

        private void uploadConfigButton_Click(object sender, EventArgs e)
        {
            UploadConfiguration.Raise(this, e);
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}
