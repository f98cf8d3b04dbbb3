/*
 * Contract for the receiver settings screen. After connecting, the driver fills in identity, log
 * and Modbus values; the user edits serial number, programmer, Modbus address and transmitter ID
 * filtering, then triggers an upload that reads those edits back through the getters.
 */
using System;

namespace LanraRex.ReceiverSettings
{
    public interface IReceiverSettingsScreenView
    {
        event EventHandler ConnectButtonEvent;
        event EventHandler UploadConfiguration;
        event EventHandler TxDescriminatorEnabled;

        string GetCOMPort();
        void SetMetaData(string serialNumber, string ManufacturingSerialNumber, string manufacturingDate, string version, string programmedBy, string programmedDate);

        void SetLogParams(string logEntryCount, string logSpaceRemaining);


        void SetModbusParams(string modbusAddress, string txIDToDescriminate, bool isTxDescriminationEnabled);


        string GetSerialNumber();    //manuf
        string GetProgrammedBy();    //prog by

        string GetTransmitterIDToDescriminate();

        string GetModbusAddress();
        bool GetisTxIDDescriminatorEnabled();

        void EnableUploadConfigButton(bool isEnabled);
        void ShowMessage(string message);

    }
}
