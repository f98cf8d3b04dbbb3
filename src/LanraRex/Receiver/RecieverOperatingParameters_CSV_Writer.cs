/*
 * Appends the summary values of each parsed receiver dump, the rows the receiver screen shows in
 * its grid, as one CSV line to a file in the documents folder that LogFileWriter uses.
 */
using System;
using System.IO;

namespace LanraRex.Receiver
{
    public class RecieverOperatingParameters_CSV_Writer
    {
        string filePath;

        public RecieverOperatingParameters_CSV_Writer()
        {
            string directory = new LanraRex.LogDownloader.LogFileWriter().GenerateDirectory();
            filePath = Path.Combine(directory, "ReceiverOperatingParameters_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv");
        }

        public void WriteData(ReceiverOperatingParameters parameters)
        {
            string header = "DateTime,AGCEnabled,FrameDetectionState";
            string row = DateTime.Now.ToString("o") + "," + parameters.isAGCEnabled + "," + parameters.FrameDetectionState.Trim();
            foreach (RecieverDataGridValue value in parameters.RecieverDataGridValues)
            {
                header += "," + value.description.Trim();
                row += "," + value.value;
            }
            lock (this)
            {
                if (!File.Exists(filePath))
                {
                    File.AppendAllText(filePath, header + "\r\n");
                }
                File.AppendAllText(filePath, row + "\r\n");
            }
        }
    }
}
