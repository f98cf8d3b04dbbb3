/*
 * Windows Forms screen implementing IDownloadLogView: tool type, port, connect and download
 * buttons, the clear-logs option, the tool's identity and log counts, a grid of decoded entries,
 * a progress bar and a status box. Control events only raise the view's events; the update methods
 * may be called from any thread and wrap their changes in InvokeIfRequired.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Utilities;

namespace LanraRex.LogDownloader
{
    /// <summary>
    /// Holds no logic of its own: control events become the four view events, and the presenter
    /// that Program creates with it pushes results back through the public methods.
    /// </summary>
    public class DownloadLogView : Form, IDownloadLogView
    {
        /// <summary>
        /// The transmitter starts checked before any handler is attached, so opening the screen
        /// raises neither selection event.
        /// </summary>
        private RadioButton transmitterRadioButton = new RadioButton { Location = new Point(10, 10), Text = "Transmitter", Checked = true, Width = 90 };
        private RadioButton receiverRadioButton = new RadioButton { Location = new Point(105, 10), Text = "Receiver", Width = 80 };
        private ComboBox portComboBox = new ComboBox { Location = new Point(190, 10), Width = 120 };
        private Button connectButton = new Button { Location = new Point(320, 9), Text = "Connect", Width = 80 };
        private Button downloadButton = new Button { Location = new Point(405, 9), Text = "Download", Width = 80 };
        private CheckBox clearLogsCheckBox = new CheckBox { Location = new Point(495, 10), Text = "Clear logs after download", Width = 180 };
        private Label toolInformationLabel = new Label { Location = new Point(10, 40), Width = 660, Text = "Tool: -" };
        private Label logParametersLabel = new Label { Location = new Point(10, 62), Width = 660, Text = "Log entries: -" };
        /// <summary>
        /// With AllowUserToAddRows off, the grid shows no blank new-entry row below the downloaded
        /// entries.
        /// </summary>
        private DataGridView dataGridView = new DataGridView { Location = new Point(10, 85), Size = new Size(760, 300), ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
        private ProgressBar progressBar = new ProgressBar { Location = new Point(10, 390), Size = new Size(760, 20) };
        private TextBox statusTextBox = new TextBox { Location = new Point(10, 415), Size = new Size(760, 120), Multiline = true, ScrollBars = ScrollBars.Vertical };

        public event EventHandler StartLogDownload;
        public event EventHandler ReceiverToolSelected;
        public event EventHandler TransmitterToolSelected;
        public event EventHandler ConnectToTool;

        public DownloadLogView()
        {
            Text = "Log Download";
            ClientSize = new Size(780, 545);
            Controls.AddRange(new Control[] { transmitterRadioButton, receiverRadioButton, portComboBox, connectButton, downloadButton,
                clearLogsCheckBox, toolInformationLabel, logParametersLabel, dataGridView, progressBar, statusTextBox });
            // Six columns hold a decoded entry's time, its event name and up to four value cells,
            // in the order LogEntry.DataGridRow builds them.
            foreach (string column in new string[] { "DateTime", "Event", "Value 1", "Value 2", "Value 3", "Value 4" })
            {
                dataGridView.Columns.Add(column, column);
            }
            // The list is rebuilt each time it opens, so ports plugged in after the screen was
            // opened also appear.
            portComboBox.DropDown += (s, e) =>
            {
                portComboBox.Items.Clear();
                portComboBox.Items.AddRange(SerialPort.GetPortNames());
            };
            // Handlers get the form, not the button, as sender.
            connectButton.Click += (s, e) => ConnectToTool.Raise(this, e);
            downloadButton.Click += (s, e) => StartLogDownload.Raise(this, e);
            // Only the receiver button is watched: both buttons sit in the same container, so
            // every switch flips its state and raises exactly one of the two selection events.
            receiverRadioButton.CheckedChanged += (s, e) =>
            {
                if (receiverRadioButton.Checked) ReceiverToolSelected.Raise(this, e);
                else TransmitterToolSelected.Raise(this, e);
            };
        }

        /// <summary>
        /// Returns the combo box text, which is empty when no port was chosen; unlike the update
        /// methods, it reads the control directly, without InvokeIfRequired.
        /// </summary>
        public string getChosen_COM_Port()
        {
            return portComboBox.Text;
        }

        public void DisplayToolInformation(string toolName, string serialNumber, string version, string selectedCOMPORT)
        {
            toolInformationLabel.InvokeIfRequired(() =>
                toolInformationLabel.Text = "Tool: " + toolName + "   Serial Number: " + serialNumber + "   Version: " + version + "   Port: " + selectedCOMPORT);
        }

        public void DisplayLogParameters(string logEntriesCount, string logEntrySpaceRemaining)
        {
            logParametersLabel.InvokeIfRequired(() =>
                logParametersLabel.Text = "Log entries: " + logEntriesCount + "   Entries remaining: " + logEntrySpaceRemaining);
        }

        /// <summary>
        /// Each string is one comma-separated line, so "t,Reset,a" becomes a row of three cells;
        /// each row is added separately through AddDataGridRow.
        /// </summary>
        public void PopulateDataGridView(string[] rows)
        {
            foreach (string row in rows)
            {
                AddDataGridRow(row.Split(','));
            }
        }

        public void isConnectButtonEnabled(bool isEnabled)
        {
            connectButton.InvokeIfRequired(() => connectButton.Enabled = isEnabled);
        }

        public void isDownloadButtonEnabled(bool isEnabled)
        {
            downloadButton.InvokeIfRequired(() => downloadButton.Enabled = isEnabled);
        }

        /// <summary>
        /// Progress is a share from 0 to 1, scaled to the bar's default 0 to 100 range and
        /// truncated, so 0.5 gives 50 and 0.999 gives 99; DownLoadLogs reports (i + 1) / count,
        /// which ends at exactly 100.
        /// </summary>
        public void UpdateProgressBar(double progress)
        {
            progressBar.InvokeIfRequired(() => progressBar.Value = (int)(100.0 * progress));
        }

        /// <summary>
        /// Adds the line break itself, so callers pass bare messages.
        /// </summary>
        public void Status_Textbox_Append(string statusUpdate)
        {
            statusTextBox.InvokeIfRequired(() => statusTextBox.AppendText(statusUpdate + "\r\n"));
        }

        /// <summary>
        /// The time stamp uses the current culture's default date and time format.
        /// </summary>
        public void Status_TextBox_AppendWithTimeStamp(string status)
        {
            Status_Textbox_Append(DateTime.Now.ToString() + ": " + status);
        }

        public void ShowMessageBox(string messageboxText)
        {
            // The box is owned by the form and shown on its UI thread.
            this.InvokeIfRequired(() => MessageBox.Show(this, messageboxText));
        }

        public void AddDataGridRow(string[] row)
        {
            dataGridView.InvokeIfRequired(() => dataGridView.Rows.Add(row));
        }

        public void ClearDataGrid()
        {
            dataGridView.InvokeIfRequired(() => dataGridView.Rows.Clear());
        }

        /// <summary>
        /// Opens a file dialog in the folder the log files were written to, so they can be seen.
        /// </summary>
        public void OpenFileDialog(string directory)
        {
            // The folder is also logged, so it stays visible after the dialog is closed.
            Status_Textbox_Append("Log files written to " + directory);
            this.InvokeIfRequired(() =>
            {
                // The filter lists only CSV files, and the using block disposes the dialog once it
                // closes.
                using (var dialog = new System.Windows.Forms.OpenFileDialog { InitialDirectory = directory, Filter = "CSV files (*.csv)|*.csv" })
                {
                    // Its result is ignored: the dialog serves only to show the written files.
                    dialog.ShowDialog(this);
                }
            });
        }

        public bool isClearLogsEnabled()
        {
            bool isChecked = false;
            // The captured local carries the state out of the lambda; it stays false unless the
            // lambda has run by the time InvokeIfRequired returns.
            clearLogsCheckBox.InvokeIfRequired(() => isChecked = clearLogsCheckBox.Checked);
            return isChecked;
        }
    }
}
