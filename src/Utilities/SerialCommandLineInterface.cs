/*
 * Sends text commands to the tool's command-line interpreter and reads its replies. Every command
 * ends in a carriage return. A port is left as it was handed over: one handed over closed is opened
 * for the command and its reply and closed again, so its owner can change its name between
 * commands; one handed over open stays open. TransmitCLICommand only writes and gives the
 * interpreter a short moment; _TransmitCLICommand also waits for the tool to finish and drops what
 * it answered, so a following GetData reads only its own reply.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace LanraRex.Utilities
{
    public static class SerialCommandLineInterface
    {
        /// <summary>
        /// A reply is complete once the tool has been silent this long after its last byte.
        /// </summary>
        const int replyQuietTime_ms = 150;
        /// <summary>
        /// How long GetData waits for the first byte of a reply.
        /// </summary>
        const int replyTimeout_ms = 2000;

        public static void TransmitCLICommand(string command, SerialPort port)
        {
            Exchange(command, port, 0);
        }

        public static void _TransmitCLICommand(string command, SerialPort port)
        {
            Exchange(command, port, replyQuietTime_ms);
        }

        /// <summary>
        /// Sends the command and returns all text the tool answers with; an empty string when it
        /// stays silent.
        /// </summary>
        public static string GetData(string command, SerialPort port)
        {
            return Exchange(command, port, replyTimeout_ms);
        }

        /// <summary>
        /// Writes the command, then reads the reply, or with no reply timeout only waits a short
        /// moment and returns an empty string.
        /// </summary>
        static string Exchange(string command, SerialPort port, int firstByteTimeout_ms)
        {
            bool openedHere = !port.IsOpen;
            if (openedHere)
            {
                port.Open();
            }
            try
            {
                // Stale text from an earlier command or a running stream would be read as the reply.
                port.DiscardInBuffer();
                port.Write(command + "\r");
                if (firstByteTimeout_ms == 0)
                {
                    Thread.Sleep(50);
                    return "";
                }
                return ReadReply(port, firstByteTimeout_ms);
            }
            finally
            {
                if (openedHere)
                {
                    port.Close();
                }
            }
        }

        static string ReadReply(SerialPort port, int firstByteTimeout_ms)
        {
            StringBuilder reply = new StringBuilder();
            DateTime deadline = DateTime.Now.AddMilliseconds(firstByteTimeout_ms);
            DateTime lastByte = DateTime.MinValue;
            while (true)
            {
                if (port.BytesToRead > 0)
                {
                    reply.Append(port.ReadExisting());
                    lastByte = DateTime.Now;
                }
                else if (lastByte != DateTime.MinValue)
                {
                    if ((DateTime.Now - lastByte).TotalMilliseconds > replyQuietTime_ms)
                        break;
                }
                else if (DateTime.Now > deadline)
                {
                    break;
                }
                Thread.Sleep(10);
            }
            return reply.ToString();
        }
    }
}
