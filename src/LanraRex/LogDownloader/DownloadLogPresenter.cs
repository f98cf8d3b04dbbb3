/*
 * Links the log-download window to a tool on a serial port and drives the download. The connect
 * handler sends CLI commands, reads the tool metadata and log parameters through ToolMetaData and
 * LogDumper, and enables download only when the log holds at least one entry. The download handler
 * stops the gauge and pulls the raw records. It parses them with the parser for the selected tool
 * type, fills the grid, writes a CSV file and may clear the tool log. Connect must run before
 * download, because it sets toolMetaData and hands the port to LogDumper.
 */
using System;
using System.IO.Ports;
using LanraRex.Utilities;
using Utilities;

namespace LanraRex.LogDownloader
{
    public class DownloadLogPresenter
    {
        private IDownloadLogView iView;
        private SerialPort serial;
        private LogDumper logDumper;
        private ToolMetaData toolMetaData;

        /// <summary>
        /// Defaults to transmitter, which matches the 115200 baud set in the constructor. It picks
        /// the parser, the file prefix and the tool name shown.
        /// </summary>
        private bool isTransmitterSelected = true;

        /// <param name="downLoadLogView">The down load log view.</param>
        public DownloadLogPresenter(IDownloadLogView downLoadLogView)
        {
            iView = downLoadLogView;
            // LogDumper is handed the port again through its serial field in the connect handler,
            // before any log command is sent.
            logDumper = new LogDumper(serial);
            serial = new SerialPort();
            // Two stop bits and 115200 baud are the transmitter settings; selecting a receiver
            // changes only the baud rate.
            serial.StopBits = StopBits.Two;
            serial.BaudRate = 115200;

            iView.ReceiverToolSelected += IView_ReceiverToolSelected;
            iView.StartLogDownload += IView_StartLogDownload;
            iView.TransmitterToolSelected += IView_TransmitterToolSelected;
            iView.ConnectToTool += IView_ConnectToTool;
            // Download stays disabled until a connect finds a non-empty log.
            iView.isDownloadButtonEnabled(false);
        }

        /// <summary>
        /// Handles the ConnectToTool event of the IView_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void IView_ConnectToTool(object sender, EventArgs e)
        {
            try
            {
                string toolname = "";
                // Any exception in this block, such as one from a wrong port, ends in the catch.
                // The catch shows the COM-port message and disables download.
                serial.PortName = iView.getChosen_COM_Port();

                await TaskHelper.SwitchToThreadPool();

                SerialCommandLineInterface._TransmitCLICommand(" ", serial);
                SerialCommandLineInterface._TransmitCLICommand("printrxopparams 0", serial);
                SerialCommandLineInterface._TransmitCLICommand("printrxopparams 0", serial);

                // The metadata is kept in the field so the download handler can build the file
                // name and header from it.
                ToolMetaData metaData = new ToolMetaData(serial);
                toolMetaData = metaData;
                logDumper.serial = serial;
                logDumper.GetLogParameters();
                // The entry count is the address span divided by the entry size, using integer
                // division. Start 0x1000, end 0x1800 and size 16 give 2048 / 16 = 128; a span
                // shorter than one entry gives 0.
                int logEntreies = (logDumper.logParameters.LogEndAddress - logDumper.logParameters.LogStartAddress) / logDumper.logParameters.LogEntrySize;

                iView.DisplayLogParameters(logEntreies.ToString(), logDumper.logParameters.LogEntriesRemaining.ToString());

                // The name shown comes from the user's selection, not from anything the tool
                // reported.
                if (isTransmitterSelected)
                {
                    toolname = "EMGTx";
                }
                else
                {
                    toolname = "EMGRx";
                }

                iView.DisplayToolInformation(toolname, metaData.SerialNumber, metaData.Version, serial.PortName);

                // When the count is zero, the download button is left in whatever state it already
                // had.
                if(logEntreies > 0)
                {
                    iView.isDownloadButtonEnabled(true);
                    iView.Status_Textbox_Append("Tool Connected Sucsessfully");

                }
                else
                {
                    iView.Status_Textbox_Append("No Logs to Download");
                }
                
            }
            catch
            {
                iView.isDownloadButtonEnabled(false);
                iView.ShowMessageBox("Please Choose Correct COMPORT");
                iView.Status_Textbox_Append("Tool not connected");
            }

        }

        /// <summary>
        /// Handles the StartLogDownload event of the IView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void IView_StartLogDownload(object sender, EventArgs e)
        {
            string time = "";
            iView.ClearDataGrid();

            // Progress<T> captures the synchronization context that is current when it is built.
            // So if this handler runs on the UI thread, callbacks from DownLoadLogs are posted
            // back to it.
            var progressBarHandler = new Progress<double>(p =>
            {

                iView.UpdateProgressBar(p);

            });

            var statusUpdateHandler = new Progress<string>(p =>
            {

                iView.Status_Textbox_Append(p);

            });

            // Both buttons stay disabled through download and parsing and are re-enabled together
            // at the end.
            iView.isConnectButtonEnabled(false);
            iView.isDownloadButtonEnabled(false);


            RawLogEntry[] rawLogEntries;

            try
            {
                // The gauge is stopped before the dump. wirelessgaugestart is sent only at the end
                // of the parsing block.
                SerialCommandLineInterface._TransmitCLICommand(" ", serial);
                SerialCommandLineInterface._TransmitCLICommand("wirelessgaugestop", serial);
                SerialCommandLineInterface._TransmitCLICommand("wirelessgaugestop", serial);
                rawLogEntries = await logDumper.DownLoadLogs(statusUpdateHandler, progressBarHandler);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        

            try
            {
                // A failure to read the tool time is ignored and leaves time empty. Only the
                // receiver CSV is given this value; the transmitter file gets an empty string.
                time = SerialCommandLineInterface.GetData("gettime", serial);
            }
            catch
            {

            }

            iView.Status_Textbox_Append("Log Download Complete");

            iView.Status_Textbox_Append("Start Log Parsing");

            LogEntry[] logEntries;

            try
            {
                

                // The tool type is read again here, so the parser matches the current selection.
                if (isTransmitterSelected)
                {
                    TransmitterLogParser transmitterLogParser = new TransmitterLogParser();
                    logEntries = transmitterLogParser.ParseRawLogs(rawLogEntries);

                    foreach (LogEntry entry in logEntries)
                    {
                        iView.AddDataGridRow(entry.DataGridRow());

                    }

                    iView.Status_Textbox_Append(logEntries.Length.ToString() + " Log Entries Downloaded");
                    iView.Status_Textbox_Append("Log Parsing Complete");

                    iView.Status_Textbox_Append("Writing Log Files to Disk");
                    LogFileWriter fileWriter = new LogFileWriter();
                    // The file name uses the serial number read at connect time. The header joins
                    // tool name, serial number and manufacturing date with CRLF.
                    string filename = "EMGTx SN:" + toolMetaData.SerialNumber;
                    string fileHeader = toolMetaData.ToolName + "\r\n" +
                                        "SerialNumber: " + toolMetaData.SerialNumber + "\r\n" +
                                        "Manufacturing Date: " + toolMetaData.ManufacturingDate;
                  fileWriter.WriteCSVEventLog(filename,logEntries, fileHeader, "");

                    iView.OpenFileDialog(fileWriter.GenerateDirectory());
                }
                else
                {
                    ReceiverLogParser receiverLogParser = new ReceiverLogParser();
                    logEntries = receiverLogParser.ParseRawLogs(rawLogEntries);

                    foreach (LogEntry entry in logEntries)
                    {
                        iView.AddDataGridRow(entry.DataGridRow());

                    }

                    iView.Status_Textbox_Append(logEntries.Length.ToString() + " Log Entries Downloaded");
                    iView.Status_Textbox_Append("Log Parsing Complete");

                    iView.Status_Textbox_Append("Writing Log Files to Disk");
                    LogFileWriter fileWriter = new LogFileWriter();
                    string filename = "EMGRx SN:" + toolMetaData.SerialNumber;
                    string fileHeader = toolMetaData.ToolName + "\r\n" +
                                        "SerialNumber: " + toolMetaData.SerialNumber + "\r\n" +
                                        "Manufacturing Date: " + toolMetaData.ManufacturingDate;
                    fileWriter.WriteCSVEventLog(filename, logEntries, fileHeader, time);
                    iView.OpenFileDialog(fileWriter.GenerateDirectory());
                }

                // The tool log is cleared only when the view's clear option is on and only after
                // parsing and file writing have succeeded. An exception before this point skips
                // the reset.
                if (iView.isClearLogsEnabled())
                {
                    logDumper.ResetLogs();
                }

                LanraRex.Utilities.SerialCommandLineInterface.TransmitCLICommand("wirelessgaugestart", serial);

            }

            catch (Exception ex)
            {
                // Parse, file-writing or reset failures are reported with the exception message,
                // and the buttons are still re-enabled below.
                iView.ShowMessageBox("Log Parsing Error. Please redownload logs");

                iView.Status_Textbox_Append("Log Parsing Error. Please Re-download logs" + "\r\n");
                iView.Status_Textbox_Append(ex.Message);

            }

            iView.isConnectButtonEnabled(true);
            iView.isDownloadButtonEnabled(true);
        }

        /// <summary>
        /// Handles the TransmitterToolSelected event of the IView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void IView_TransmitterToolSelected(object sender, EventArgs e)
        {
            isTransmitterSelected = true;
            serial.BaudRate = 115200;
        }

        /// <summary>
        /// Handles the ReceiverToolSelected event of the IView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void IView_ReceiverToolSelected(object sender, EventArgs e)
        {
            isTransmitterSelected = false;
            // Receivers use 460800 baud and transmitters 115200; the stop bits stay at two for
            // both.
            serial.BaudRate = 460800;
        }
    }
}
