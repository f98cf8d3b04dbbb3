/*
 * Reads a tool's event log over its command line. "logparams" reports where the log lies and how
 * much room is left, "readlog N" returns entry N as "N: id<TAB>time<TAB>payload", and "resetlogs"
 * empties the log. The port is handed in through the serial field before the first command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading.Tasks;
using LanraRex.Utilities;

namespace LanraRex.LogDownloader
{
    public class LogParameters
    {
        public int LogStartAddress;
        public int LogEndAddress;
        public int LogEntrySize;
        public int LogEntriesRemaining;
    }

    public class LogDumper
    {
        public SerialPort serial;
        public LogParameters logParameters = new LogParameters();

        public LogDumper(SerialPort serial)
        {
            this.serial = serial;
        }

        public void GetLogParameters()
        {
            string[] lines = SerialCommandLineInterface.GetData("logparams", serial).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            logParameters.LogStartAddress = ParseValue(lines, "LogStartAddress");
            logParameters.LogEndAddress = ParseValue(lines, "LogEndAddress");
            logParameters.LogEntrySize = ParseValue(lines, "LogEntrySize");
            logParameters.LogEntriesRemaining = ParseValue(lines, "LogEntriesRemaining");
        }

        /// <summary>
        /// Reads every entry that GetLogParameters counted, one command each, reporting the share
        /// done. A reply that is not the asked entry throws.
        /// </summary>
        public async Task<RawLogEntry[]> DownLoadLogs(IProgress<string> statusUpdate, IProgress<double> progressUpdate)
        {
            await global::Utilities.TaskHelper.SwitchToThreadPool();
            GetLogParameters();
            int count = (logParameters.LogEndAddress - logParameters.LogStartAddress) / logParameters.LogEntrySize;
            statusUpdate.Report("Downloading " + count + " Log Entries");
            List<RawLogEntry> entries = new List<RawLogEntry>();
            for (int i = 0; i < count; i++)
            {
                string reply = SerialCommandLineInterface.GetData("readlog " + i, serial).Trim();
                string[] fields = reply.Substring(reply.IndexOf(':') + 1).Trim().Split('\t');
                if (!reply.StartsWith(i + ":") || fields.Length != 3)
                {
                    throw new FormatException("Log entry " + i + " not read: " + reply);
                }
                entries.Add(new RawLogEntry
                {
                    logEntryID = int.Parse(fields[0]),
                    logEntryTime = DateTime.ParseExact(fields[1], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                    logEntryPayload = uint.Parse(fields[2], NumberStyles.HexNumber)
                });
                progressUpdate.Report((i + 1) / (double)count);
            }
            return entries.ToArray();
        }

        public void ResetLogs()
        {
            SerialCommandLineInterface._TransmitCLICommand("resetlogs", serial);
        }

        static int ParseValue(string[] lines, string label)
        {
            foreach (string line in lines)
            {
                if (line.Contains(label))
                {
                    return int.Parse(line.Substring(line.IndexOf(':') + 1));
                }
            }
            throw new FormatException(label + " not reported");
        }
    }
}
