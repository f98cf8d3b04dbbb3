/*
 * The identity a tool reports to "getmetadata": one "label: value" line per item.
 */
using System;
using System.IO.Ports;
using LanraRex.Utilities;

namespace LanraRex.LogDownloader
{
    public class ToolMetaData
    {
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public string ToolName { get; set; }
        public string ManufacturingDate { get; set; }

        public ToolMetaData(SerialPort serial)
        {
            string[] lines = SerialCommandLineInterface.GetData("getmetadata", serial).Split('\n');
            ToolName = ParseValue(lines, "Tool Name");
            SerialNumber = ParseValue(lines, "Serial Number");
            Version = ParseValue(lines, "Version");
            ManufacturingDate = ParseValue(lines, "Manufacturing Date");
        }

        /// <summary>
        /// Text after the first colon of the line holding the label, trimmed; empty when no line
        /// holds it.
        /// </summary>
        static string ParseValue(string[] lines, string label)
        {
            foreach (string line in lines)
            {
                if (line.Contains(label))
                {
                    return line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            return "";
        }
    }
}
