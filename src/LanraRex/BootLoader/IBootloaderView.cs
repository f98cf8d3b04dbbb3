/*
 * Contract for the bootloader screen: it raises events for starting, picking a hex file and
 * choosing receiver or transmitter, and exposes the chosen port and file plus methods to toggle
 * controls, show progress, log status and show messages.
 */
using System;

namespace LanraRex.BootLoader
{
    public interface IBootloaderView
    {
        event EventHandler StartBootloaderEvent;
        event EventHandler NewHexFileSelectedEvent;
        event EventHandler ReceiverToolSelected;
        event EventHandler TransmitterToolSelected;

        string getChosen_COM_Port();
        string getChosen_HexFileDirectory();

        void isControlsEnabled(bool isEnabled);
        void isStartBootloaderControlEnabled(bool isEnabled);
        void UpdateProgressBar(double progress);
        void Status_Textbox_Append(string statusUpdate);
        void Status_TextBox_AppendWithTimeStamp(string status);
        void ShowMessageBox(string messageboxText);
    }
}
