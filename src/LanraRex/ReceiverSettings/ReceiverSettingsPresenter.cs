/*
 * Links the receiver settings view to ReceiverSettings. Connect downloads the receiver's settings
 * and fills the view. Upload copies the edited fields back into the same downloaded parameters
 * object and writes it. The upload button stays disabled until a download succeeds. Each handler
 * catches exceptions and shows their message.
 */
using System;
using System.IO.Ports;

namespace LanraRex.ReceiverSettings
{
    public class ReceiverSettingsPresenter
    {
        private IReceiverSettingsScreenView iview;
        private ReceiverSettings rxSettings;
        /// <summary>
        /// Configured in the constructor and passed to ReceiverSettings, which keeps the same
        /// object.
        /// </summary>
        SerialPort serial = new SerialPort();
        /// <summary>
        /// Filled by a successful connect and reused by upload. Fields not taken from the view keep
        /// their downloaded values.
        /// </summary>
        ReceiverSettingsParams rxparams;
        public ReceiverSettingsPresenter(IReceiverSettingsScreenView receiverScreenView)
        {
            iview = receiverScreenView;
            serial.BaudRate = 460800;
            serial.StopBits = StopBits.Two;
            rxSettings = new ReceiverSettings(serial);
            iview.UploadConfiguration += Iview_UploadConfiguration;
            iview.ConnectButtonEvent += Iview_ConnectButtonEvent;
            iview.EnableUploadConfigButton(false);
        }

        private void Iview_ConnectButtonEvent(object sender, EventArgs e)
        {
            string comPort = iview.GetCOMPort();
            // Without "COM" in the selection, a message is shown, PortName is left unchanged, and
            // nothing is downloaded.
            if (comPort.Contains("COM"))
                rxSettings.serial.PortName = comPort;
            else { iview.ShowMessage("Select COMPORT"); return; }
            try
            {
                rxparams = rxSettings.DownloadConfiguration();
                iview.SetMetaData(rxparams.Serialnumber, "", rxparams.ManufacturingDate, rxparams.Version, rxparams.ProgrammedBy, rxparams.ProgrammedDate);
                iview.SetModbusParams(rxparams.modbusAddress.ToString(), rxparams.txID.ToString(), rxparams.istxIDDescriminatorEnabled);
                // Upload is enabled only after the download and both view updates succeed.
                iview.EnableUploadConfigButton(true);
            }
            catch(Exception ex)
            {
                // A failed download leaves nothing to upload to this port until a connect succeeds.
                iview.EnableUploadConfigButton(false);
                iview.ShowMessage(ex.Message);
            }
        }

        private void Iview_UploadConfiguration(object sender, EventArgs e)
        {
            try
            {
                rxparams.Serialnumber = iview.GetSerialNumber();
                rxparams.istxIDDescriminatorEnabled = iview.GetisTxIDDescriminatorEnabled();
                // A non-numeric address or ID makes int.Parse throw, and the catch below shows its
                // message without writing anything.
                rxparams.modbusAddress = int.Parse(iview.GetModbusAddress());
                rxparams.txID = int.Parse(iview.GetTransmitterIDToDescriminate());
                rxparams.ProgrammedBy = iview.GetProgrammedBy();

           
                bool verified = rxSettings.WriteConfiguration(rxparams);
                if(verified == false)
                {
                    iview.ShowMessage("Upload Failed. Please Connect to Receiver again.");
                    // After a failed verification, the upload button is disabled until a new
                    // connect downloads fresh settings.
                    iview.EnableUploadConfigButton(false);
                }
                else
                {
                    iview.ShowMessage("Upload Complete!");
                }
                    }
            catch(Exception ex)
            {
                iview.ShowMessage(ex.Message);
            }
           
            
        }
    }
}
