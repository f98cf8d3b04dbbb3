/*
 * One pressure/temperature packet from a wireless gauge as the receiver reports it in an operating
 * parameter dump, with the receiver's signal figures for that packet and its CRC check.
 */
namespace LanraRex.Receiver
{
    public class WirelessGaugePacket
    {
        public int transmitterID;
        /// <summary>
        /// In bar and degrees Celsius once ReceiverOperatingParameters has scaled them.
        /// </summary>
        public double pressure;
        public double temperature;
        public int CRC;
        public double CalculatedCRC;
        public bool isCRCError;
        public double averagePacketLockSignal;
        public double averagePacketSignalPower;
        public double RMS_SignalError;

        public string FormatPacketToString()
        {
            return "TxID: " + transmitterID + " Pressure: " + pressure.ToString("0.###") + " bar Temperature: " + temperature.ToString("0.##")
                + " C CRC: " + CRC + (isCRCError ? " CRC ERROR (calculated " + CalculatedCRC + ")" : " OK")
                + " Lock: " + averagePacketLockSignal + " Power: " + averagePacketSignalPower + " Signal Error: " + RMS_SignalError.ToString("0.##") + " %";
        }
    }
}
