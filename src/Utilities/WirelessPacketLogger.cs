/*
 * Appends every wireless gauge packet handed to it as one CSV line, stamped with the PC's time, to
 * a file in the same documents folder that LogFileWriter uses. One file is started per logger.
 */
using System;
using System.IO;
using LanraRex.Receiver;

namespace LanraRex.Utilities
{
    public class WirelessPacketLogger
    {
        string filePath;

        public WirelessPacketLogger()
        {
            string directory = new LanraRex.LogDownloader.LogFileWriter().GenerateDirectory();
            filePath = Path.Combine(directory, "WirelessPackets_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv");
        }

        public void WriteWirelessPacket(WirelessGaugePacket packet)
        {
            // The header goes in with the first packet, so an unused logger leaves no file.
            lock (this)
            {
                if (!File.Exists(filePath))
                {
                    File.AppendAllText(filePath, "DateTime,TransmitterID,Pressure[bar],Temperature[C],CRC,CalculatedCRC,CRCError,PacketLockSignal,PacketSignalPower,SignalError[%]\r\n");
                }
                File.AppendAllText(filePath, DateTime.Now.ToString("o") + "," + packet.transmitterID + "," + packet.pressure + "," + packet.temperature + ","
                    + packet.CRC + "," + packet.CalculatedCRC + "," + packet.isCRCError + "," + packet.averagePacketLockSignal + ","
                    + packet.averagePacketSignalPower + "," + packet.RMS_SignalError + "\r\n");
            }
        }
    }
}
