/*
 * Builds CSV text from parsed log entries and writes it to a .csv file in a BelnoVex\EventLogs
 * folder under the user's documents folder. WriteEventLogFile writes one line per entry, with each
 * value as a name and value pair in sequence. WriteCSVEventLog first scans all entries to build
 * one shared column header, then puts each value under its matching column. Both build the whole
 * file as one string in memory before writing it, and both get the folder from GenerateDirectory,
 * which creates it on first use. The file name joins the given gauge name with the current local
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;


namespace LanraRex.LogDownloader
{
    public class LogFileWriter
    {
        /// <summary>
        /// Writes the event log file to the folder BelnoVex\EventLogs in the users documents folder
        /// </summary>
        /// <param name="fileName"> name of the gauge which was downloaded</param>
        /// <param name="logEntries"> Entries to be printed</param>
        /// <param name="fileHeader"> Optional file header string</param>
        public void WriteEventLogFile(string fileName , LogEntry[] logEntries, string fileHeader = "")
        {
            String eventLogFileToWrite = "";

            // DateTime.Now.ToString() follows the current culture and can contain ':' and '/',
            // which Windows does not allow in file names. The two replacements turn a time like
            // 3:04:05 into 3_04_05 and turn slashes into hyphens.
            string filename = fileName + " EventLog_" + DateTime.Now.ToString();
            filename = filename.Replace(":", "_");
            filename = filename.Replace("/", "-");

            string columnHeaders = "Event Index,DateTime,EventName,ValueName1,Value1,ValueName2,Value2,ValueName3,Value3,ValueName4,Value4\r\n";
            int entryCount = 0;

            string fileDescription = "Log Dump: " + DateTime.Now.ToString() + "\r\n" + fileHeader + "\r\n" + columnHeaders;
            eventLogFileToWrite = fileDescription;

            foreach (LogEntry entry in logEntries)
            {


                 eventLogFileToWrite += entryCount.ToString() + "," + entry.eventDateTime.ToString() + "," + entry.EventName + ",";
                 entryCount++;

                 // Each value adds two fields, its name and its number, so an entry with two
                 // values adds four fields after the event name. An entry with no values ends
                 // right after the name.
                 if (entry.logValues.Length != 0)
                 {
                    foreach ( LogValue logValItems in entry.logValues)
                    {
                        // The format "00.###" pads to at least two integer digits and keeps at
                        // most three decimals, rounding the rest: 5.5 becomes 05.5 and 123.4567
                        // becomes 123.457.
                        eventLogFileToWrite += logValItems.valueName + "," + logValItems.scaledValue.ToString("00.###") + ",";
                    }
                 }

                 eventLogFileToWrite += "\r\n";
           
            }

            string dallavioLogDirectory = this.GenerateDirectory();

                // GenerateDirectory returns a path that ends in a backslash, so the file name is
                // appended directly. The ".csv" extension is added when the file is opened, and
                // FileMode.Create replaces a file of the same name.
                dallavioLogDirectory  = dallavioLogDirectory + filename;

                StreamWriter eventWriter = new StreamWriter(File.Open(dallavioLogDirectory + ".csv", FileMode.Create));
  
                eventWriter.Write(eventLogFileToWrite);
                eventWriter.Close();


        }
        /// <summary>
        /// Writes the event log file to the folder BelnoVex\EventLogs in the users documents folder
        /// </summary>
        /// <param name="fileName"> name of the gauge which was downloaded</param>
        /// <param name="logEntries"> Entries to be printed</param>
        /// <param name="fileHeader"> Optional file header string</param>
        public void WriteCSVEventLog(string fileName , LogEntry[] logEntries, string fileHeader = "", string tooltime = "")
        {
            String eventLogFileToWrite = "";

            string filename = fileName + " EventLog_CSV" + DateTime.Now.ToString();
            filename = filename.Replace(":", "_");
            filename = filename.Replace("/", "-");

            string dallavioLogDirectory = this.GenerateDirectory();

            dallavioLogDirectory = dallavioLogDirectory + filename;
            StreamWriter eventWriter = new StreamWriter(File.Open(dallavioLogDirectory + ".csv", FileMode.Create));

            // The header is built from every entry before any row is built, because each row
            // places its values by matching them against these column names.
            CSVRow csvHeader = this.GenerateCSVRowHeader(logEntries);
            
            CSVRow[] csvRows = this.GenerateCSVRows(csvHeader, logEntries);
            
            eventLogFileToWrite = fileHeader + "\r\n\r\n";
            // The last header name is empty (see GenerateCSVRowHeader), so this header line ends
            // with two commas.
            foreach (string item in csvHeader.rowName)
            {
                eventLogFileToWrite += item + ",";
            }
            eventLogFileToWrite += "\n";
            string eventLogFileData = "";

            foreach (CSVRow item in csvRows)
            {
                foreach (string val in item.rawValue)
                {
                    eventLogFileData += val + ",";
                }

                eventLogFileData += "\n";
            }

            eventLogFileToWrite += eventLogFileData;

            // The tool time line goes after the last row only when tooltime is not empty; the
            // default empty string leaves it out.
            if (tooltime != "")
            {
                eventLogFileToWrite += "Current Tool Time  =  " + tooltime;
            }
            eventWriter.Write(eventLogFileToWrite);
            eventWriter.Close();

        }

        /// <summary>
        /// Builds one row per entry, sized to the header so that every row has the same number of
        /// columns. Each value goes into the header column of the same name. Columns 0 and 1 are
        /// then set to the entry time and name, also for an entry with no values.
        /// </summary>
        private CSVRow[] GenerateCSVRows(CSVRow header, LogEntry[] entries)
        {
            List<CSVRow> rows = new List<CSVRow> ();
            foreach (LogEntry entry in entries)
            {
                string[] values = new string [header.rowName.Length];
                CSVRow rowItem = new CSVRow();

                if (entry.logValues.Length != 0)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = "";
                    }
                    foreach (LogValue logValue in entry.logValues )
                    {
                        for (int i = 0; i < header.rowName.Length; i++)
                        {
                            if (header.rowName[i] == logValue.valueName)
                            {
                                values[i] = logValue.scaledValue.ToString("00.###"); // For all values apart from Date Time and Event Name

                            }
                        }
                    }
                }

                values[0] = entry.eventDateTime.ToString();
                values[1] = entry.EventName;

                rowItem.rawValue = values;
                rows.Add(rowItem);

            }

            return rows.ToArray();
        }

        /// <summary>
        /// Starts with DateTime and EventName, then appends each value name the first time it is
        /// seen, in entry order. The duplicate check compares the name with each column name.
        /// Example: entries carrying Pressure and Temperature, then vBatTx and
        /// vBatIdle, give "DateTime,EventName,Pressure,Temperature,vBatTx,vBatIdle,". Because of
        /// the trailing comma, Split returns seven names and the last one is empty.
        /// </summary>
        private CSVRow GenerateCSVRowHeader(LogEntry[] logEntries)
        {
            CSVRow csvHeader = new CSVRow();
            string headers = "DateTime,EventName,";
            foreach (LogEntry entry in logEntries)
            {
                if (entry.logValues.Length != 0)
                {
                    foreach (LogValue logValue in entry.logValues)
                    {
                        if ( headers.Split(',').Contains(logValue.valueName) == false)
                        {
                            headers = headers + logValue.valueName + ",";
                        }
                    }
                }
                
            }
            csvHeader.rowName = headers.Split(new char[] { ',' });
            return csvHeader;
        }
       
        /// <summary>
        /// Gets the Personal special folder, which is the user's documents folder. It then makes
        /// sure BelnoVex\EventLogs\ exists below it, since CreateDirectory also creates any missing
        /// parent folder, and returns that path with its trailing backslash.
        /// </summary>
        public string GenerateDirectory()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string eventLogDirectory = Path.Combine(path, @"BelnoVex\EventLogs\");
            if (!System.IO.Directory.Exists(eventLogDirectory))
            {
                System.IO.Directory.CreateDirectory(eventLogDirectory);
            }
            return eventLogDirectory;
        }

        /// <summary>
        /// Holds either the column names in rowName, for the header, or the cell texts in rawValue,
        /// for a data row. In this class each instance fills only one of the two arrays.
        /// </summary>
        public class CSVRow
        {
            public string[] rowName;
            public string[] rawValue;
        }

    }
}
