/*
 * Talks to the receiver over its serial command line: DownloadConfiguration sends setup commands,
 * queries the transmitter-filter flag, Modbus address, transmitter ID and metadata, and parses
 * each text reply into a ReceiverSettingsParams. WriteConfiguration sends the clock, metadata and
 * Modbus settings, then "writeconfig". After a one-second pause it runs a full download and
 * compares the result with what was sent. Every command goes through the SerialPort handed to the
 * constructor, and that port is shared with the caller.
 */
using System;
using System.IO.Ports;
using System.Threading;
using LanraRex.Utilities;

namespace LanraRex.ReceiverSettings
{
    public class ReceiverSettings
    {
        /// <summary>
        /// Same SerialPort object the presenter creates, so a PortName set there applies to every
        /// command sent here.
        /// </summary>
        public SerialPort serial;
        public ReceiverSettings(SerialPort s)
        {
            serial = s;
        }
        public ReceiverSettingsParams DownloadConfiguration()
        {
            // The blank line and the two "printrxopparams 0" commands go out before any query, so
            // the replies parsed below are read with that printing switched off.
            SerialCommandLineInterface._TransmitCLICommand("\r\n",serial);
            EnablePrintRxOperatingParams(false);
            EnablePrintRxOperatingParams(false);
            ReceiverSettingsParams r = new ReceiverSettingsParams();
            SerialCommandLineInterface._TransmitCLICommand("\r\n", serial);
            r.istxIDDescriminatorEnabled = GetisTxIDDescriminatorEnabled();
            r.modbusAddress = GetModbusAddress();
            r.txID = GetisTxID();
            GetMetaData(ref r);
            // A download also sets the receiver clock to the PC's local time.
            SetToolTime();
            return r;
        }
        /// <summary>
        /// Returns true only if the freshly read settings equal the sent ones by
        /// ReceiverSettingsParams.Equals; any exception from parsing a reply passes to the caller.
        /// </summary>
        public bool WriteConfiguration(ReceiverSettingsParams operatingParameters)
        {
            bool verified = false;

            SetToolTime();
            SetMetaData(operatingParameters);
            SetModBusAddress(operatingParameters);
            SetTxID(operatingParameters.txID);
            SetisTxIDDecriminatorEnabled(operatingParameters.istxIDDescriminatorEnabled);
            // Settings are sent first and then saved with "writeconfig"; the one-second sleep
            // comes before the read-back.
            SaveConfigurationData();
            Thread.Sleep(1000);
            // The read-back repeats the full download, including setting the clock again.
            ReceiverSettingsParams rparams = DownloadConfiguration();

            
            verified = operatingParameters.Equals(rparams);
            return verified;
            
        }
        public void SaveConfigurationData()
        {
            SerialCommandLineInterface.TransmitCLICommand("writeconfig", serial);
        }
        private void SetisTxIDDecriminatorEnabled(bool istxIDDescriminatorEnabled)
        {
            // Maps the flag to the 0/1 argument, so true becomes "enabletxiddescriminator 1".
            int isDescriminationEnabled = 0;
            if(istxIDDescriminatorEnabled)
            {
                isDescriminationEnabled = 1;
            }
            string command = "enabletxiddescriminator " + isDescriminationEnabled.ToString();
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        private void EnablePrintRxOperatingParams(bool isEnabled)
        {
            int isEnableInt = 0;
            if (isEnabled == true)
            {
                isEnableInt = 1;
            }
            string command = "printrxopparams " + isEnableInt.ToString();
            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }
        private void SetTxID(int txID)
        {
            string command = "settxid " + txID.ToString();
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        private void SetModBusAddress(ReceiverSettingsParams operatingParameters)
        {
            string command = "modbusaddress " + operatingParameters.modbusAddress.ToString();
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        private void SetMetaData(ReceiverSettingsParams operatingParameters)
        {

            SetSerialNumber(operatingParameters.Serialnumber);
            SetProgrammedBy(operatingParameters.ProgrammedBy);
            // The programmed date is always the current PC time, not the ProgrammedDate field of
            // the parameters.
            SetProgramedDate();
        }
        public void SetSerialNumber(string SerialNumber)
        {
            string command = "serialnumber";
            string value = SerialNumber;
            command = command + " " + value;
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        public void SetManufacturingDate(string ManufacturingDate)
        {
            string command = "Manufacturedate";
            string value = ManufacturingDate;
            command = command + " " + value;
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        public void SetProgramedDate()
        {
            string command = "programdate";
            // The "o" round-trip format has a '.' before the fractional seconds, so cutting there
            // keeps date and time to whole seconds and drops the fraction and any offset.
            string currentTime = DateTime.Now.ToString("o");
            int index = currentTime.IndexOf('.');
            string value = currentTime.Substring(0, index);
            command = command + " " + value;
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        public void SetProgrammedBy(string ProgrammedBy)
        {
            string command = "programmedby";
            string value = ProgrammedBy;
            command = command + " " + value;
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }
        public void SetToolTime()
        {
            string currentTime = DateTime.Now.ToString("o");
            int index = currentTime.IndexOf('.');
            string formattedTime = currentTime.Substring(0, index);

            SerialCommandLineInterface._TransmitCLICommand("settime "+formattedTime, serial);
        }
        private void GetMetaData(ref ReceiverSettingsParams operatingParameters)
        {
            string command = "getmetadata";
            // Reply lines are split on '\n' only, so each keeps its trailing '\r', which
            // ParseValueFromArray removes.
            string data = SerialCommandLineInterface.GetData(command, serial);
            string[] values = data.Split('\n');
            operatingParameters.Serialnumber = ParseValueFromArray(values, "Serial Number");
            operatingParameters.ManufacturingDate = ParseValueFromArray(values, "Manufacturing Date");
            operatingParameters.ProgrammedDate = ParseValueFromArray(values, "Programmed Date");
            operatingParameters.ProgrammedBy = ParseValueFromArray(values, "Programmed By");
            operatingParameters.Version = ParseValueFromArray(values, "Version");
        }

        /// <summary>
        /// Sends "settxid" with no argument and reads the ID from the reply.
        /// </summary>
        private int GetisTxID()
        {
            string command = "settxid";
            string data = SerialCommandLineInterface.GetData(command, serial);
            // Splitting on ':', CR and LF with empties removed turns a reply like "TxID: 5\r\n"
            // into ["TxID", " 5"]. int.Parse accepts the leading space and gives 5. Fewer than two
            // pieces or non-numeric text throws.
            string[] values = data.Split(new char[] { ':', (char)0x0D, (char)0x0A }, StringSplitOptions.RemoveEmptyEntries);
            return int.Parse(values[1]);
        }
        private int GetModbusAddress()
        {
            string command = "modbusaddress";
            string data = SerialCommandLineInterface.GetData(command, serial);
            string[] values = data.Split(new char[] { ':', (char)0x0D, (char)0x0A }, StringSplitOptions.RemoveEmptyEntries);
            return int.Parse(values[1]);
        }
        private bool GetisTxIDDescriminatorEnabled()
        {
            string command = "enabletxiddescriminator ";
            string data = SerialCommandLineInterface.GetData(command, serial);
            string[] value = data.Split(new char[] { ':', (char)0x0D, (char)0x0A }, StringSplitOptions.RemoveEmptyEntries);
            // Any nonzero value counts as enabled.
            int val = int.Parse(value[1]);
            if (val == 0)
            {
                return false;
            }
            return true;
        }
        private string ParseValueFromString(string value)
        {
            string[] val = value.Split(':');
            string desiredValue = val[1];
            desiredValue = desiredValue.Replace("\r", "");
            desiredValue = desiredValue.Replace("\n", "");
            desiredValue = desiredValue.Replace(" ", "");
            return desiredValue;
        }
        /// <summary>
        /// Returns the text after the first ':' on the last line containing the mnemonic, with CR
        /// and all spaces removed. For example, "Serial Number: AB 12\r" gives "AB12". If no line
        /// matches, it returns an empty string.
        /// </summary>
        private string ParseValueFromArray(string[] values, string mnemonic)
        {
            int indexOfValue = 0;
            bool found = false;
            string desired = "";
            for(int i = 0;i < values.Length;i++)
            {
                // The loop does not stop at a match, so a later matching line replaces an earlier
                // one.
                if(values[i].Contains(mnemonic))
                {
                    indexOfValue = i;
                    found = true;
                }
            }
            if(found)
            {
                string val = values[indexOfValue];
                int index = val.IndexOf(':');
                string type1 = val.Substring(index + 1);
                type1 = type1.Replace("\r", "");
                type1 = type1.Replace(" ", "");
                desired = type1;
            }
            
            return desired;
        }
    }
}
