/*
 * Contract for the transmitter settings screen. Events cover connecting, editing and resetting the
 * transmission schedule, uploading, toggling the minimum pressure threshold and delta pressure
 * mode, starting a pressure and temperature reading, and refreshing the battery estimate. The
 * driver fills in the identity, log, transmission and delta pressure fields and the lists of
 * allowed rates, then reads edited values back through the getters before uploading. Schedule data
 * moves either as a whole through TransmissionScheduleGUIData or one row at a time as strings.
 */
using System;
using LanraRex.SettingScreen;

namespace LanraRex.SettingScreen
{
    public interface ITransmitterSettingsScreen
    {

        event EventHandler ConnectButtonEvent;
        event EventHandler ResetScheduleEvent;
        event EventHandler AddTransmissionScheduleElementEvent;
        event EventHandler UploadConfigurationEvent;
        event EventHandler isMinimumPressureThresholdEnabledEvent;
        event EventHandler StartPressureTemperatureConversion;
        event EventHandler BatteryLifeEstimationUpdate;
        event EventHandler isDeltaPressureModeEnabled;

        string GetCOMPort();


        void SetMetaData(string serialNumber, string ManufacturingSerialNumber, string manufacturingDate, string version, string programmedBy, string programmedDate);

        void SetLogParams(string logEntryCount, string logSpaceRemaining);



        void SetTransmissionParameters(string txID, bool isMinimumPressurethresholdEnabled, string minimumPressureTurnOnThreshold, string maxCurrent, string maxPower);

        string GetSerialNumber();    //manuf
        string GetProgrammedBy();    //prog by

        string GetTransmitterID();
        bool GetisMinimumPressureThresholdEnabled();

        /// <summary>
        /// Thresholds are returned as doubles, unlike the ID and sample-rate getters, which return
        /// text.
        /// </summary>
        double GetMinimumPressureTurnOnThreshold();

        bool GetisDeltaPressureModeEnabled();

        double GetDeltaPressureNegativeThreshold();

        double GetDeltaPressurePositiveThreshold();

        string GetDeltaPressureSampleRate();

        void SetisDeltaPressureModeEnabled(bool isEnabled);

        void SetDeltapressureNegativeThreshold(double negativethreshold);

        void SetDeltaPressurePositiveThreshold(double positivethreshold);

        /// <summary>
        /// The plural setter supplies the list of sample-rate choices, and the singular setter sets
        /// the current value.
        /// </summary>
        void SetDeltaPressureSampleRates(string[] sampleRates);

        void SetDeltaPressureSampleRate(string sampleRate);

        void isDeltaPressureControlsEnabeld(bool isEnabled);

        string[] GetTransmissionScheduleRow(int row);

        void SetMinimumPressureThresholdTextBoxEnabled(bool isEnabled);

        void ShowMessageBox(string messageBoxText);

        void SetUploadConfigurationButtonEnabled(bool isEnabled);

        void UpdateProgressBar(double progress);

        void SetTransmissionScheduleRates(string[] rates);

        void SetTransmissionScheduleGUIData(TransmissionScheduleGUIData data);
        TransmissionScheduleGUIData GetTransmissionScheduleGUIData();
        void SetPressureTemperatureReadings(double pressure, double temperature);
        void Set_PressureConversionEnabled(bool isEnabled);
        void UpdateBatteryEstimateRemaining(string batteryLifeEstimate);

        void ClearFields();

    }
}
