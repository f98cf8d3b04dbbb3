/*
 * Test views: each screen contract answered from fields the test sets, with every call the
 * presenter makes recorded as text, so a test can raise the view's events and wait for results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LanraRex.BootLoader;
using LanraRex.LogDownloader;
using LanraRex.ReceiverSettings;
using LanraRex.SettingScreen;

namespace LanraRex.Tests
{
    /// <summary>
    /// This is the base for the fake views. Each call a fake records becomes a string such as
    /// "battery:123". Port is the value that each fake's port getter returns.
    /// </summary>
    public class RecordingView
    {
        /// <summary>
        /// The list is locked on each access because the presenter can record from worker threads
        /// while the test reads Calls.
        /// </summary>
        readonly List<string> calls = new List<string>();
        public string Port = "";

        protected void Record(string call) { lock (calls) calls.Add(call); }

        /// <summary>
        /// This returns a copy taken under the lock, so a test can enumerate it while recording
        /// goes on.
        /// </summary>
        public string[] Calls { get { lock (calls) return calls.ToArray(); } }

        /// <summary>Waits up to the timeout for a recorded call that starts with the text.</summary>
        public bool WaitFor(string start, int seconds = 20)
        {
            // Matching is by prefix over all calls so far, including earlier ones. After one
            // "battery:" call, a second WaitFor("battery:") returns true at once.
            return WaitUntil(() => Calls.Any(c => c.StartsWith(start)), seconds);
        }

        /// <summary>Polls the condition until it holds or the timeout passes.</summary>
        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            // The condition is polled every 50 ms. A final check runs after the deadline, and with
            // seconds at 0 the loop is skipped and only that single check runs.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// The getters return the public fields the test sets, and the setters record what the
    /// presenter sends. Connect and Upload invoke the events directly, so a presenter must have
    /// subscribed first, or the call throws NullReferenceException.
    /// </summary>
    public class FakeReceiverSettingsView : RecordingView, IReceiverSettingsScreenView
    {
        public string SerialNumber = "", ProgrammedBy = "", TxID = "", Modbus = "";
        public bool Discriminator;
        public event EventHandler ConnectButtonEvent, UploadConfiguration, TxDescriminatorEnabled;
        public void Connect() { ConnectButtonEvent(this, EventArgs.Empty); }
        public void Upload() { UploadConfiguration(this, EventArgs.Empty); }
        public string GetCOMPort() { return Port; }
        public void SetMetaData(string serialNumber, string m, string manufacturingDate, string version, string programmedBy, string programmedDate)
        { Record("meta:" + serialNumber + "," + manufacturingDate + "," + version + "," + programmedBy); }
        public void SetLogParams(string logEntryCount, string logSpaceRemaining) { }
        public void SetModbusParams(string modbusAddress, string txID, bool enabled) { Record("modbus:" + modbusAddress + "," + txID + "," + enabled); }
        public string GetSerialNumber() { return SerialNumber; }
        public string GetProgrammedBy() { return ProgrammedBy; }
        public string GetTransmitterIDToDescriminate() { return TxID; }
        public string GetModbusAddress() { return Modbus; }
        public bool GetisTxIDDescriminatorEnabled() { return Discriminator; }
        public void EnableUploadConfigButton(bool isEnabled) { Record("upload:" + isEnabled); }
        public void ShowMessage(string message) { Record("message:" + message); }
    }

    /// <summary>
    /// The delta setters store into the same fields their getters read, so a value the presenter
    /// sets is the value it later reads back.
    /// </summary>
    public class FakeTransmitterSettingsView : RecordingView, ITransmitterSettingsScreen
    {
        public TransmissionScheduleGUIData Schedule = new TransmissionScheduleGUIData();
        public string SerialNumber = "", ProgrammedBy = "", TxID = "", DeltaRate = "";
        public bool MinimumPressureEnabled, DeltaEnabled;
        public double MinimumPressure, DeltaNegative, DeltaPositive;
        public event EventHandler ConnectButtonEvent, ResetScheduleEvent, AddTransmissionScheduleElementEvent, UploadConfigurationEvent,
            isMinimumPressureThresholdEnabledEvent, StartPressureTemperatureConversion, BatteryLifeEstimationUpdate, isDeltaPressureModeEnabled;
        /// <summary>
        /// These helpers invoke the events directly, so each needs a subscriber first, or the call
        /// throws NullReferenceException.
        /// </summary>
        public void Connect() { ConnectButtonEvent(this, EventArgs.Empty); }
        public void Upload() { UploadConfigurationEvent(this, EventArgs.Empty); }
        public void Convert() { StartPressureTemperatureConversion(this, EventArgs.Empty); }
        public void EstimateBattery() { BatteryLifeEstimationUpdate(this, EventArgs.Empty); }
        public string GetCOMPort() { return Port; }
        public void SetMetaData(string serialNumber, string m, string manufacturingDate, string version, string programmedBy, string programmedDate)
        { Record("meta:" + serialNumber + "," + version + "," + programmedBy); }
        public void SetLogParams(string logEntryCount, string logSpaceRemaining) { }
        public void SetTransmissionParameters(string txID, bool minimumEnabled, string minimumPressure, string maxCurrent, string maxPower)
        { Record("transmission:" + txID + "," + minimumEnabled + "," + minimumPressure + "," + maxCurrent + "," + maxPower); }
        public string GetSerialNumber() { return SerialNumber; }
        public string GetProgrammedBy() { return ProgrammedBy; }
        public string GetTransmitterID() { return TxID; }
        public bool GetisMinimumPressureThresholdEnabled() { return MinimumPressureEnabled; }
        public double GetMinimumPressureTurnOnThreshold() { return MinimumPressure; }
        public bool GetisDeltaPressureModeEnabled() { return DeltaEnabled; }
        public double GetDeltaPressureNegativeThreshold() { return DeltaNegative; }
        public double GetDeltaPressurePositiveThreshold() { return DeltaPositive; }
        public string GetDeltaPressureSampleRate() { return DeltaRate; }
        public void SetisDeltaPressureModeEnabled(bool isEnabled) { DeltaEnabled = isEnabled; }
        public void SetDeltapressureNegativeThreshold(double value) { DeltaNegative = value; }
        public void SetDeltaPressurePositiveThreshold(double value) { DeltaPositive = value; }
        public void SetDeltaPressureSampleRates(string[] sampleRates) { }
        public void SetDeltaPressureSampleRate(string sampleRate) { DeltaRate = sampleRate; }
        public void isDeltaPressureControlsEnabeld(bool isEnabled) { }
        /// <summary>
        /// This returns an empty array instead of the form's two entries, so indexing the result
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string[] GetTransmissionScheduleRow(int row) { return new string[0]; }
        public void SetMinimumPressureThresholdTextBoxEnabled(bool isEnabled) { }
        public void ShowMessageBox(string text) { Record("message:" + text); }
        public void SetUploadConfigurationButtonEnabled(bool isEnabled) { Record("upload:" + isEnabled); }
        public void UpdateProgressBar(double progress) { }
        public void SetTransmissionScheduleRates(string[] rates) { }
        /// <summary>
        /// The object passed in is stored as it is, not copied. Only rate1, rate1's hours and rate2
        /// are recorded.
        /// </summary>
        public void SetTransmissionScheduleGUIData(TransmissionScheduleGUIData data) { Schedule = data; Record("schedule:" + data.rate1 + "," + data.rate1DurationHours + "," + data.rate2); }
        /// <summary>
        /// This returns the same stored object, so changes made to it also change Schedule.
        /// </summary>
        public TransmissionScheduleGUIData GetTransmissionScheduleGUIData() { return Schedule; }
        public void SetPressureTemperatureReadings(double pressure, double temperature) { Record("reading:" + pressure + "," + temperature); }
        public void Set_PressureConversionEnabled(bool isEnabled) { }
        public void UpdateBatteryEstimateRemaining(string estimate) { Record("battery:" + estimate); }
        public void ClearFields() { }
    }

    /// <summary>
    /// Rows collects the grid rows the presenter adds. Other view calls are either recorded or
    /// ignored.
    /// </summary>
    public class FakeDownloadLogView : RecordingView, IDownloadLogView
    {
        public bool ClearLogs;
        public readonly List<string[]> Rows = new List<string[]>();
        public event EventHandler StartLogDownload, ReceiverToolSelected, TransmitterToolSelected, ConnectToTool;
        public void Connect() { ConnectToTool(this, EventArgs.Empty); }
        public void Download() { StartLogDownload(this, EventArgs.Empty); }
        public void SelectReceiver() { ReceiverToolSelected(this, EventArgs.Empty); }
        public string getChosen_COM_Port() { return Port; }
        /// <summary>
        /// The port argument is not part of the record.
        /// </summary>
        public void DisplayToolInformation(string toolName, string serialNumber, string version, string port) { Record("tool:" + toolName + "," + serialNumber + "," + version); }
        public void DisplayLogParameters(string count, string remaining) { Record("logs:" + count + "," + remaining); }
        public void PopulateDataGridView(string[] rows) { }
        public void isConnectButtonEnabled(bool isEnabled) { Record("connect:" + isEnabled); }
        public void isDownloadButtonEnabled(bool isEnabled) { Record("download:" + isEnabled); }
        public void UpdateProgressBar(double progress) { }
        /// <summary>
        /// Both status methods record under the same "status:" prefix, so a test cannot tell the
        /// timestamped form from the plain one.
        /// </summary>
        public void Status_Textbox_Append(string status) { Record("status:" + status); }
        public void Status_TextBox_AppendWithTimeStamp(string status) { Record("status:" + status); }
        public void ShowMessageBox(string text) { Record("message:" + text); }
        /// <summary>
        /// Rows is locked on itself here, so a test reading it while rows arrive should take the
        /// same lock.
        /// </summary>
        public void AddDataGridRow(string[] row) { lock (Rows) Rows.Add(row); }
        public void ClearDataGrid() { }
        public void OpenFileDialog(string directory) { Record("folder:" + directory); }
        public bool isClearLogsEnabled() { return ClearLogs; }
    }

    /// <summary>
    /// HexFile and Port answer the bootloader presenter's getters. Only the enable, status and
    /// message calls are recorded.
    /// </summary>
    public class FakeBootloaderView : RecordingView, IBootloaderView
    {
        public string HexFile = "";
        public event EventHandler StartBootloaderEvent, NewHexFileSelectedEvent, ReceiverToolSelected, TransmitterToolSelected;
        public void SelectHexFile() { NewHexFileSelectedEvent(this, EventArgs.Empty); }
        public void Start() { StartBootloaderEvent(this, EventArgs.Empty); }
        public string getChosen_COM_Port() { return Port; }
        public string getChosen_HexFileDirectory() { return HexFile; }
        public void isControlsEnabled(bool isEnabled) { Record("controls:" + isEnabled); }
        public void isStartBootloaderControlEnabled(bool isEnabled) { }
        public void UpdateProgressBar(double progress) { }
        public void Status_Textbox_Append(string status) { Record("status:" + status); }
        public void Status_TextBox_AppendWithTimeStamp(string status) { Record("status:" + status); }
        public void ShowMessageBox(string text) { Record("message:" + text); }
    }

    /// <summary>
    /// AGC starts enabled and short input disabled. Grid holds the last values the presenter passed
    /// to the data-grid update.
    /// </summary>
    public class FakeReceiverScreenView : RecordingView, IReceiverScreenView
    {
        public bool AGC = true, ShortInput;
        public RecieverDataGridValue[] Grid = new RecieverDataGridValue[0];
        public event EventHandler<FormClosingEventArgs> FormClosingEvent;
        public event EventHandler StartButtonPressed, SignalChart1_DataSelected, SignalChart2_DataSelected, IncreaseGain_ButtonEvent,
            DecreaseGain_ButtonEvent, AGC_CheckMarkStateChangeEvent, ShortInputCheckMarkChangedEvent;
        public void Start() { StartButtonPressed(this, EventArgs.Empty); }
        public void IncreaseGain() { IncreaseGain_ButtonEvent(this, EventArgs.Empty); }
        /// <summary>
        /// The flag is flipped before the event is raised, so a handler that reads
        /// GetShortInputCheckMarkState sees the new state.
        /// </summary>
        public void ToggleShortInput() { ShortInput = !ShortInput; ShortInputCheckMarkChangedEvent(this, EventArgs.Empty); }
        /// <summary>
        /// This raises FormClosingEvent with UserClosing and the cancel flag set to false. It
        /// closes no window.
        /// </summary>
        public void Close() { FormClosingEvent(this, new FormClosingEventArgs(CloseReason.UserClosing, false)); }
        /// <summary>
        /// Trim drops leading and trailing whitespace, so line endings do not affect the recorded
        /// text.
        /// </summary>
        public void UpdateStatusUpdateTextBox2(string text) { Record("frame:" + text.Trim()); }
        public void UpdateStatusUpdateTextBox(string text) { Record("packet:" + text.Trim()); }
        /// <summary>
        /// Only the number of points is recorded, not their values.
        /// </summary>
        public void UpdateSignalChart1(double[] yValues) { Record("chart1:" + yValues.Length); }
        public void UpdateSignalChart2(double[] yValues) { Record("chart2:" + yValues.Length); }
        public void UpdateSignalChart1(Tuple<DateTime, double>[] data) { }
        public void UpdateSignalChartComboBoxSelections(string[] values) { }
        public void ClearSignalCharts() { }
        public string getChosen_COM_Port() { return Port; }
        /// <summary>
        /// The array is kept by reference, and only the frame state is recorded.
        /// </summary>
        public void UpdateDataGridView(RecieverDataGridValue[] values, string framestate) { Grid = values; Record("grid:" + framestate); }
        public void SetAGCCheckMark(bool isChecked) { }
        /// <summary>
        /// This always reports the same two selected graphs.
        /// </summary>
        public string[] GetSelectedGraph() { return new[] { "Lock Signal", "Scaled Signal" }; }
        public void UpdateEyeDiagramChart(double[] xvalues, double[] yvalues) { Record("eye:" + yvalues.Length); }
        public void UpdateConstellationChart(double[] xvalues, double[] yValues) { Record("constellation:" + xvalues.Length); }
        public void UpdatePressureTempeartureCharts(double pressure, double temperature) { }
        /// <summary>
        /// The "0" format rounds to whole numbers. For example, 2.6 bar and 21.4 C are recorded as
        /// "pressure:3,21".
        /// </summary>
        public void UpdatePressureTemperatureLabels(double pressure, double temperature) { Record("pressure:" + pressure.ToString("0") + "," + temperature.ToString("0")); }
        public bool GetShortInputCheckMarkState() { return ShortInput; }
        public bool GetAGCEnabledCHeckMarkState() { return AGC; }
    }
}
