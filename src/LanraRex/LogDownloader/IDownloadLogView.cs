/*
 * Contract for the log download screen: events for connecting, downloading and choosing receiver
 * or transmitter, plus methods to show tool identity and log counts, fill or clear the data grid
 * row by row, report progress and status, open a folder dialog at a path, and read whether logs
 * should be cleared.
 */
using System;

namespace LanraRex.LogDownloader
{
    public interface IDownloadLogView
    {
        event EventHandler StartLogDownload;

        event EventHandler ReceiverToolSelected;

        event EventHandler TransmitterToolSelected;
        
        event EventHandler ConnectToTool;

        string getChosen_COM_Port();

        void DisplayToolInformation(string toolName, string serialNumber, string version, string selectedCOMPORT);
        void DisplayLogParameters(string logEntriesCount, string logEntrySpaceRemaining);
        void PopulateDataGridView(string[] rows);


        void isConnectButtonEnabled(bool isEnabled);
        void isDownloadButtonEnabled(bool isEnabled);
        void UpdateProgressBar(double progress);
        void Status_Textbox_Append(string statusUpdate);

        void Status_TextBox_AppendWithTimeStamp(string status);

        void ShowMessageBox(string messageboxText);

        void AddDataGridRow(string[] row);
        void ClearDataGrid();
        void OpenFileDialog(string directory);
        bool isClearLogsEnabled();
    }
}
