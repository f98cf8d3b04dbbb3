/*
 * Sends text commands to the tool's command-line interpreter and reads its replies. Every command
 * ends in a carriage return. The port is opened here when a caller hands it over closed, and it is
 * left open for the next command. TransmitCLICommand only writes and gives the interpreter a short
 * moment; _TransmitCLICommand also waits for the tool to finish and drops what it answered, so a
 * following GetData reads only its own reply.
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
            Write(command, port);
            Thread.Sleep(50);
        }

        public static void _TransmitCLICommand(string command, SerialPort port)
        {
            Write(command, port);
            ReadReply(port, replyQuietTime_ms);
        }

        /// <summary>
        /// Sends the command and returns all text the tool answers with; an empty string when it
        /// stays silent.
        /// </summary>
        public static string GetData(string command, SerialPort port)
        {
            Write(command, port);
            return ReadReply(port, replyTimeout_ms);
        }

        static void Write(string command, SerialPort port)
        {
            if (!port.IsOpen)
            {
                port.Open();
            }
            // Stale text from an earlier command or a running stream would be read as the reply.
            port.DiscardInBuffer();
            port.Write(command + "\r");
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
