/*
 * Connects the settings screen to a transmitter on a serial port. The constructor sets up the
 * port, creates the settings and battery-estimator objects, subscribes to the screen's events and
 * fills its drop-down lists. Connecting downloads the device configuration, shows it on the
 * screen, and only then enables upload and sensor reading. Uploading reads the screen back into
 * the same settings object and writes it asynchronously with progress reporting. Schedules move
 * between the device's count/period entries and the screen's up to four rate strings with hour
 * durations through the conversion helpers, which rely on PressureSchedule's seconds conversions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using Utilities;
using System.Diagnostics;
using LanraRex.SettingScreen.TransmissionSchedule;

namespace LanraRex.SettingScreen
{
    /// <summary>
    /// Holds one SerialPort and one TransmitterSettings built around it, so every handler talks to
    /// the device through the same port object.
    /// </summary>
    public class TransmitterSettingPresenter
    {
        ITransmitterSettingsScreen iview;
        TransmitterSettings txSettings;

        private BatteryEstimator batteryEstimator;

        /// <summary>
        /// Each string is split on spaces by FormaGUIDataIntoPressureSchedule: word 1 is the number
        /// and word 2 the unit. For example, "every 4 Hours" becomes 4 * 3600 = 14400 seconds.
        /// </summary>
        string[] rateValues = { "every 3 Minutes", "every 5 Minutes", "every 10 Minutes", "every 30 Minutes", "every 1 Hours", "every 4 Hours", "every 6 Hours",
                            "every 8 Hours", "every 10 Hours", "every 12 Hours", "every 24 Hours"};
        SerialPort serial = new SerialPort();
        /// <summary>
        /// Parsed back by FormatGUIDataIntoDeltaPressureSampleRate_Seconds. For example, "every 15
        /// Minutes" becomes 15 * 60 = 900 seconds.
        /// </summary>
        string[] deltaPressureSampleRates = { "every 5 Minutes", "every 15 Minutes", "every 30 Minutes", "every 1 Hours", "every 2 Hours", "every 4 Hours", "every 6 Hours",
                            "every 8 Hours"};



        /// <summary>
        /// Upload and conversion stay disabled here; only a successful connect enables them, so
        /// neither can run before a configuration has been downloaded.
        /// </summary>
        public TransmitterSettingPresenter(ITransmitterSettingsScreen _iview)
        {
            this.iview = _iview;
            serial.StopBits = StopBits.Two;
            serial.BaudRate = 115200;
            txSettings = new TransmitterSettings(serial);
            // Built once with fixed arguments and reused for every estimate, both after connect
            // and on each schedule edit.
            batteryEstimator = new BatteryEstimator(51000, 10.0, 148, 0.44);
            //wire events from view
            iview.ConnectButtonEvent += Iview_ConnectButtonEvent;
            iview.isMinimumPressureThresholdEnabledEvent += Iview_isMinimumPressureThresholdEnabledEvent;
            iview.UploadConfigurationEvent += Iview_UploadConfigurationEvent;
            iview.StartPressureTemperatureConversion += Iview_StartPressureTemperatureConversion;
            iview.BatteryLifeEstimationUpdate += Iview_BatteryLifeEstimationUpdate;
            iview.isDeltaPressureModeEnabled += Iview_isDeltaPressureModeEnabled;
            //disable control on populate
            iview.SetUploadConfigurationButtonEnabled(false);        //disable upload configuration
            iview.SetTransmissionScheduleRates(rateValues);          //populate combo box
            iview.Set_PressureConversionEnabled(false);              //disable pressure conversion button

            iview.SetDeltaPressureSampleRates(deltaPressureSampleRates);//populate combo box
        }

        #region GUI Events
        /// <summary>
        /// If GetCOMPort throws, comPort stays empty, so the Contains("COM") test skips the
        /// download after the prompt. Any failure during the download shows the exception's stack
        /// trace.
        /// </summary>
        private void Iview_ConnectButtonEvent(object sender, EventArgs e)
        {
         
            string comPort= "";
            // Clearing first means a failed download leaves no values from a previously connected
            // device on the screen.
            iview.ClearFields();

            try
            {
                comPort = iview.GetCOMPort();				
            }
            catch (Exception)
            {
                iview.ShowMessageBox("Select COM Port");
            }
            try
            {
                
                if (comPort.Contains("COM"))
                {
                    serial.PortName = comPort;
                    // The port name changes on every connect, so the port is handed to the
                    // settings object again and its stop bits are set again before the download.
                    txSettings.serial = serial;
                    txSettings.serial.StopBits = StopBits.Two;

                    // Must finish before any property below is read, because every field shown on
                    // the screen comes from this download.
                    txSettings.DownloadConfiguration();
                    iview.SetMetaData(txSettings.SerialNumber, txSettings.ManufacturingSerialNumber, txSettings.ManufacturingDate, txSettings.Version,
                                            txSettings.ProgrammedBy, txSettings.ProgrammedDate);
                    // The "00.###" format pads to two integer digits and rounds to three decimals.
                    // For example, 5.25 shows as "05.25" and 12.3456 as "12.346".
                    iview.SetTransmissionParameters(txSettings.TransmitterID.ToString(), txSettings.isMinimumPressureTurnOnModeEnabled,
                        txSettings.MinimumTurnOnPressure.ToString("00.###"),
                        txSettings.MaxCurrent.ToString("00.###"),
                        txSettings.MaxPower.ToString("00.###"));
                    iview.SetDeltapressureNegativeThreshold(txSettings.deltaPressure_NegativeThreshold_BAR);
                    iview.SetDeltaPressurePositiveThreshold(txSettings.deltaPressure_PositiveThreshold_BAR);

                    iview.SetisDeltaPressureModeEnabled(txSettings.isDeltaPressureModeEnabled);
                    // Seconds become the drop-down text. For example, 300 becomes "every 5
                    // Minutes".
                    iview.SetDeltaPressureSampleRate(FormatDeltaPressureSampleRate_Seconds_IntoGUIData(txSettings.deltaPressureSampleRate_seconds));
                    if (txSettings.isDeltaPressureModeEnabled)
                    {
                        iview.isDeltaPressureControlsEnabeld(true);
                    } else
                    {
                        iview.isDeltaPressureControlsEnabeld(false);
                    }

                        if (txSettings.isMinimumPressureTurnOnModeEnabled)
                    {
                        iview.SetMinimumPressureThresholdTextBoxEnabled(true);
                    }
                    else
                    {
                        iview.SetMinimumPressureThresholdTextBoxEnabled(false);
                    }
                    // The conversion fills duration_seconds and rate_seconds on each schedule
                    // entry. ToArray copies only the list, so these are the same objects held in
                    // AcquisitionSchedule.
                    iview.SetTransmissionScheduleGUIData(ConvertTransmissionScheduleToGuiFormat(txSettings.AcquisitionSchedule.ToArray()));                                    
                    double daysEstimate = batteryEstimator.GetEstimatedDaysBatteryLife(txSettings.AcquisitionSchedule.ToArray());
                    // "N2" gives two decimals with group separators. For example, 1234.567 shows
                    // as "1,234.57" under an en-US culture.
                    iview.UpdateBatteryEstimateRemaining(daysEstimate.ToString("N2"));
                    // Reached only if every step above succeeded; any exception jumps to the catch
                    // with both buttons still in their previous state.
                    iview.SetUploadConfigurationButtonEnabled(true);
                    iview.Set_PressureConversionEnabled(true);
                }
            }
            catch (Exception ex)
            {
                iview.ShowMessageBox(ex.StackTrace);
            }
        }

        /// <summary>
        /// Both buttons are disabled so no upload can use the serial port during a conversion.
        /// A failed read shows its message, and the buttons are re-enabled either way.
        /// </summary>
        private  async void Iview_StartPressureTemperatureConversion(object sender, EventArgs e)
        {
            iview.Set_PressureConversionEnabled(false);
            iview.SetUploadConfigurationButtonEnabled(false);
            try
            {
                // Awaited before any serial work so the disabled buttons can repaint. The blocking
                // calls and sleeps below run after this await.
                await TaskHelper.SwitchToThreadPool();//yield control to allow gui update before continuing
                txSettings.StartPressureSensorConversion();
                iview.UpdateProgressBar(0.25);
                // Together the two sleeps give a fixed 2.5 s between starting the conversion and
                // reading the results, with the progress bar moving 0.25, 0.5, 0.75 and then 1.0.
                System.Threading.Thread.Sleep(1000);
                iview.UpdateProgressBar(0.5);
                System.Threading.Thread.Sleep(1500);
                iview.UpdateProgressBar(0.75);


                // Pressure is read before temperature. Both come after the wait, and neither is
                // shown unless both reads succeed.
                double pressure = txSettings.GetPressureSensorReading();
                double temperature = txSettings.GetTemperatureSensorReading();
                iview.UpdateProgressBar(1.0);
                iview.SetPressureTemperatureReadings(pressure, temperature);
            }
            catch (Exception ex)
            {
                iview.ShowMessageBox(ex.Message);
            }
            iview.Set_PressureConversionEnabled(true);
            iview.SetUploadConfigurationButtonEnabled(true);
        }




        /// <summary>
        /// The screen is copied into txSettings field by field and then written in one step.
        /// </summary>
        private async void Iview_UploadConfigurationEvent(object sender, EventArgs e)
        {
            try
            {
                txSettings.SerialNumber = iview.GetSerialNumber();
                txSettings.ProgrammedBy = iview.GetProgrammedBy();
                // If the ID text is not an integer, int.Parse throws here, before the button is
                // disabled, so the catch shows the message and leaves the button enabled.
                txSettings.TransmitterID = int.Parse(iview.GetTransmitterID());
                txSettings.isMinimumPressureTurnOnModeEnabled = iview.GetisMinimumPressureThresholdEnabled();
                txSettings.MinimumTurnOnPressure = iview.GetMinimumPressureTurnOnThreshold();
                iview.SetUploadConfigurationButtonEnabled(false);
                // The list is emptied and then refilled with the 16 entries built from the screen.
                // If the conversion throws in between, the list stays empty until the next upload,
                // and the catch enables the button again so the user can correct and retry.
                txSettings.AcquisitionSchedule.Clear();

                TransmissionScheduleGUIData guiData = iview.GetTransmissionScheduleGUIData();
                txSettings.AcquisitionSchedule.AddRange(ConvertGUIFormatTransmissionScheduleToPressureSchedule(guiData));

                txSettings.deltaPressure_NegativeThreshold_BAR = iview.GetDeltaPressureNegativeThreshold();
                txSettings.deltaPressure_PositiveThreshold_BAR = iview.GetDeltaPressurePositiveThreshold();
                // For example, "every 2 Hours" becomes 7200 seconds.
                txSettings.deltaPressureSampleRate_seconds = FormatGUIDataIntoDeltaPressureSampleRate_Seconds(iview.GetDeltaPressureSampleRate());
                txSettings.isDeltaPressureModeEnabled = iview.GetisDeltaPressureModeEnabled();

               // Progress<T> posts each report to the synchronization context captured when it is
               // created, so the bar is updated through this handler's context. Status text
               // reports are discarded.
               var progressBarHandler = new Progress<double>(p => {iview.UpdateProgressBar(p); });
                var statusBarHandler = new Progress<string>(p => {  });
                bool isWriteOk = await txSettings.WriteConfiguration(statusBarHandler, progressBarHandler);
                
                // After a successful write the button stays disabled, so the same configuration is
                // not sent again until the next connect. After a failure it is re-enabled so the
                // user can retry.
                if (isWriteOk)
                {
                    iview.ShowMessageBox("Configuration Write Sucessful");
                    iview.SetUploadConfigurationButtonEnabled(false);
                }
                else
                {
                    iview.ShowMessageBox("Configuration Write Failed. Please Try Again");
                    iview.SetUploadConfigurationButtonEnabled(true);
                }


            }
            catch (Exception ex)
            {
                iview.ShowMessageBox(ex.Message);
                iview.SetUploadConfigurationButtonEnabled(true);
            }
        }




        /// <summary>
        /// Recomputes the estimate from the schedule currently on the screen. Any conversion or
        /// parse failure is swallowed, so the last estimate stays on display.
        /// </summary>
        private void Iview_BatteryLifeEstimationUpdate(object sender, EventArgs e)
        {
            TransmissionScheduleGUIData guiData = iview.GetTransmissionScheduleGUIData();
            try
            {
                PressureSchedule[] sch = ConvertGUIFormatTransmissionScheduleToPressureSchedule(guiData);
                double daysEstimation = batteryEstimator.GetEstimatedDaysBatteryLife(sch);
                iview.UpdateBatteryEstimateRemaining(daysEstimation.ToString("N2"));
            }
            catch
            { }    
        }

        /// <summary>
        /// Enables the text box when the option is checked and disables it when it is unchecked.
        /// </summary>
        private void Iview_isMinimumPressureThresholdEnabledEvent(object sender, EventArgs e)
        {
            iview.SetMinimumPressureThresholdTextBoxEnabled(iview.GetisMinimumPressureThresholdEnabled());
        }

        private void Iview_isDeltaPressureModeEnabled(object sender, EventArgs e)
        {
            iview.isDeltaPressureControlsEnabeld(iview.GetisDeltaPressureModeEnabled());
        }

        
        #endregion
        #region Data Reformatting   

        /// <summary>
        /// Builds 16 entries and fills entries 0 to 3 from the screen's stages. The last enabled
        /// stage gets counts 0xffff. For example, rate 1 "every 10 Minutes" for 24 h with only rate
        /// 2 "every 1 Hours" enabled gives entry 0 period 300, counts 144, and entry 1 period 1800,
        /// counts 0xffff.
        /// </summary>
        PressureSchedule[] ConvertGUIFormatTransmissionScheduleToPressureSchedule(TransmissionScheduleGUIData guiData)
        {
            List<PressureSchedule> schedArray = new List<PressureSchedule>();   //empty 16 packet schedule
            for (int i = 0; i < 16; i++)
            {
                // Unused entries start at period 0, which the final loop relies on to clear stray
                // 0xffff marks.
                schedArray.Add(new PressureSchedule { counts = 0, period = 0 });//initialized to lowrate and durations
            }

            //fill in used packele schedule
            schedArray[0] = FormaGUIDataIntoPressureSchedule(guiData.rate1, guiData.rate1DurationHours);     //rate 1
            // A disabled stage marks the entry before it as the last one. With rates 2 to 4 all
            // disabled, entries 0, 1 and 2 each get 0xffff, and the loop below then zeroes entries
            // 1 and 2 because their period is 0.
            if (guiData.rate2Enabled)
            {
                schedArray[1] = FormaGUIDataIntoPressureSchedule(guiData.rate2, guiData.rate2DurationHours);
            }
            else
            { schedArray[0].counts = 0xffff; }

            if (guiData.rate3Enabled)
            {
                schedArray[2] = FormaGUIDataIntoPressureSchedule(guiData.rate3, guiData.rate3DurationHours);
            }
            else { schedArray[1].counts = 0xffff; }
            if (guiData.rate4Enabled)
            {
                schedArray[3] = FormaGUIDataIntoPressureSchedule(guiData.rate4, guiData.rate3DurationHours);
                schedArray[3].counts = 0xffff;
            }
            else { schedArray[2].counts = 0xffff; }
            // Any entry with period 0 ends up with counts 0, so a 0xffff mark survives only on a
            // filled stage.
            foreach (var schedule in schedArray)
            {//if any elements are 0 period encountered, then the rest must be 0 for efficiency
                if (schedule.period == 0)
                { schedule.counts = 0; };
            }

            return schedArray.ToArray();
        }

        /// <summary>
        /// A stage k+1 is shown only when entries 1 to k all have counts above 0. A stage's
        /// duration is filled only when a following stage exists, so the last stage shows a rate
        /// but no duration.
        /// </summary>
        TransmissionScheduleGUIData ConvertTransmissionScheduleToGuiFormat(PressureSchedule[] schdule)
        {
            TransmissionScheduleGUIData guiData = new TransmissionScheduleGUIData();
            foreach (var schedEntry in schdule)
            {
                // This changes the caller's schedule objects in place, setting their seconds
                // fields from counts and period.
                schedEntry.ConvertCountPeriodToDuration_Rate();
            }
            // For example, entry period 300 gives rate 600 s, shown as "every 10 Minutes", which
            // matches an item in rateValues.
            guiData.rate1 = "every " + FormatTransmissionRateDisplayString(schdule[0].rate_seconds);
            if (schdule[1].counts > 0)
            {
                // Fractional hours are kept here. For example, 5400 s shows as "1.5", but upload
                // truncates it back to 1 hour.
                guiData.rate1DurationHours = (schdule[0].duration_seconds / 3600.0).ToString();
                // Integer division: durations above 65535 whole hours are shown as "65535".
                if (schdule[0].duration_seconds / 3600 > 0xffff)
                {
                    guiData.rate1DurationHours = "65535";
                }
                guiData.rate2 = "every " + FormatTransmissionRateDisplayString(schdule[1].rate_seconds);
                guiData.rate2Enabled = true;
            }
            if (schdule[2].counts > 0 && schdule[1].counts > 0)
            {
                guiData.rate2DurationHours = (schdule[1].duration_seconds / 3600.0).ToString();
                if (schdule[1].duration_seconds / 3600 > 0xffff)
                {
                    guiData.rate2DurationHours = "65535";
                }
                guiData.rate3 = "every " + FormatTransmissionRateDisplayString(schdule[2].rate_seconds);
                guiData.rate3Enabled = true;
            }
            if (schdule[3].counts > 0 && schdule[2].counts > 0 && schdule[1].counts > 0)
            {
                guiData.rate3DurationHours = (schdule[2].duration_seconds / 3600.0).ToString();
                if (schdule[2].duration_seconds / 3600 > 0xffff)
                {
                    guiData.rate3DurationHours = "65535";
                }
                guiData.rate4 = "every " + FormatTransmissionRateDisplayString(schdule[3].rate_seconds);
                guiData.rate4Enabled = true;
            }

            return guiData;

        }


        /// <summary>
        /// Picks the largest unit that fits and truncates the value. For example, 45 becomes "every
        /// 45 Seconds", 7200 becomes "every 2 Hours", and 90 becomes "every 1 Minutes".
        /// </summary>
        private string FormatDeltaPressureSampleRate_Seconds_IntoGUIData(int rate_seconds)
        {
            string retVal = "";
            if (rate_seconds < 60)
            {
                retVal = rate_seconds.ToString() + " Seconds";
            }
            else if (rate_seconds < 3600)
            {
                retVal = (rate_seconds / 60).ToString() + " Minutes";
            }
            else
            {
                retVal = (rate_seconds / 3600).ToString() + " Hours";
            }
            return ("every " + retVal);

        }
        /// <summary>
        /// Reads the number from word 1 and the unit from word 2. Any unit other than Minutes or
        /// Hours gives a multiplier of 0 and a result of 0.
        /// </summary>
        private int FormatGUIDataIntoDeltaPressureSampleRate_Seconds(string rate)
        {
            int retVal = 0;
            string[] wholeData = rate.Split(' ');
            int value = int.Parse(wholeData[1]);
            int multiplyer = 0;
            if (wholeData[2].Contains("Minutes"))
            {
                multiplyer = 60;
            }
            else if (wholeData[2].Contains("Hours"))
            {
                multiplyer = 60 * 60;
            }
            retVal = value * multiplyer;

            return retVal;
        }


        /// <summary>
        /// For example, "every 30 Minutes" with "12" gives rate 1800 s and duration 43200 s, which
        /// convert to period 900 and counts 24.
        /// </summary>
        PressureSchedule FormaGUIDataIntoPressureSchedule(string rate, string duration)
        {
            int retVal = 0;
            PressureSchedule sch = new PressureSchedule();
            if (rate.Contains("Fastest"))
            {
                // A rate containing "Fastest" uses a fixed 140 s rate, and its duration must parse
                // as a whole number of hours.
                int wake_rate = 35 * 4;
                int fast_wake_rate_hours = int.Parse(duration);
                int fast_wake_rate_seconds = fast_wake_rate_hours * 3600;
                sch.duration_seconds = fast_wake_rate_seconds;
                sch.rate_seconds = wake_rate;
            }
            else
            {
                string[] rateData = rate.Split(' ');
                int rate_value = int.Parse(rateData[1]);
                int multiplyer = 0;
                if (rateData[2].Contains("Minutes"))
                {
                    multiplyer = 60;
                }
                else if (rateData[2].Contains("Hours"))
                {
                    multiplyer = 3600;
                }
                retVal = rate_value * multiplyer;
                sch.rate_seconds = retVal;

                if (duration != "")
                {
                    // Fractional hours are truncated. For example, "1.5" becomes 1 hour, or 3600
                    // s.
                    int duration_hours = (int)double.Parse(duration);
                    int duration_seconds = duration_hours * 3600;
                    sch.duration_seconds = duration_seconds;
                }
                else
                {
                    sch.counts = 0xffff;
                }
            }
            sch.ConvertRateDurationToCountPeriod();
            return sch;
        }

        /// <summary>
        /// Truncates to the largest fitting unit. For example, 5400 gives "1 Hours", which matches
        /// no list item.
        /// </summary>
        string FormatTransmissionRateDisplayString(int rate_Seconds)
        {
            if (rate_Seconds < 60)
            {
                return rate_Seconds.ToString() + " Seconds";
            }
            else if (rate_Seconds < 3600)
            {
                return (rate_Seconds / 60).ToString() + " Minutes";
            }
            else
            { return (rate_Seconds / 3600).ToString() + " Hours"; }

        }


        /// <summary>
        /// returns string[] {"duration", "rate"} as mins. will include hr if rate above 60m
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        string[] ConvertTransmissionScheduleIntoRow(PressureSchedule p)
        {
            // For example, duration 5400 s is 90 min and gives "1 hr", and rate 600 s gives
            // "10min".
            List<string> retVal = new List<string>();
            //convert duration
            int min = p.duration_seconds / 60;
            if (min < 60)
            {
                retVal.Add(min.ToString() + "min");
            }
            else
            {
                retVal.Add((min / 60) + " hr");
            }
            //convert rate
            if (p.rate_seconds < 60)
            {
                retVal.Add((p.rate_seconds).ToString() + "sec");
            }
            else if (p.rate_seconds < 3600)
            {
                retVal.Add((p.rate_seconds / 60).ToString() + "min");
            }
            else
            {
                retVal.Add((p.rate_seconds / 3600).ToString() + "hr");
            }
            return retVal.ToArray();
        }



        #endregion
    }

    /// <summary>
    /// The period is counted in 2-second units and counts is the number of periods in the stage.
    /// For example, period 300 with counts 144 is a 600 s rate for 86400 s.
    /// </summary>
    public class PressureSchedule
    {
        public void ConvertCountPeriodToDuration_Rate()
        {
            // With WakeRate at 0, the rate is exactly period * 2.
            int WakeRate = 0;           //one to one rate to wake ratio
            int Rate = (this.period * 2);//convert to seconds
            this.duration_seconds = this.counts * Rate;
            this.rate_seconds = WakeRate + Rate;
        }
        /// <summary>
        /// Integer division drops remainders, and rate_seconds must be nonzero or the counts
        /// division throws. For example, rate 601 gives period 300, and duration 5000 at rate 600
        /// gives 8 counts, or 4800 s.
        /// </summary>
        public void ConvertRateDurationToCountPeriod()
        {
            int WakeRate = 0;           //one to one rate to wake ratio
            int PeriodOnly = rate_seconds - WakeRate;
            //need to be on the 1 to 1 rate/wake relationship
            //calcualte counts. getting an integer could simplify duration reasonably
            this.period = PeriodOnly / 2;   //period counts half of a second. so convert to seconds
            this.counts = (this.duration_seconds / this.rate_seconds);
        }

        public int period = 0;
        public int counts = 0;
        public int duration_seconds = 0;
        public int rate_seconds = 0;
    }

    /// <summary>
    /// A snapshot of a TransmitterSettings object, so two configurations can be compared field by
    /// field and printed side by side.
    /// </summary>
    public class TrasmitterOperatingParameters : IEquatable<TrasmitterOperatingParameters>
    {
        public PressureSchedule[] AcquisitionSchedule { get; set; }

        public string SerialNumber { get; set; }
       
        public string ManufacturingDate { get; set; }
      
        public string ProgrammedDate { get; set; }
        
        public string ProgrammedBy { get; set; }
    
        public string Version { get; set; }
      
        public int TransmitterID { get; set; }
      
        public double MinimumTurnOnPressure { get; set; }
        public int minimumTurnOnPressure_lsb { get; set; }
    
        public bool isMinimumPressureTurnOnModeEnabled { get; set; }
     
        public double MaxCurrent { get; set; }
      
        public double MaxPower { get; set; }
     
        public bool isTxTestmodeEnabled { get; set; }

        /// <summary>
        /// These defaults and the log fields are not set by the constructor and are not compared by
        /// Equals.
        /// </summary>
        public double PressureSensorMax_bar = 200;
        public double PressureSensorMin_bar = 0.0;
        public int currentAcquisitionPeriodCount = 0;
        public int currentAcquistionScheduleIndex = 0;
        public int LogStartAddress = 0;
        public int LogEndAddress = 0;
        public int logEntrySize = 0;
        public int logspaceRemaining = 0;
        //delta Pressure
        public bool isDeltaPressureModeEnabled = false;
        public int deltaPressureSampleRate_0_5Hz = 0;
        public int deltaPressure_NegativeThreshold_LSB = 0;
        public int deltaPressure_PositiveThreshold_LSB = 0;

        /// <summary>
        /// ToArray copies the list, but the PressureSchedule objects are shared. Later changes to
        /// entries in the settings therefore also appear in this snapshot.
        /// </summary>
        public TrasmitterOperatingParameters(TransmitterSettings s)
        {
            AcquisitionSchedule = s.AcquisitionSchedule.ToArray();
            SerialNumber = s.SerialNumber;
            ManufacturingDate = s.ManufacturingDate;
            ProgrammedDate = s.ProgrammedDate;
            ProgrammedBy = s.ProgrammedBy;
            Version = s.Version;
            TransmitterID = s.TransmitterID;
            MinimumTurnOnPressure = s.MinimumTurnOnPressure;
            isMinimumPressureTurnOnModeEnabled = s.isMinimumPressureTurnOnModeEnabled;
            MaxCurrent = s.MaxCurrent;
            MaxPower = s.MaxPower;
            isTxTestmodeEnabled = s.isTxTestmodeEnabled; ;
            currentAcquisitionPeriodCount = s.currentAcquisitionPeriodCount;
            currentAcquistionScheduleIndex = s.currentAcquistionScheduleIndex;
            minimumTurnOnPressure_lsb = s.minPressureThreshold_LSB;
            isDeltaPressureModeEnabled = s.isDeltaPressureModeEnabled;
            deltaPressureSampleRate_0_5Hz = s.deltaPressureSampleRate_0_5Hz;
            deltaPressure_NegativeThreshold_LSB = s.deltaPressure_NegativeThreshold_LSB;
            deltaPressure_PositiveThreshold_LSB = s.deltaPressure_PositiveThreshold_LSB;
        }

        /// <summary>
        /// Compares the identity strings, the ID, the values stored as LSB counts, the mode flags,
        /// the indexes and the first 16 schedule entries. The double pressure, current and power
        /// values and the test-mode flag are left out, and other must not be null.
        /// </summary>
        public bool Equals(TrasmitterOperatingParameters other)
        {
            //use all parameters in the memory
            if(this.SerialNumber != other.SerialNumber)
            {
                return false;
            }
            if(this.ManufacturingDate != other.ManufacturingDate)
            {
                return false;
            }
            if (this.ProgrammedBy != other.ProgrammedBy)
            {
                return false;
            }
            if (this.ProgrammedDate != other.ProgrammedDate)
            {
                return false;
            }
            if(this.Version != other.Version)
            {
                return false;
            }
            if(this.TransmitterID != other.TransmitterID)
            {
                return false;
            }
            if(this.minimumTurnOnPressure_lsb != other.minimumTurnOnPressure_lsb)
            {
                return false;
            }
            if (this.isMinimumPressureTurnOnModeEnabled != other.isMinimumPressureTurnOnModeEnabled)
            {
                return false;
            }
            if (this.currentAcquisitionPeriodCount != other.currentAcquisitionPeriodCount)
            {
                return false;
            }
            if (this.currentAcquistionScheduleIndex != other.currentAcquistionScheduleIndex)
            {
                return false;
            }
            if (this.deltaPressure_PositiveThreshold_LSB != other.deltaPressure_PositiveThreshold_LSB)
            {
                return false;
            }
            if(this.deltaPressure_NegativeThreshold_LSB != other.deltaPressure_NegativeThreshold_LSB)
            {
                return false;
            }
            if(this.deltaPressureSampleRate_0_5Hz != other.deltaPressureSampleRate_0_5Hz)
            {
                return false;
            }
            if (this.isDeltaPressureModeEnabled != other.isDeltaPressureModeEnabled)
            {
                return false;
            }
            // Both schedules need at least 16 entries. Only counts and period are compared, not
            // the derived seconds fields.
            for (int i = 0; i < 16; i++)
            {
                if (this.AcquisitionSchedule[i].counts != other.AcquisitionSchedule[i].counts)
                    return false;
                if (this.AcquisitionSchedule[i].period != other.AcquisitionSchedule[i].period)
                    return false;
            }
            return true;   
        }

        /// <summary>
        /// Writes one tab-separated "this, other" line for each scalar field that Equals checks, in
        /// the same order. The schedule is not printed, and the string fields must not be null
        /// because ToString is called on them.
        /// </summary>
        public string PrintParamters(TrasmitterOperatingParameters other)
        {
            string retVal = "";
            retVal = retVal + this.SerialNumber.ToString() + "\t" + other.SerialNumber.ToString() + "\r\n";
            retVal = retVal + this.ManufacturingDate.ToString() + "\t" + other.ManufacturingDate.ToString() + "\r\n";
            retVal = retVal + this.ProgrammedBy.ToString() + "\t" + other.ProgrammedBy.ToString() + "\r\n";
            retVal = retVal + this.ProgrammedDate.ToString() + "\t" + other.ProgrammedDate.ToString() + "\r\n";
            retVal = retVal + this.Version.ToString() + "\t" + other.Version.ToString() + "\r\n";
            retVal = retVal + this.TransmitterID.ToString() + "\t" + other.TransmitterID.ToString() + "\r\n";
            retVal = retVal + this.minimumTurnOnPressure_lsb.ToString() + "\t" + other.minimumTurnOnPressure_lsb.ToString() + "\r\n";
            retVal = retVal + this.isMinimumPressureTurnOnModeEnabled.ToString() + "\t" + other.isMinimumPressureTurnOnModeEnabled.ToString() + "\r\n";
            retVal = retVal + this.currentAcquisitionPeriodCount.ToString() + "\t" + other.currentAcquisitionPeriodCount.ToString() + "\r\n";
            retVal = retVal + this.currentAcquistionScheduleIndex.ToString() + "\t" + other.currentAcquistionScheduleIndex.ToString() + "\r\n";
            retVal = retVal + this.deltaPressure_PositiveThreshold_LSB.ToString() + "\t" + other.deltaPressure_PositiveThreshold_LSB.ToString() + "\r\n";
            retVal = retVal + this.deltaPressure_NegativeThreshold_LSB.ToString() + "\t" + other.deltaPressure_NegativeThreshold_LSB.ToString() + "\r\n";
            retVal = retVal + this.deltaPressureSampleRate_0_5Hz.ToString() + "\t" + other.deltaPressureSampleRate_0_5Hz.ToString() + "\r\n";
            retVal = retVal + this.isDeltaPressureModeEnabled.ToString() + "\t" + other.isDeltaPressureModeEnabled.ToString() + "\r\n";

            return retVal;
        }
    }
}
