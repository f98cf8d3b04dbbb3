/*
 * Links a receiver screen view to a serial link. The constructor subscribes to the view's control
 * events and the serial data event, fills the chart choice list, shows generated gauge data on
 * chart 1 and creates the two loggers. View actions become serial commands: start and stop, gain
 * steps, AGC and short input. Each received serial string is parsed into operating parameters,
 * which are logged and then pushed to the grid, signal charts, eye diagram, AGC check mark, frame
 * state text and packet displays. The chart choices, the started flag and the last frame state are
 * kept between these calls.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace LanraRex
{
    public class ReceiverScreenPresenter
    {
        /// <summary>
        /// Created in the constructor. Its data event feeds the whole display update path, and the
        /// start button handler is the only caller of StartSerialPort in this class.
        /// </summary>
        SerialComs serial;
        IReceiverScreenView iView;
        Utilities.WirelessPacketLogger packetLogger;
        Receiver.RecieverOperatingParameters_CSV_Writer receiverLogger;

        /// <summary>
        /// Matched exactly against the case labels in UpdateCharts. A string that matches no label
        /// leaves that chart without updates, but the eye diagram still updates.
        /// </summary>
        string chart1_DataSelection = "";
        string chart2_DataSelection = "";
        /// <summary>
        /// A single start button toggles this flag, so the same press either starts reception or
        /// stops it.
        /// </summary>
        bool isReceiverStarted = false;
        /// <summary>
        /// Holds the last reported frame detection state and is sent to the grid with every
        /// message. It stays empty until a message reports a new frame state.
        /// </summary>
        string frameState = "";

        public ReceiverScreenPresenter(IReceiverScreenView _iview)
        {
            iView = _iview;
            serial = new SerialComs();
            
            iView.AGC_CheckMarkStateChangeEvent    += IView_AGC_CheckMarkStateChangeEvent;
            iView.DecreaseGain_ButtonEvent         += IView_DecreaseGain_ButtonEvent;
            iView.FormClosingEvent                 += IView_FormClosingEvent;
            iView.IncreaseGain_ButtonEvent         += IView_IncreaseGain_ButtonEvent;
            iView.SignalChart1_DataSelected        += IView_SignalChart1_DataSelected;
            iView.SignalChart2_DataSelected        += IView_SignalChart2_DataSelected;
            iView.StartButtonPressed               += IView_StartButtonPressed;
            iView.ShortInputCheckMarkChangedEvent += IView_ShortInputCheckMarkChangedEvent;
            serial.SerialDataReceivedEvent += Serial_SerialDataReceivedEvent;

            //Populate Combo Boxes
            string[] chart1_Selections = { "Raw Signal","Scaled Signal", "Lock Signal", "Signal Power",
                "AGC Gain", "Total Gain", "PLL Error", "Signal Error"  };

            // Eight names are offered here. UpdateCharts also handles labels such as "PLL Output
            // Error" and "Qarm Mixer Output", which are reached only if the view returns those
            // strings.
            iView.UpdateSignalChartComboBoxSelections(chart1_Selections);
            // These defaults must be spelled exactly like the switch labels, or the charts will
            // not update until the user makes a choice.
            chart1_DataSelection = "Lock Signal";
            chart2_DataSelection = "Scaled Signal";
            
            //Populate Gauge Data For Trouble Shooting
            Receiver.WirelessGaugeDataModel GaugeData = new Receiver.WirelessGaugeDataModel();
            // Generated data gives chart 1 something to show before any serial data arrives.
            GaugeData.GenerateFakeData();
            var data = GaugeData.GetTimeVsDateTime(Receiver.WirelessGaugeDataTypes.pressure, true);
            iView.UpdateSignalChart1(data);

            //Create The Wireless Packet and Recieve Parameter Logger:
            packetLogger    = new Utilities.WirelessPacketLogger();
            // The receive handler writes through both loggers. The port starts only from the start
            // button, so these exist before any data can be handled.
            receiverLogger  = new Receiver.RecieverOperatingParameters_CSV_Writer();
        }

        /// <summary>
        /// Stops the port without the 2800 ms wait used on form closing and without changing
        /// isReceiverStarted.
        /// </summary>
        public void ShutDownStateMachine()
        {
            serial.StopSerialPort();
        }

        //
        //Communication methods:
        //
        private void IView_ShortInputCheckMarkChangedEvent(object sender, EventArgs e)
        {
            //Transmit Short Input Flag
            bool enableShortInput = iView.GetShortInputCheckMarkState();
            // Sends the current check box state, not a toggle, so the device follows whatever the
            // box now shows.
            serial.ShortInput(enableShortInput);
            
        }

        private void IView_AGC_CheckMarkStateChangeEvent(object sender, EventArgs e)
        {
            //Transmit AGC Enable Flag
            bool enableAGC = iView.GetAGCEnabledCHeckMarkState();
            // Sends the check box state. Incoming data later sets this box from p.isAGCEnabled, so
            // the device's reported state overwrites the user's choice.
            serial.EnableAGC(enableAGC);
            
        }

        /// <summary>
        /// On the first press it selects the port, sends the ADC start command and then starts the
        /// receive thread. On the next press it stops the port.
        /// </summary>
        private void IView_StartButtonPressed(object sender, EventArgs e)
        {
            //Transmit Start-Up Command to Device:
            string comPortChosen = iView.getChosen_COM_Port();

            try
            {
                // An empty name throws. The catch below turns this into a message box. A null name
                // skips the block below and does nothing.
                if (comPortChosen == "")
                    throw new ArgumentException("No Com Port Chosen");


                if (comPortChosen != null)
                {
                        if (isReceiverStarted == false)
                        {
                            //Select COM Port
                            serial.SetComport(comPortChosen);
                            //Transmit ADC Start:
                            serial.TransmitStartADC();
                            
                            //Start Receive Thread:
                            serial.StartSerialPort();
                            // Set only after all three calls return. If any of them throws, the
                            // flag stays false and the next press runs the full start sequence
                            // again.
                            isReceiverStarted = true;
                        }
                        else if (isReceiverStarted == true)
                        {
                            serial.StopSerialPort();
                            isReceiverStarted = false;
                        }
                }
            }
            catch(Exception er)
            {
                // Shows the whole exception text, including the stack trace, rather than just the
                // message.
                MessageBox.Show(er.ToString());
            }
        }

        /// <summary>
        /// Index 1 of the returned selections belongs to chart 2. The charts are cleared first so
        /// old points of another signal kind do not mix with the new series.
        /// </summary>
        private void IView_SignalChart2_DataSelected(object sender, EventArgs e)
        {
            var selections= iView.GetSelectedGraph();
            iView.ClearSignalCharts();

            chart2_DataSelection = selections[1];
        }

        private void IView_SignalChart1_DataSelected(object sender, EventArgs e)
        {
           var selections= iView.GetSelectedGraph();
           iView.ClearSignalCharts();

            // Index 0 of the returned selections belongs to chart 1.
            chart1_DataSelection = selections[0];
        }

        private void IView_IncreaseGain_ButtonEvent(object sender, EventArgs e)
        {
            serial.TransmitIncreaseGain();
        }

        private void IView_FormClosingEvent(object sender, FormClosingEventArgs e)
        {
            serial.StopSerialPort();
            // Blocks the closing thread for 2800 ms after the stop call, before the form finishes
            // closing.
            System.Threading.Thread.Sleep(2800);
        }

        private void IView_DecreaseGain_ButtonEvent(object sender, EventArgs e)
        {
            serial.TransmitDecreaseGain();
        }

        //
        //Event Handlers
        //
        private void Serial_SerialDataReceivedEvent(object sender, SerialDataReceivedEventArgs e)
        {
            // Each event carries one raw string. ReceiverOperatingParameters parses all the fields
            // from it, and the code below only reads them.
            string rxData = e.serialPortData;
           
            // Parameters are logged before any view update, so a failure in the display code below
            // does not stop that message from being logged.
            var p = new ReceiverOperatingParameters(rxData);

            //Save Data
            receiverLogger.WriteData(p);

            //Update the Data GridView
            iView.UpdateDataGridView(p.RecieverDataGridValues.ToArray(),frameState);

            //Update Chart
            UpdateCharts(p);

            //Update AGC
            iView.SetAGCCheckMark(p.isAGCEnabled);

            //Update Frame State:
            if (p.isNewFrameState == true)
            {
                // frameState is assigned only after the grid update above. A new state therefore
                // appears as plain text at once but reaches the grid only with the next message.
                var frameSt = p.FrameDetectionState; 
                // Each line is stamped with the PC's local time of receipt, not a time from the
                // device.
                iView.UpdateStatusUpdateTextBox2(System.DateTime.Now.ToString() +" " + frameSt + "\r\n");
                frameState = p.FrameDetectionState;
            }

            //Update Any Packets Recieved:
            if(p.isNewPacketReceived == true)
            {
                // The packet text is shown even when the CRC check fails, so corrupt packets stay
                // visible in the status box.
                string received = p.packet.FormatPacketToString();
                iView.UpdateStatusUpdateTextBox(received + "\r\n");
                // Labels and trend charts get only packets that passed the CRC check. The logger
                // below writes every packet, including failed ones.
                if (p.packet.isCRCError == false)
                {
                    iView.UpdatePressureTemperatureLabels(p.packet.pressure, p.packet.temperature);
                    iView.UpdatePressureTempeartureCharts(p.packet.pressure, p.packet.temperature);
                }        
                //Save Packet
                packetLogger.WriteWirelessPacket(p.packet);
            }
   
        }

        /// <summary>
        /// Runs two independent switches, one for each chart choice, so both charts may show the
        /// same signal. If a choice matches no label, that chart is skipped. Example: "Signal
        /// Error" on chart 1 and "Raw Signal" on chart 2 plot ErrorVectorMagnitude_percent and
        /// rawSignal.
        /// </summary>
        private void UpdateCharts(ReceiverOperatingParameters rxdata)
        {
            switch (chart1_DataSelection)
            {
                case "Scaled Signal":
                    {
                        iView.UpdateSignalChart1(rxdata.scaledSignal);
                        break;
                    }
                case "Lock Signal":
                    {
                        iView.UpdateSignalChart1(rxdata.LockSignal);
                        break;
                    }
                case "Signal Power":
                    {
                        iView.UpdateSignalChart1(rxdata.PowerSignal);
                        break;
                    }
                case "AGC Gain":
                    {
                        iView.UpdateSignalChart1(rxdata.AGCGain);
                        break;
                    }
                case "Total Gain":
                    {
                        iView.UpdateSignalChart1(rxdata.TotalGain);
                        break;
                    }
                case "PLL Error":
                    {
                        iView.UpdateSignalChart1(rxdata.PLL_Error);
                        break;
                    }

                // This label and the ones below up to "Raw Signal" are absent from the
                // constructor's choice list.
                case "PLL Output Error":
                    {
                        iView.UpdateSignalChart1(rxdata.PLL_OutputError);
                        break;
                    }

               
                case "Qarm Mixer Output":
                    {
                        iView.UpdateSignalChart1(rxdata.QarmMixerOutput);
                        break;
                    }

                case "Iarm Mixer Output":
                    {
                        iView.UpdateSignalChart1(rxdata.IarmMixerOutput);
                        break;
                    }

                case "Iarm Filter Output":
                    {
                        iView.UpdateSignalChart1(rxdata.IarmFilterOutput);
                        break;
                    }

                case "Qarm Filter Output":
                    {
                        iView.UpdateSignalChart1(rxdata.QarmFilterOutput);

                        break;
                    }

                case "Raw Signal":
                    {
                        iView.UpdateSignalChart1(rxdata.rawSignal);
                        break;
                    }
                case "Detection Filter Output":
                    {
                        // The "Detection Filter Output" label plots MatchFilterOutput.
                        iView.UpdateSignalChart1(rxdata.MatchFilterOutput);
                        break;
                    }

                case "Differentiator Output":
                    {
                        iView.UpdateSignalChart1(rxdata.DifferentiatorOutput);
                        break;
                    }

            

                case "TER OutputError":
                    {
                        // The "TER OutputError" label has no space before "Error", and the view
                        // string must match that spelling.
                        iView.UpdateSignalChart1(rxdata.ML_TER_OutputError);
                        break;
                    }

                case "TER Error":
                    {
                        iView.UpdateSignalChart1(rxdata.ML_TER_Error);
                        break;
                    }

                case "Signal Error":
                    {
                        // The "Signal Error" label plots the error vector magnitude as a
                        // percentage.
                        iView.UpdateSignalChart1( rxdata.ErrorVectorMagnitude_percent);
             
                        break;
                    }
            }


            // Same label-to-field mapping as the chart 1 switch. A label added to one switch must
            // also be added here, or the two charts will support different choices.
            switch (chart2_DataSelection)
            {
                case "Scaled Signal":
                    {
                        iView.UpdateSignalChart2(rxdata.scaledSignal);
                        break;
                    }
                case "Lock Signal":
                    {
                        iView.UpdateSignalChart2(rxdata.LockSignal);
                        break;
                    }
                case "Signal Power":
                    {
                        iView.UpdateSignalChart2(rxdata.PowerSignal);
                        break;
                    }
                case "AGC Gain":
                    {
                        iView.UpdateSignalChart2(rxdata.AGCGain);
                        break;
                    }
                case "Total Gain":
                    {
                        iView.UpdateSignalChart2(rxdata.TotalGain);
                        break;
                    }

                case "PLL Error":
                    {
                        iView.UpdateSignalChart2(rxdata.PLL_Error);
                        break;
                    }

                case "PLL Output Error":
                    {
                        iView.UpdateSignalChart2(rxdata.PLL_OutputError);
                        break;
                    }
                case "Qarm Mixer Output":
                    {
                        iView.UpdateSignalChart2(rxdata.QarmMixerOutput);
                        break;
                    }

                case "Iarm Mixer Output":
                    {
                        iView.UpdateSignalChart2(rxdata.IarmMixerOutput);
                        break;
                    }

                case "Iarm Filter Output":
                    {
                        iView.UpdateSignalChart2(rxdata.IarmFilterOutput);
                        break;
                    }

                case "Qarm Filter Output":
                    {
                        iView.UpdateSignalChart2(rxdata.QarmFilterOutput);
                        break;
                    }


                case "Raw Signal":
                    {
                        iView.UpdateSignalChart2(rxdata.rawSignal);
                        break;
                    }
                case "Detection Filter Output":
                    {
                        // As on chart 1, the "Detection Filter Output" label plots
                        // MatchFilterOutput.
                        iView.UpdateSignalChart2(rxdata.MatchFilterOutput);
                        break;
                    }
                    
            

                case "Differentiator Output":
                    {
                        iView.UpdateSignalChart2(rxdata.DifferentiatorOutput);
                        break;
                    }



              
                case "TER OutputError":
                {
                    iView.UpdateSignalChart2(rxdata.ML_TER_OutputError);
                    break;
                }

                case "TER Error":
                    {
                        iView.UpdateSignalChart2(rxdata.ML_TER_Error);
                        break;

                    }
    
                case "Signal Error":
                    {
                        // Plots the same percentage field as the chart 1 "Signal Error" case.
                        iView.UpdateSignalChart2(rxdata.ErrorVectorMagnitude_percent);
                        
                        break;
                    }
            }

            // The eye diagram and the constellation are redrawn for every message, whatever the two chart choices are.
            iView.UpdateEyeDiagramChart(rxdata.EyeDiagram_xPoints,rxdata.EyeDiagram_yPoints); 
            iView.UpdateConstellationChart(rxdata.xConstellationPoints, rxdata.yConstellationPoints);

        }

      

    }
}
