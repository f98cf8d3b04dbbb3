/*
 * Log records: RawLogEntry is one record as the tool stores it (event ID, time and a packed 32-bit
 * payload), LogEntry the decoded event with its named values, and LogValue one decoded value.
 */
using System;
using System.Collections.Generic;

namespace LanraRex.LogDownloader
{
    public class RawLogEntry
    {
        public int logEntryID;
        public DateTime logEntryTime;
        public uint logEntryPayload;
    }

    public class LogEntry
    {
        public DateTime eventDateTime;
        public string EventName = "";
        /// <summary>
        /// Starts empty, because several decoders record only the time and the name.
        /// </summary>
        public LogValue[] logValues = new LogValue[0];

        /// <summary>
        /// The time, the event name, then one "name: value units" cell per value.
        /// </summary>
        public string[] DataGridRow()
        {
            List<string> row = new List<string> { eventDateTime.ToString(), EventName };
            foreach (LogValue logValue in logValues)
            {
                row.Add(logValue.valueName + ": " + logValue.scaledValue.ToString("0.###") + " " + logValue.units);
            }
            return row.ToArray();
        }
    }

    public class LogValue
    {
        public string valueName = "";
        public uint value;
        public double scaledValue;
        public string units = "";
        public double scaleFactor;
        public int bitSize;

        /// <summary>
        /// Engineering units per count when a field of the given bits spans min to max, so that the
        /// largest count gives max: (0, 40, 8) gives 40 / 255.
        /// </summary>
        public double CalculateScaleValue(double min, double max, double bits)
        {
            return (max - min) / (Math.Pow(2, bits) - 1);
        }
    }
}
