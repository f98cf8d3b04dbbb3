/*
 * Keeps a transmitter's configuration in memory and moves it over a serial command line. Each Get
 * method sends one text command, parses the reply with the parsers at the end of the class and
 * converts raw counts to engineering units. Each Set method converts the value back and sends a
 * command with the value appended. DownloadConfiguration stops wireless transmission and then runs
 * the getters in a fixed order. WriteConfiguration runs the setters, takes a
 * TrasmitterOperatingParameters from this object and compares it with a fresh download. All
 * commands go through the one SerialPort, and the setters send whatever the public properties and
 * fields hold, so these must be filled first, by a download, by the caller or by the constructor's
 * default schedule.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanraRex.Utilities;

namespace LanraRex.SettingScreen
{
    /// <summary>
    /// Holds each setting both as an engineering value (bar, seconds) and as the raw count the tool
    /// exchanges; the scaling helpers near the end convert between the two.
    /// </summary>
    public class TransmitterSettings
    {
        /// <summary>
        /// Every command is sent on this port. It is set only in the constructor and never opened
        /// or closed here, but the async WriteConfiguration changes its StopBits.
        /// </summary>
        public SerialPort serial;

        /// <summary>
        /// Needs at least 16 entries, because SetAcquisitionSchedule indexes 0 to 15 and a shorter
        /// list throws ArgumentOutOfRangeException; the constructor and both downloads leave
        /// exactly 16.
        /// </summary>
        public List<PressureSchedule> AcquisitionSchedule { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturingDate { get; set; }
        public string ManufacturingSerialNumber { get; set; }
        public string ProgrammedDate { get; set; }
        public string ProgrammedBy { get; set; }
        public string Version { get; set; }
        public DateTime ToolTime { get; set; }
        public string ToolTime_string { get; set; }
        public int TransmitterID { get; set; }

        public double MinimumTurnOnPressure { get; set; }
        public bool isMinimumPressureTurnOnModeEnabled { get; set; }
        public double MaxCurrent { get; set; }
        public double MaxPower { get; set; }

        public double Pressure { get; set; }
        public double Temperature { get; set; }
        public bool isTxTestmodeEnabled { get; set; }

        /// <summary>
        /// Span of the pressure sensor. Every pressure and delta-pressure scaling divides by Max
        /// minus Min, so the two values must differ.
        /// </summary>
        public double PressureSensorMax_bar = 200; //200 bar
        public double PressureSensorMin_bar = 0; //0 bar

        //state variables //
        public int currentAcquisitionPeriodCount = 0;
        public int currentAcquistionScheduleIndex = 0;
        public int LogStartAddress = 0;
        public int LogEndAddress = 0;
        public int logEntrySize = 0;
        /// <summary>
        /// Raw count of the turn-on threshold as last read by GetMinimumTurnOnPressure_bar; the
        /// write path computes its own count from MinimumTurnOnPressure.
        /// </summary>
        public int minPressureThreshold_LSB { get; set; }
        public int logspaceRemaining = 0;
        public bool isDeltaPressureModeEnabled = false;

        //variables for delta pressure trigger mode //


        public int deltaPressureSampleRate_0_5Hz = 0;
        /// <summary>
        /// Entered in seconds; SetDeltaPressureModeParams halves it with integer division into
        /// deltaPressureSampleRate_0_5Hz and GetDeltaPressureModeParams doubles it back, so 7 goes
        /// out as 3 and returns as 6.
        /// </summary>
        public int deltaPressureSampleRate_seconds = 0;

        /// <summary>
        /// Raw delta thresholds, scaled without the 16384 offset used for absolute pressure; see
        /// ScaleDeltaPressureToInt.
        /// </summary>
        public int deltaPressure_NegativeThreshold_LSB = 0;
        public int deltaPressure_PositiveThreshold_LSB = 0;

        public double deltaPressure_NegativeThreshold_BAR = 0;
        public double deltaPressure_PositiveThreshold_BAR = 0;
        //////////////




        public TransmitterSettings(SerialPort s)
        {
            serial = s;
            AcquisitionSchedule = new List<PressureSchedule>();
            // Gives the list 16 entries so that a write can run before any download.
            SetDefaultPressureSchedule();
        }

        /// <summary>
        /// Reads the configuration into this object's properties and returns a
        /// TrasmitterOperatingParameters built from them. MaxCurrent and MaxPower are not read on
        /// this path, so they keep whatever values the object already holds.
        /// </summary>
        public TrasmitterOperatingParameters DownloadConfiguration()
        {
            SerialCommandLineInterface.TransmitCLICommand(" \r\n", serial); //send carriage return before to make sure interpreter and uart is ready
            SerialCommandLineInterface._TransmitCLICommand("\r\n", serial); //there has to be a delay from started wireless gauge and sending new command
            System.Threading.Thread.Sleep(500);
            // Transmission is stopped before any read, and the one-second pause follows it before
            // the first getter parses a reply.
            StopWirelessGaugeTransmission();
            System.Threading.Thread.Sleep(1000);
            SerialCommandLineInterface.TransmitCLICommand(" \r\n", serial); //send carriage return before to make sure interpreter and uart is ready

            GetMetaData();
            // int.Parse throws FormatException when the reply has no number in the expected place,
            // which ends the whole download.
            TransmitterID = int.Parse(GetTransmitterID());
            isTxTestmodeEnabled = GetisTxTestmode();
            isMinimumPressureTurnOnModeEnabled = GetisMinimumPressureTurnOnEnabled();
            MaxCurrent = GetMaxCurrent();
            MaxPower = GetMaxPower();
            MinimumTurnOnPressure = GetMinimumTurnOnPressure_bar();

            // The list is cleared and refilled rather than replaced, so any other reference to the
            // same list sees the downloaded entries.
            AcquisitionSchedule.Clear();
            AcquisitionSchedule.AddRange(GetAcquisitionScedule());
            System.Threading.Thread.Sleep(500);
            // Fills currentAcquisitionPeriodCount and currentAcquistionScheduleIndex from the
            // acqcounters reply.
            GetCurrentAcquisitionCounters();
            SerialCommandLineInterface.TransmitCLICommand(" \r\n", serial); //send carriage return before to make sure interpreter and uart is ready
            System.Threading.Thread.Sleep(500);
            // Writes the PC clock to the tool in the middle of a download, so every read-back,
            // including the one used to verify a write, also sets the tool time.
            SetToolTime();
            // Delta-pressure settings are read last, so the verification after the async write
            // also covers the values it sent.
            GetDeltaPressureModeParams();
            var txparams = new TrasmitterOperatingParameters(this);

            return txparams;
        }

        /// <summary>
        /// Does the same download with status and progress reports. It also reads MaxCurrent,
        /// MaxPower and the tool time text, but it does not read the delta-pressure settings or set
        /// the tool clock.
        /// </summary>
        public async Task<TrasmitterOperatingParameters> DownloadConfiguration(IProgress<string> statusUpdate, IProgress<double> progressUpdate)
        {
            // Everything after this await, including the blocking sleeps and serial reads,
            // continues wherever SwitchToThreadPool resumes it.
            await global::Utilities.TaskHelper.SwitchToThreadPool();
            SerialCommandLineInterface.TransmitCLICommand(" \r\n", serial); //send carriage return before to make sure interpreter and uart is ready
            System.Threading.Thread.Sleep(500);
            // The stop command goes out twice in a row, with no pause before GetMetaData, unlike
            // the synchronous download.
            StopWirelessGaugeTransmission();
            StopWirelessGaugeTransmission();

            statusUpdate.Report("Downloading MetaData");
            // Progress stays at 0 through the reads and jumps to 1 only once the parameters are
            // built.
            progressUpdate.Report(0);
            GetMetaData();

            statusUpdate.Report("Downloading Transmitter ID");
            TransmitterID = int.Parse(GetTransmitterID());

            statusUpdate.Report("Downloading Transmitter Parameters");

            isTxTestmodeEnabled = GetisTxTestmode();
            isMinimumPressureTurnOnModeEnabled = GetisMinimumPressureTurnOnEnabled();

            progressUpdate.Report(0);

            MaxCurrent = GetMaxCurrent();
            MaxPower = GetMaxPower();
            MinimumTurnOnPressure = GetMinimumTurnOnPressure_bar();

            ToolTime_string = GetToolTime();

            AcquisitionSchedule.Clear();
            statusUpdate.Report("Downloading Acquisition Schedule");
            progressUpdate.Report(0);
            AcquisitionSchedule.AddRange(GetAcquisitionScedule());

            GetCurrentAcquisitionCounters();
            var txparams = new TrasmitterOperatingParameters(this);
            progressUpdate.Report(1);
            return txparams;
        }


        /// <summary>
        /// Sends every setting held in this object, then returns true only if a fresh download
        /// equals the values it wrote. This path neither sends writeconfig nor restarts
        /// transmission, and it does not send the delta-pressure settings.
        /// </summary>
        public bool WriteConfiguration()
        {
            bool isConfigurationVerified = false;

            SetToolTime();
            SetSerialNumber();
            SetProgramedDate();
            SetProgrammedBy();

            SetTransmitterID(TransmitterID);
            SetisMinimumPressureTurnonEnabled();
            SetMinimumPressureTurnOnThreshold();

            SetMaxCurrent();
            SetPower();

            SetTxTestMode(isTxTestmodeEnabled);

            SetAcquisitionSchedule();

            //verify the data was written correctly by downloading it back//
            var paramsWritten = new TrasmitterOperatingParameters(this);
            // paramsWritten is built from this object just before DownloadConfiguration overwrites
            // the same properties with the tool's replies, so these two steps must stay in this
            // order.
            var paramsReadBack = DownloadConfiguration();
            isConfigurationVerified = paramsReadBack.Equals(paramsWritten);

            return isConfigurationVerified;
        }
        /// <summary>
        /// Writes the metadata, ID, turn-on settings, schedule and delta-pressure settings, then
        /// checks them with the synchronous download. On success it resets the acquisition
        /// counters, sends writeconfig and restarts transmission. MaxCurrent, MaxPower and test
        /// mode are not sent on this path.
        /// </summary>
        public async Task<bool> WriteConfiguration(IProgress<string> statusUpdate, IProgress<double> progressUpdate)
        {
            await global::Utilities.TaskHelper.SwitchToThreadPool();

            // Every later command on the shared port uses two stop bits; the setting is not
            // restored afterwards.
            serial.StopBits = StopBits.Two;
            bool isConfigurationVerified = false;

            statusUpdate.Report("Setting Tool Time");
            SetToolTime();
            statusUpdate.Report("Writing MetaData");
            progressUpdate.Report(0.8);
            SetSerialNumber();
            SetProgramedDate();
            SetProgrammedBy();
            progressUpdate.Report(0.9640000000000001);

            statusUpdate.Report("Writing Tool Parameters");
            SetTransmitterID(TransmitterID);
            SetisMinimumPressureTurnonEnabled();
            SetMinimumPressureTurnOnThreshold();
            progressUpdate.Report(0.3187250996015936);
            statusUpdate.Report("Writing Acquisition Schedule");
            SetAcquisitionSchedule();
            progressUpdate.Report(0.6374501992031872);
            // Halves the sample rate and converts both thresholds before sending, so the delta
            // fields are recomputed here from their second and bar values.
            SetDeltaPressureModeParams();

            //verify the data was written correctly by downloading it back//
            var paramsWritten = new TrasmitterOperatingParameters(this);
            statusUpdate.Report("Verifiying Correct Data Written to Tool");
            var paramsReadBack = DownloadConfiguration();
            isConfigurationVerified = paramsReadBack.Equals(paramsWritten);
            // Only a verified configuration gets the counter reset, writeconfig and
            // wirelessgaugestart, each one second apart. On failure none of the three is sent, so
            // transmission stays stopped.
            if (isConfigurationVerified)
            {
                statusUpdate.Report("Configuration Upload Sucsess");
                SerialCommandLineInterface.TransmitCLICommand("\r\n", serial);
                System.Threading.Thread.Sleep(1000);
                SerialCommandLineInterface._TransmitCLICommand("\r\nacquisitioncounterreset", serial);
                System.Threading.Thread.Sleep(1000);
                SerialCommandLineInterface._TransmitCLICommand("\r\nwriteconfig\r\n", serial);

                System.Threading.Thread.Sleep(1000);
                SerialCommandLineInterface._TransmitCLICommand("\r\nwirelessgaugestart \r\n", serial);
            }
            else
            {
                statusUpdate.Report("Configuration Upload Failed");
            }

            progressUpdate.Report(1);

            if (!isConfigurationVerified)
            {
                // After the final progress report, shows the text PrintParamters builds from the
                // read-back and written sets.
                MessageBox.Show(paramsReadBack.PrintParamters(paramsWritten));
            }

            return isConfigurationVerified;
        }


        //Download and Upload Parameters Below//

        public void SetToolTime()
        {
            // The round-trip format gives local time with a seven-digit fraction after the '.',
            // followed by the UTC offset. Cutting at the '.' sends whole seconds with neither
            // fraction nor offset, so the tool receives the PC's local wall-clock time.
            string timenow = DateTime.Now.ToString("o");

            int index = timenow.IndexOf('.');
            string it = timenow.Substring(0, index);
            Console.WriteLine(it);

            SerialCommandLineInterface._TransmitCLICommand("settime " + it + "\r\n", serial);
        }

        public string GetToolTime()
        {
            string command = "gettime";
            // The reply is returned unparsed and only ever goes into ToolTime_string; the ToolTime
            // property is not set anywhere in this class.
            var value = SerialCommandLineInterface.GetData(command, serial);
            return value;
        }

        /// <summary>
        /// Splits the reply into lines and fills each property from the line containing its label;
        /// a missing label leaves an empty string rather than throwing. ManufacturingSerialNumber
        /// is not touched, and the return value is always empty.
        /// </summary>
        public string GetMetaData()
        {
            string command = "getmetadata";
            var value = SerialCommandLineInterface.GetData(command, serial);

            string[] meta = value.Split('\n');
            SerialNumber = ParseValueFromArray(meta, "Serial Number");
            ManufacturingDate = ParseValueFromArray(meta, "Manufacturing Date");
            ProgrammedDate = ParseValueFromArray(meta, "Programmed Date");
            ProgrammedBy = ParseValueFromArray(meta, "Programmed By");
            Version = ParseValueFromArray(meta, "Version");

            return "";
        }

        public void SetSerialNumber()
        {
            string command = "serialnumber";

            string p1 = SerialNumber;
            // The value is appended unquoted after one space, so a serial number containing spaces
            // goes out as several words.
            command = command + " " + p1 + "\r\n";

            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }

        public void SetManufacturingDate()
        {
            string command = "Manufacturedate";

            string p1 = ManufacturingDate;


            command = command + " " + p1;

            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }

        public void SetProgramedDate()
        {

            string command = "programdate ";

            string ts = DateTime.Now.ToString("o");
            // ProgrammedDate ends up as the trimmed timestamp that is sent, so after a write it
            // holds the PC's value, not one read from the tool.
            ProgrammedDate = ts;
            int index = ts.IndexOf('.');
            string time = ts.Substring(0, index);


            command = command + " " + time + "\r\n";
            ProgrammedDate = time;

            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }

        public void SetProgrammedBy()
        {

            string command = "programmedby";

            string name = ProgrammedBy;

            command = command + " " + name;

            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }

        public void SaveConfigurationData()
        {

            string command = "writeconfig";

            SerialCommandLineInterface.TransmitCLICommand(command, serial);

        }

        public string GetTransmitterID()
        {
            string command = "txid";
            var value = SerialCommandLineInterface.GetData(command, serial);


            // Splitting on colon, CR and LF with empty pieces removed makes index 1 the text after
            // the first colon; a reply with fewer than two pieces throws IndexOutOfRangeException.
            string[] results = value.Split(new char[] { ':', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);



            return results[1];
        }

        public void SetTransmitterID(int txID)
        {

            string command = "txid";



            string p1 = txID.ToString();

            command = command + " " + p1;

            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }

        public bool GetisMinimumPressureTurnOnEnabled()
        {
            bool returnref = false;

            string command = "ispressureturnon";

            var value = SerialCommandLineInterface.GetData(command, serial);

            value = ParseValueFromString(value);
            // Only a reply value of exactly 1 counts as enabled; 0 or any other number gives
            // false, and non-numeric text throws.
            if (int.Parse(value) == 1)
            {
                returnref = true;
            }

            return returnref;
        }

        public double GetMinimumTurnOnPressure_bar()
        {

            string command = "minturnonpressure";

            var value = SerialCommandLineInterface.GetData(command, serial);

            string[] results = value.Split(new char[] { ':', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);



            // The raw count is kept in minPressureThreshold_LSB before it is converted, so both
            // forms stay available after a download.
            int val = int.Parse(results[1]);
            minPressureThreshold_LSB = val;
            return ScalePressureToDouble(val);
        }

        public void SetisMinimumPressureTurnonEnabled()
        {

            string command = "ispressureturnon";
            int fval = 0;
            // The flag goes out as 1 or 0, the same encoding GetisMinimumPressureTurnOnEnabled
            // reads back.
            if (isMinimumPressureTurnOnModeEnabled)
            {

                fval = 1;
            }

            command = command + " " + fval.ToString();

            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }

        public void SetMinimumPressureTurnOnThreshold()
        {

            string command = "minturnonpressure";


            // 100 bar becomes 32768 and 0 bar becomes 16384. Values outside the sensor span are
            // not clamped, so they give counts outside 16384 to 49152.
            int val = ScalePressureToInt(MinimumTurnOnPressure);
            minPressureThreshold_LSB = val;

            command = command + " " + val.ToString();

            SerialCommandLineInterface._TransmitCLICommand(command, serial);
        }

        public void SetMaxCurrent()
        {
            string command = "maxcurrent";
            // 8.0 becomes 8.0 / 16.67 * 32768 = 15725.5, which is truncated to 15725.
            int val = ScaleMaxCurrentToLSB(MaxCurrent);
            command = command + " " + val.ToString();
            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }

        public void SetPower()
        {
            string command = "power";
            // Scaled the same way GetMaxPower reads it back: 166 goes out as "power 16384".
            int val = ScalePowerToInt(MaxPower);
            command = command + " " + val.ToString();
            SerialCommandLineInterface.TransmitCLICommand(command, serial);


        }

        public double GetMaxCurrent()
        {

            string command = "maxcurrent";

            var value = SerialCommandLineInterface.GetData(command, serial);

            // The reply is split on CR only, so each line keeps its leading LF; int.Parse accepts
            // that whitespace. A reply without the label gives an empty string, and int.Parse then
            // throws.
            string[] results = value.Split(new char[] { '\r' });
            string val = ParseValueFromArray(results, "Max Current[lsb]");
            int valint = int.Parse(val);
            double scaled_maxcurrent = ScaleMaxCurrentToDouble(valint);
            return scaled_maxcurrent;
        }

        public double GetMaxPower()
        {
            string command = "power";

            var value = SerialCommandLineInterface.GetData(command, serial);

            string[] results = value.Split(new char[] { '\r' });
            string val = ParseValueFromArray(results, "Max Power[lsb]");
            int valint = int.Parse(val);
            double power = ScalePowerToDouble(valint);
            return power;
        }

        public bool GetisTxTestmode()
        {

            string command = "txtestmode";
            var value = SerialCommandLineInterface.GetData(command, serial);
            bool returnval = false;
            // The match is case-sensitive and may be anywhere in the reply, so any text containing
            // "true" counts as enabled.
            if (value.Contains("true"))
            {
                returnval = true;
            }
            return returnval;
        }

        public void SetTxTestMode(bool enable)
        {
            if (enable == true)
            {
                SerialCommandLineInterface._TransmitCLICommand("txtestmode 1", serial);
            }
            else
            {
                SerialCommandLineInterface._TransmitCLICommand("txtestmode 0", serial);
            }
        }

        public void StartWirelessGaugeTransmission()
        {
            SerialCommandLineInterface.TransmitCLICommand("wirelessgaugestart", serial);
        }

        public void StopWirelessGaugeTransmission()
        {
            // A single space goes out before the stop command.
            SerialCommandLineInterface._TransmitCLICommand(" ", serial);
            SerialCommandLineInterface._TransmitCLICommand("wirelessgaugestop", serial);

        }

        public void StartPressureSensorConversion()
        {

            string command = "startpressure";

            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }

        public double GetPressureSensorReading()
        {
            string command = "getpressure";

            string value = SerialCommandLineInterface.GetData(command, serial);



            // The line containing "Pressure[lsb]" is converted with the absolute-pressure scale,
            // so a reply of 32768 gives 100 bar.
            string[] results = value.Split(new char[] { '\n' });
            value = ParseValueFromArray(results, "Pressure[lsb]");
            int intValue = int.Parse(value);

            double pressure = ScalePressureToDouble(intValue);

            return pressure;
        }

        public double GetTemperatureSensorReading()
        {
            // The temperature comes from the same getpressure reply, taken from the first line
            // whose text contains "Temp".
            string command = "getpressure";


            string value = SerialCommandLineInterface.GetData(command, serial);

            string[] results = value.Split(new char[] { '\n' });
            value = ParseValueFromArray(results, "Temp");
            int valueint = int.Parse(value);
            double temperature = ScaleTemperartureToDouble(valueint);

            return temperature;
        }

        public PressureSchedule[] GetAcquisitionScedule()
        {
            string command = "acquisitionschedule";


            var value = SerialCommandLineInterface.GetData(command, serial);

            // The reply must hold one line after the first for each of the 16 entries, or parsing
            // throws.
            var scarray = ParseAcquisitionScheduleString(value);


            return scarray;
        }

        public void SetAcquisitionSchedule()
        {

            string command = "";


            // The 16 entries go out as "acquisitionschedule index period counts", one command
            // each, in index order.
            for (int i = 0; i < 16; i++)
            {
                command = "acquisitionschedule " + i.ToString() + " " + AcquisitionSchedule[i].period.ToString() + " " + AcquisitionSchedule[i].counts.ToString();

                SerialCommandLineInterface._TransmitCLICommand(command, serial);
            }

            return;
        }

        public void GetCurrentAcquisitionCounters()
        {
            string command = "acqcounters";

            string value = SerialCommandLineInterface.GetData(command, serial);

            // Each of the first two non-empty lines must be a bare integer: the period count
            // first, then the schedule index.
            string[] dataArray = value.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            currentAcquisitionPeriodCount = int.Parse(dataArray[0]);
            currentAcquistionScheduleIndex = int.Parse(dataArray[1]);
        }

        public void ResetAcquisitionCounters()
        {

            string command = "acquisitioncounterreset";

            SerialCommandLineInterface.TransmitCLICommand(command, serial);
        }

        public void SetDeltaPressureModeParams()
        {
            //divide by two for 0.5 seconds sample rate
            deltaPressureSampleRate_0_5Hz = deltaPressureSampleRate_seconds / 2;
            SerialCommandLineInterface._TransmitCLICommand("deltapressuresamplerate " + deltaPressureSampleRate_0_5Hz.ToString(), serial);

            deltaPressure_NegativeThreshold_LSB = ScaleDeltaPressureToInt(deltaPressure_NegativeThreshold_BAR);
            deltaPressure_PositiveThreshold_LSB = ScaleDeltaPressureToInt(deltaPressure_PositiveThreshold_BAR);
            // One command carries both thresholds, positive first and then negative.
            string cmd = "deltapressurenegthresholds " + deltaPressure_PositiveThreshold_LSB.ToString() + " " + deltaPressure_NegativeThreshold_LSB.ToString();
            SerialCommandLineInterface._TransmitCLICommand(cmd, serial);

            if (isDeltaPressureModeEnabled == true)
            {
                cmd = "isdeltapressuremode 1";


            }
            else
            {
                cmd = "isdeltapressuremode 0";
            }
            SerialCommandLineInterface._TransmitCLICommand(cmd, serial);
        }

        public void GetDeltaPressureModeParams()
        {
            string command = "deltapressuremodeparams";
            string value = SerialCommandLineInterface.GetData(command, serial);

            string[] results = value.Split(new char[] { '\n' });
            var t1 = ParseValueFromArray(results, "isDeltaPressureModeEnabled");

            // Only a value of exactly 1 enables the mode; a missing label gives an empty string
            // and int.Parse throws.
            if (int.Parse(t1) == 1)
            {
                isDeltaPressureModeEnabled = true;
            }
            else { isDeltaPressureModeEnabled = false; }


            deltaPressure_PositiveThreshold_LSB = int.Parse(ParseValueFromArray(results, "positiveDeltaPressureThreshold"));
            deltaPressure_NegativeThreshold_LSB = int.Parse(ParseValueFromArray(results, "negativeDeltaPressureThreshold"));
            deltaPressure_NegativeThreshold_BAR = ScaleDeltaPressureToDouble(deltaPressure_NegativeThreshold_LSB);

            deltaPressure_PositiveThreshold_BAR = ScaleDeltaPressureToDouble(deltaPressure_PositiveThreshold_LSB);


            // Only the negative threshold is rounded. A positive count of 163 stays 163 * 200 /
            // 32768 = 0.99487 bar.
            deltaPressure_NegativeThreshold_BAR = Math.Round(deltaPressure_NegativeThreshold_BAR, 2);  //round because sometimes value read back is 1.000000001 or 0.99999999 instead of 1.0

            deltaPressureSampleRate_0_5Hz = int.Parse(ParseValueFromArray(results, "deltapressureSampleRate 0.5Hz"));
            deltaPressureSampleRate_seconds = deltaPressureSampleRate_0_5Hz * 2;

        }

        PressureSchedule[] ParseAcquisitionScheduleString(string value)
        {

            PressureSchedule[] scarray = new PressureSchedule[16];

            string[] linestring = new string[] { "\r\n" };
            string[] fullarray = value.Split(linestring, StringSplitOptions.RemoveEmptyEntries);

            string[] sep = new string[] { "\t\t" };

            for (int i = 0; i < 16; i++)
            {
                string[] t1 = fullarray[1 + i].Split(sep, StringSplitOptions.RemoveEmptyEntries);
                scarray[i] = new PressureSchedule();
                scarray[i].period = int.Parse(t1[1]); //want second item but second array due  to double string split
                scarray[i].counts = int.Parse(t1[2]);

            }


            return scarray;
        }

        /// <summary>
        /// Builds the 16 default entries; only the first two get explicit period and counts, and
        /// the rest keep what the PressureSchedule constructor gives.
        /// </summary>
        void SetDefaultPressureSchedule()
        {
            for (int i = 0; i < 16; i++)
            {
                AcquisitionSchedule.Add(new PressureSchedule());
            }
            AcquisitionSchedule[0].counts = 65535;
            AcquisitionSchedule[0].period = 14400; //3600*4
            AcquisitionSchedule[1].counts = 65535;
            AcquisitionSchedule[1].period = 14400; //3600*4
        }

        double ScaleTemperartureToDouble(int temperature)
        {
            double returnval = 0;

            // A count of 1024 gives (1024 - 24) * 0.05 - 50 = 0.
            returnval = (temperature - 24) * (0.05) - 50; //24 was empirically determined for ADC-> celcius to be 0 C according to instrument

            return returnval;
        }

        int ScalePressureToInt(double pressure_bar)
        {
            double returnpressure = 0;

            // Maps the sensor span onto 32768 counts offset by 16384. The cast truncates toward
            // zero, so 0.01 bar gives 16385.6 and is sent as 16385.
            returnpressure = ((pressure_bar - PressureSensorMin_bar) * (32768) / (PressureSensorMax_bar - PressureSensorMin_bar)) + 16384;


            return (int)returnpressure;
        }

        double ScalePressureToDouble(int pressure)
        {
            double returnpressure = 0;


            // Inverse of ScalePressureToInt: 49152 gives (49152 - 16384) * 200 / 32768 = 200 bar.
            returnpressure = (pressure - 16384) * (PressureSensorMax_bar - PressureSensorMin_bar) / (32768) + PressureSensorMin_bar; //from 0x4000 to 0xFFFF

            return returnpressure;
        }

        double ScaleDeltaPressureToDouble(int pressure)
        {
            double returnpressure = 0;
            // Same slope as absolute pressure but with no 16384 offset, so a count of 0 is 0 bar
            // and negative counts give negative bar.
            returnpressure = (pressure * (PressureSensorMax_bar - PressureSensorMin_bar) / (32768) + PressureSensorMin_bar);
            return returnpressure;
        }

        int ScaleDeltaPressureToInt(double pressure_bar)
        {
            int returnpressure = 0;

            // 1 bar gives 163.84, which is truncated to 163; reading that back gives about 0.995
            // bar.
            returnpressure = (int)((pressure_bar - PressureSensorMin_bar) * (32768) / (PressureSensorMax_bar - PressureSensorMin_bar));

            return returnpressure;
        }

        double ScalePowerToDouble(int power)
        {

            double returnval = 0;
            // Full scale 32768 counts is 332; 16384 gives 166.
            returnval = power / 32768.0;
            returnval = returnval * 332; //max power is 332 watts

            return returnval;
        }

        int ScalePowerToInt(double power)
        {
            double tval = 0;
            tval = power / 332;
            // 166 gives 166 / 332 * 32768 = 16384, also written to the console.
            tval = tval * 32768;
            Console.WriteLine("power in LSB: \t" + ((int)tval).ToString());
            return (int)tval;

        }
        double ScaleMaxCurrentToDouble(int maxCurrent)
        {
            double returnval = 0;

            // 15725 counts gives 15725 / 32768 * 16.6, about 7.97.
            returnval = (maxCurrent / 32768.0);
            returnval *= 16.6;

            return returnval;
        }

        int ScaleMaxCurrentToLSB(double maxcurrent)
        {
            double valuetemp = maxcurrent / 16.67;
            valuetemp = valuetemp * Math.Pow(2, 15);

            // Truncates toward zero; see the example in SetMaxCurrent.
            return (int)valuetemp;
        }

        string ParseValueFromString(string value)
        {
            // Takes only the text between the first and second colon and strips CR, LF and spaces;
            // a reply without a colon throws IndexOutOfRangeException.
            string[] result = value.Split(new char[] { ':' });
            string valuenew = result[1];

            valuenew = valuenew.Replace("\r", "");
            valuenew = valuenew.Replace("\n", "");
            valuenew = valuenew.Replace(" ", "");
            return valuenew;
        }
        string ParseValueFromArray(string[] values, string mnemonic)
        {
            int index = 0;
            bool containsMatch = false;
            string parsedValue = "";
            // The loop does not stop at the first match, so when several lines contain the label,
            // the last one wins; matching is a substring test, so "Temp" also matches longer
            // labels.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Contains(mnemonic))
                {
                    index = i;
                    containsMatch = true;
                }
            }
            if (containsMatch == true)
            {
                var t1 = values[index];
                int indexx = t1.IndexOf(':');
                // Keeps the text after the first colon and removes CR and spaces but not LF;
                // "Pressure[lsb]: 32768\r" gives "32768". A line without a colon keeps its whole
                // text, since IndexOf returns -1.
                string r1 = t1.Substring(indexx + 1);
                r1 = r1.Replace("\r", "");
                r1 = r1.Replace(" ", "");
                parsedValue = r1;


            }
            return parsedValue;
        }





    }
}
