/*
 * The receiver settings that ReceiverSettings reads and writes. Two sets are equal when the values
 * an upload writes and the tool keeps unchanged match; ProgrammedDate is left out, because every
 * upload stamps the PC's time into it.
 */
using System;

namespace LanraRex.ReceiverSettings
{
    public class ReceiverSettingsParams : IEquatable<ReceiverSettingsParams>
    {
        public string Serialnumber = "";
        public string ManufacturingDate = "";
        public string ProgrammedDate = "";
        public string ProgrammedBy = "";
        public string Version = "";
        public int modbusAddress;
        public int txID;
        public bool istxIDDescriminatorEnabled;

        public bool Equals(ReceiverSettingsParams other)
        {
            // The tool reports text values without spaces, so the written ones are compared the
            // same way.
            return other != null
                && Serialnumber.Replace(" ", "") == other.Serialnumber.Replace(" ", "")
                && ProgrammedBy.Replace(" ", "") == other.ProgrammedBy.Replace(" ", "")
                && ManufacturingDate == other.ManufacturingDate
                && Version == other.Version
                && modbusAddress == other.modbusAddress
                && txID == other.txID
                && istxIDDescriminatorEnabled == other.istxIDDescriminatorEnabled;
        }
    }
}
