/*
 * Drives the receiver's serial link. Commands go out as text ending in a carriage return, and a
 * dedicated reader thread turns the incoming byte stream into string frames raised through
 * SerialDataReceivedEvent. Command methods write only while the port is open and otherwise drop
 * the request. StartSerialPort and StopSerialPort share the isStopThreadRequest flag with the
 * reader loop, which checks it after every read or read timeout and closes the port itself when it
 * exits. Frames reach subscribers on tasks started through Task.Factory, not on the reader thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace Utilities
{
    /// <summary>
    /// Carries one decoded frame to the handlers of SerialDataReceivedEvent.
    /// </summary>
    public class SerialDataReceivedEventArgs : EventArgs
    {
        public string serialPortData { get; set; }
    }



    public class SerialComs
    {
        private Thread serialPortThread;

        public event EventHandler<SerialDataReceivedEventArgs> SerialDataReceivedEvent;
        /// <summary>
        /// Frame marker: the reader needs this byte twice in a row before it starts collecting
        /// payload.
        /// </summary>
        private byte SerialHeader = 0x26;

        /// <summary>
        /// Ends a frame; it is added to the payload as well, so each frame string ends in a '\0'
        /// character.
        /// </summary>
        byte serialDeliminator = 0x00;

        SerialPort serialPort = new SerialPort();

        /// <summary>
        /// Set from the caller's thread and polled by the reader thread after each read attempt.
        /// </summary>
        bool isStopThreadRequest = false;
        bool isThreadRunning = false;

        LanraRex.Utilities.ReceiverLogger rxLogger;




        public SerialComs()
        {
            // Fixed link settings; SetComport later replaces the port name and opens the port.
            serialPort.BaudRate = 460800;
            serialPort.ReadBufferSize = 16384;
            serialPort.StopBits = StopBits.Two;


            // ReadByte throws a timeout after 2.5 s of silence, and that is when an idle reader
            // notices a stop request.
            serialPort.ReadTimeout = 2500;


            serialPort.PortName = "COM1";

            serialPortThread = new Thread(GetSerialPortData);
            serialPortThread.IsBackground = false;

            rxLogger = new LanraRex.Utilities.ReceiverLogger();

        }

        protected virtual void OnSerialDataRecieved(SerialDataReceivedEventArgs e)
        {
            EventHandler<SerialDataReceivedEventArgs> handler = SerialDataReceivedEvent;
            // The helper null-checks the handler and runs it on a new task, so handlers must
            // marshal to the UI thread themselves.
            handler.RaiseOnDifferentThread(this, e);
        }

        public void SetComport(string comport)
        {
            // Closing first lets the port be switched while it is open; Open throws if the named
            // port is missing or already in use.
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }

            serialPort.PortName = comport;
            serialPort.Open();
        }

        public void SetToolTime()
        {
            string s = DateTime.Now.ToString("o");
            // The round-trip format puts fractional seconds after a dot; cutting there leaves the
            // date and the time to whole seconds, with no offset.
            int indexOfDot = s.IndexOf('.');

            string subString = s.Substring(0, indexOfDot);
            LanraRex.Utilities.SerialCommandLineInterface._TransmitCLICommand("settime " + subString, serialPort);
        }


        public void StartSerialPort()
        {
            // Opens the port here if SetComport has not, so a missing or busy port throws to
            // the caller rather than on the reader thread.
            if (!serialPort.IsOpen)
            {
                serialPort.Open();
            }
            // Clears any earlier stop request and builds a new Thread, because a finished
            // Thread object cannot be started again.
            isStopThreadRequest = false;
            serialPortThread = new Thread(GetSerialPortData);
            // A foreground thread keeps the process alive, so StopSerialPort must be called
            // before the application can exit.
            serialPortThread.IsBackground = false;
            serialPortThread.Start();
        }

        public void StopSerialPort()
        {
            try
            {
                // Requests the stop and waits until the reader has seen it, on its next read or
                // timeout, and closed the port, so a following start cannot run beside it. Join
                // throws, into the empty catch, if the reader was never started.
                isStopThreadRequest = true;
                serialPortThread.Join();
            }
            catch 
            {

            }
        }



        public void TransmitStartADC()
        {
            if (serialPort.IsOpen)
            {
                // The tool clock is set before the parameter dump is switched on.
                SetToolTime();
                serialPort.Write("printrxopparams 1\r");

            }
        }

        public void TransmitStopADC()
        {
            if(serialPort.IsOpen)
            {
                serialPort.Write("printrxopparams 0\r");
            }
        }

        public void TransmitGainChangeRequest(string gain)
        {
            if (serialPort.IsOpen)
            {
                serialPort.Write("adcgain " + gain + "\r");
            }
        }

        public void TransmitIncreaseGain()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Write("adcincreasegain\r");
            }
        }

        public void TransmitDecreaseGain()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Write("adcdecreasegain\r");
            }
        }

        public void ShortInput(bool isInputShorted)
        {
            if (serialPort.IsOpen)
            {
                if(isInputShorted)
                {
                    serialPort.Write("shortinput 1\r");
                }
                else
                {
                    serialPort.Write("shortinput 0\r");

                }
            }
        }

        public void EnableAGC(bool agcEnabled)
        {
            if(serialPort.IsOpen)
            {
                if(agcEnabled)
                {
                    serialPort.Write("agcenable 1\r");

                }else
                {
                    serialPort.Write("agcenable 0\r");

                }
            }
        }

        private void GetSerialPortData()
        {
            
            byte d=0x00;
            List<byte> databytes = new List<byte>();

            string packetString = "";



            // StartSerialPort opened the port before starting this thread; this opens it again
            // only if it has been closed since.
            if (!serialPort.IsOpen)
            {
                serialPort.Open();
            }

            while (true)
            {

                // Hunt phase: bytes are discarded until a header byte arrives; a timeout just
                // retries unless a stop was requested.
                while (d != SerialHeader)
                {
                    try
                    {
                        d = checked((byte)serialPort.ReadByte());
                    }catch (Exception readError)
                    {
                        // A read that fails for any reason but a timeout (the port was closed or
                        // the device is gone) ends the reader as a stop request does. The casts
                        // are checked because ReadByte gives -1 once the port has hung up, and
                        // that overflow is such a failure.
                        if (isStopThreadRequest || !(readError is TimeoutException)) // stop thread request from closing the window
                        {
                            serialPort.Close();
                            return;
                        }
                        continue;

                    }


                    if (isStopThreadRequest) // stop thread request from closing the window
                    {
                        serialPort.Close();
                        return;
                    }
                }



                try
                {
                    // The byte after a header must be a second header; otherwise the loop goes
                    // back to hunting, and a timeout here retries this same read.
                    d = checked((byte)serialPort.ReadByte());

                }
                catch (Exception readError)
                {
                    if (isStopThreadRequest || !(readError is TimeoutException)) // stop thread request from closing the window
                    {
                        serialPort.Close();
                        return;
                    }
                    continue;
                }


                if (d == SerialHeader)
                {

                    // Collects bytes up to and including the zero delimiter; a timeout mid-frame
                    // keeps the bytes gathered so far and resumes reading.
                    while (d != serialDeliminator)
                    {

                        try
                        {
                            d = checked((byte)serialPort.ReadByte());

                        }
                        catch (Exception readError)
                        {
                            if (isStopThreadRequest || !(readError is TimeoutException)) // stop thread request from closing the window
                            {
                                serialPort.Close();
                                return;
                            }
                            continue;

                        }


                        if (isStopThreadRequest) // stop thread request from closing the window
                        {
                            serialPort.Close();
                            return;
                        }


                        databytes.Add(d);
                    }

                    // The frame is decoded as UTF-8 and raised, and the buffer is cleared only
                    // after the event has been queued.
                    packetString = Encoding.UTF8.GetString(databytes.ToArray(), 0, databytes.Count);

                    // Each frame gets its own args object, because handlers run on other tasks and
                    // may read it after the next frame has arrived.
                    var serialPortDataArgs = new SerialDataReceivedEventArgs();
                    serialPortDataArgs.serialPortData = packetString;
                    OnSerialDataRecieved(serialPortDataArgs);

                    databytes.Clear();




                }

            }
      
            
        }


    }
}
