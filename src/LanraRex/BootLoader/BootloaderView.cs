/*
 * Windows Forms screen implementing IBootloaderView. User actions such as choosing a file,
 * starting, or switching tool only raise events; whatever subscribes does the work and reports
 * back through the update methods. Each of those methods wraps its control change in
 * InvokeIfRequired from Utilities. The chosen port is read from the combo box on demand, and the
 * hex file path is kept in a field.
 */
using Utilities;

namespace LanraRex.BootLoader
{
    using System;
    using System.IO.Ports;
    using System.Windows.Forms;

    public class BootloaderView : Form, IBootloaderView
    {
        private Button button1;
        private TextBox textBox1;
        private ProgressBar progressBar1;
        private TextBox hexdirectoryTextBox;
        private Button button2;
        private ComboBox comboBox1;
        private RadioButton recevierSelectionRadioButton;
        private RadioButton radioButton2;
        private GroupBox groupBox1;
        private GroupBox groupBox2;

        /// <summary>
        /// Holds the full path of the file picked in the dialog, not a folder, and stays empty
        /// until a file is chosen.
        /// </summary>
        private string directory = "";

        private System.ComponentModel.IContainer components = null;

        public BootloaderView()
        {
            this.InitializeComponent();
        }

        public event EventHandler StartBootloaderEvent;
        public event EventHandler NewHexFileSelectedEvent;

        public event EventHandler ReceiverToolSelected;

        public event EventHandler TransmitterToolSelected;

        /// <summary>
        /// With nothing selected, SelectedItem is null and ToString throws. The catch turns that
        /// into a prompt and the method returns an empty string, so callers must check for it.
        /// </summary>
        public string getChosen_COM_Port()
        {
            string port = "";
            try
            {
                port = this.comboBox1.SelectedItem.ToString();
            }
            catch
            {
                MessageBox.Show("Please Select a COMPORT to connet bootloader");
            }

            return port;
        }

        public string getChosen_HexFileDirectory()
        {
            return this.directory;
        }

        /// <summary>
        /// button1 starts the bootloader and button2 opens the file picker.
        /// </summary>
        public void isControlsEnabled(bool isEnabled)
        {
            this.button1.InvokeIfRequired(() =>
            {
                this.button1.Enabled = isEnabled;
            });

            this.button2.InvokeIfRequired(() =>
            {
                this.button2.Enabled = isEnabled;
            });
        }

        public void isStartBootloaderControlEnabled(bool isEnabled)
        {
            this.button1.InvokeIfRequired(() =>
            {
                this.button1.Enabled = isEnabled;
            });
        }

        public void ShowMessageBox(string messageboxText)
        {
            MessageBox.Show(messageboxText);
        }
        

        /// <summary>
        /// The timestamp is prepended with no separator or line break, unlike
        /// Status_TextBox_AppendWithTimeStamp, which starts a new line and adds a colon.
        /// </summary>
        public void Status_Textbox_Append(string statusUpdate)
        {
            this.textBox1.InvokeIfRequired(() =>
            {
                var date = DateTime.Now;
                this.textBox1.AppendText(date.ToString() + statusUpdate);
            });
        }

        public void Status_TextBox_AppendWithTimeStamp(string status)
        {
            this.textBox1.InvokeIfRequired(() =>
                {
                var date = DateTime.Now;
                this.textBox1.AppendText("\r\n" + date.ToString() + ":" + status);
                });

        }

        /// <summary>
        /// Takes a fraction from 0 to 1 and truncates it to a percent, so 0.257 gives 25. The bar
        /// keeps its default 0–100 range, so a fraction outside 0–1 makes the ProgressBar throw.
        /// </summary>
        public void UpdateProgressBar(double progress)
        {
            this.progressBar1.InvokeIfRequired(() =>
            {
                this.progressBar1.Value = (int)(100.0 * progress);
            });
        }

        //direct user to Hex file
        private void Button2_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.InitialDirectory = "c:\\";
                openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                // FilterIndex is 1-based, so 2 preselects "All files (*.*)".
                openFileDialog1.FilterIndex = 2;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //Get the path of specified file
                    this.directory = openFileDialog1.FileName;
                    this.hexdirectoryTextBox.Text = this.directory;
                }
            }

            // Raised even when the dialog is cancelled, in which case the path is whatever was
            // chosen before, possibly empty.
            EventHandler handler = this.NewHexFileSelectedEvent;
            handler.Raise(this, e);
        }

        private void ComboBox1_DropDown(object sender, EventArgs e)
        {
            // Rebuilt each time the list opens so that ports added or removed since the last look
            // are reflected.
            this.comboBox1.Items.Clear();
            this.comboBox1.Items.AddRange(SerialPort.GetPortNames());

        }

        //start the bootloader and transition to the next tab
        private void Button1_Click(object sender, EventArgs e)
        {

            EventHandler handler = this.StartBootloaderEvent;
            handler.Raise(this, e);
        }

        /// <summary>
        /// Wired only to the receiver button. CheckedChanged fires on both check and uncheck, so
        /// picking Transmitter unchecks Receiver and lands in the else branch. No event fires at
        /// startup because Checked is set before the handler is attached.
        /// </summary>
        private void RadioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (this.recevierSelectionRadioButton.Checked)
            {
                EventHandler handler = this.ReceiverToolSelected;
                handler.Raise(this, e);
            }
            else
            {
                EventHandler handler = this.TransmitterToolSelected;
                handler.Raise(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Both radio buttons sit in groupBox1, which makes them mutually
        /// exclusive.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.textBox1 = new TextBox();
            this.progressBar1 = new ProgressBar();
            this.hexdirectoryTextBox = new TextBox();
            this.button2 = new Button();
            this.comboBox1 = new ComboBox();
            this.recevierSelectionRadioButton = new RadioButton();
            this.radioButton2 = new RadioButton();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(155, 291);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(93, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start Bootloader";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(155, 35);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(364, 203);
            this.textBox1.TabIndex = 1;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(155, 338);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(364, 23);
            this.progressBar1.TabIndex = 2;
            // 
            // hexdirectoryTextBox
            // 
            this.hexdirectoryTextBox.Location = new System.Drawing.Point(155, 254);
            this.hexdirectoryTextBox.Name = "hexdirectoryTextBox";
            this.hexdirectoryTextBox.Size = new System.Drawing.Size(265, 20);
            this.hexdirectoryTextBox.TabIndex = 3;
            this.hexdirectoryTextBox.Text = "Select Hex File";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(426, 254);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(93, 20);
            this.button2.TabIndex = 4;
            this.button2.Text = "Select Hex File";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.Button2_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(10, 51);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 5;
            this.comboBox1.DropDown += new System.EventHandler(this.ComboBox1_DropDown);
            // 
            // recevierSelectionRadioButton
            // 
            this.recevierSelectionRadioButton.AutoSize = true;
            this.recevierSelectionRadioButton.Checked = true;
            this.recevierSelectionRadioButton.Location = new System.Drawing.Point(6, 35);
            this.recevierSelectionRadioButton.Name = "recevierSelectionRadioButton";
            this.recevierSelectionRadioButton.Size = new System.Drawing.Size(68, 17);
            this.recevierSelectionRadioButton.TabIndex = 6;
            this.recevierSelectionRadioButton.TabStop = true;
            this.recevierSelectionRadioButton.Text = "Receiver";
            this.recevierSelectionRadioButton.UseVisualStyleBackColor = true;
            this.recevierSelectionRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(6, 58);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(77, 17);
            this.radioButton2.TabIndex = 7;
            this.radioButton2.Text = "Transmitter";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.recevierSelectionRadioButton);
            this.groupBox1.Location = new System.Drawing.Point(17, 22);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(132, 96);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Tool To Bootload";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBox1);
            this.groupBox2.Location = new System.Drawing.Point(12, 124);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(137, 100);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Select COM PORT";
            // 
            // BootloaderView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 398);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.hexdirectoryTextBox);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Name = "BootloaderView";
            this.Text = "BootloaderView";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();


        }

       
       
    }
}
