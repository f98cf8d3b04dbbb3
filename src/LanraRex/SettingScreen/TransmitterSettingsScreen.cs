/*
 * Windows Forms screen implementing ITransmitterSettingsScreen: port and connect, the tool's
 * identity, transmission parameters, delta-pressure settings, the transmission schedule of up to
 * four stages, the battery estimate, a pressure/temperature reading and the upload. Control events
 * only raise the view's events; the update methods may be called from any thread and wrap their
 * changes in InvokeIfRequired.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Utilities;

namespace LanraRex.SettingScreen
{
    /// <summary>
    /// A form laid out in code with absolute positions: AddRow puts the tool fields in a left
    /// column (x 0) and the schedule, battery, reading and upload controls in a right column (x
    /// 340). Each control handler raises a view event and passes the form, not the control, as the
    /// sender.
    /// </summary>
    public class TransmitterSettingsScreen : Form, ITransmitterSettingsScreen
    {
        /// <summary>
        /// Its item list is rebuilt each time the list drops down (see the DropDown handler), so
        /// ports that appear after the form opens are offered too.
        /// </summary>
        private ComboBox portComboBox = new ComboBox { Width = 120 };
        private Button connectButton = new Button { Text = "Connect" };
        private TextBox serialNumberTextBox = new TextBox();
        /// <summary>
        /// The user cannot edit these read-only boxes, and only SetMetaData fills them. ClearFields
        /// still blanks them because they are TextBoxes.
        /// </summary>
        private TextBox manufacturingSerialNumberTextBox = new TextBox { ReadOnly = true };
        private TextBox manufacturingDateTextBox = new TextBox { ReadOnly = true };
        private TextBox versionTextBox = new TextBox { ReadOnly = true };
        private TextBox programmedByTextBox = new TextBox();
        private TextBox programmedDateTextBox = new TextBox { ReadOnly = true };
        private Label logParametersLabel = new Label { Width = 300 };
        private TextBox transmitterIDTextBox = new TextBox();
        private CheckBox minimumPressureThresholdCheckBox = new CheckBox { Text = "Enabled" };
        private TextBox minimumPressureThresholdTextBox = new TextBox();
        /// <summary>
        /// SetTransmissionParameters fills both boxes, and no getter here reads them back.
        /// </summary>
        private TextBox maxCurrentTextBox = new TextBox { ReadOnly = true };
        private TextBox maxPowerTextBox = new TextBox { ReadOnly = true };
        private CheckBox deltaPressureModeCheckBox = new CheckBox { Text = "Enabled" };
        private TextBox deltaPressureNegativeThresholdTextBox = new TextBox();
        private TextBox deltaPressurePositiveThresholdTextBox = new TextBox();
        private ComboBox deltaPressureSampleRateComboBox = new ComboBox { Width = 120 };
        /// <summary>
        /// The schedule arrays are offset from the stage numbers. rateComboBoxes[i] is stage i+1
        /// and durationTextBoxes[i] is that stage's hours, but rateEnabledCheckBoxes[i] switches on
        /// stage i+2. For example, rateEnabledCheckBoxes[0] is the "Rate 2 on" box and maps to
        /// rate2Enabled.
        /// </summary>
        private ComboBox[] rateComboBoxes = new ComboBox[4];
        private TextBox[] durationTextBoxes = new TextBox[3];
        private CheckBox[] rateEnabledCheckBoxes = new CheckBox[3];
        /// <summary>
        /// UpdateBatteryEstimateRemaining replaces this placeholder with "&lt;estimate&gt; days",
        /// and the "Battery life:" prefix is not kept.
        /// </summary>
        private Label batteryEstimateLabel = new Label { Width = 300, Text = "Battery life: -" };
        private Button pressureConversionButton = new Button { Text = "Read Pressure", Width = 100 };
        private Label pressureTemperatureLabel = new Label { Width = 300 };
        private Button uploadButton = new Button { Text = "Upload" };
        private ProgressBar progressBar = new ProgressBar { Width = 300 };

        /// <summary>
        /// The constructor's handlers raise these events. Every edit to a schedule control, whether
        /// a rate, an hours box or an enable box, raises BatteryLifeEstimationUpdate.
        /// </summary>
        public event EventHandler ConnectButtonEvent;
        public event EventHandler ResetScheduleEvent;
        public event EventHandler AddTransmissionScheduleElementEvent;
        public event EventHandler UploadConfigurationEvent;
        public event EventHandler isMinimumPressureThresholdEnabledEvent;
        public event EventHandler StartPressureTemperatureConversion;
        public event EventHandler BatteryLifeEstimationUpdate;
        public event EventHandler isDeltaPressureModeEnabled;

        public TransmitterSettingsScreen()
        {
            Text = "Transmitter Settings";
            // This size fits both columns. The lowest left row is 15, at y = 10 + 15 × 28 = 430,
            // and the right column starts at 340.
            ClientSize = new Size(720, 560);
            AddRow(0, 0, "Port", portComboBox, connectButton);
            AddRow(0, 1, "Serial Number", serialNumberTextBox);
            AddRow(0, 2, "Manufacturing SN", manufacturingSerialNumberTextBox);
            AddRow(0, 3, "Manufacturing Date", manufacturingDateTextBox);
            AddRow(0, 4, "Version", versionTextBox);
            AddRow(0, 5, "Programmed By", programmedByTextBox);
            AddRow(0, 6, "Programmed Date", programmedDateTextBox);
            AddRow(0, 7, "Log", logParametersLabel);
            AddRow(0, 8, "Transmitter ID", transmitterIDTextBox);
            AddRow(0, 9, "Min. Pressure [bar]", minimumPressureThresholdTextBox, minimumPressureThresholdCheckBox);
            AddRow(0, 10, "Max Current", maxCurrentTextBox);
            AddRow(0, 11, "Max Power", maxPowerTextBox);
            AddRow(0, 12, "Delta Pressure", deltaPressureModeCheckBox);
            AddRow(0, 13, "Delta Neg. [bar]", deltaPressureNegativeThresholdTextBox);
            AddRow(0, 14, "Delta Pos. [bar]", deltaPressurePositiveThresholdTextBox);
            AddRow(0, 15, "Delta Sample Rate", deltaPressureSampleRateComboBox);
            // Stage i takes right-column row i*2 for its rate and row i*2+1 for its hours. Stage 4
            // (i = 3) has a rate on row 6 but no hours row, so the battery label can start at row
            // 8.
            for (int i = 0; i < 4; i++)
            {
                rateComboBoxes[i] = new ComboBox { Width = 120 };
                // The lambdas do not use i, so the loop variable captured by the closure has no
                // effect on them.
                rateComboBoxes[i].TextChanged += (s, e) => BatteryLifeEstimationUpdate.Raise(this, e);
                if (i < 3)
                {
                    durationTextBoxes[i] = new TextBox { Width = 60 };
                    durationTextBoxes[i].TextChanged += (s, e) => BatteryLifeEstimationUpdate.Raise(this, e);
                    // The caption is built once per pass. For i = 0 it reads "Rate 2 on", because
                    // the first checkbox enables stage 2.
                    rateEnabledCheckBoxes[i] = new CheckBox { Text = "Rate " + (i + 2) + " on", Width = 90 };
                    rateEnabledCheckBoxes[i].CheckedChanged += (s, e) => BatteryLifeEstimationUpdate.Raise(this, e);
                }
                // For example, i = 1 places "Rate 2" on row 2 (y = 66) and its "Hours" row on row
                // 3 (y = 94).
                AddRow(340, i * 2, "Rate " + (i + 1), rateComboBoxes[i]);
                if (i < 3)
                {
                    AddRow(340, i * 2 + 1, "Hours", durationTextBoxes[i], rateEnabledCheckBoxes[i]);
                }
            }
            AddRow(340, 8, "Battery", batteryEstimateLabel);
            AddRow(340, 9, "", pressureConversionButton);
            AddRow(340, 10, "Reading", pressureTemperatureLabel);
            AddRow(340, 12, "", uploadButton);
            AddRow(340, 13, "Progress", progressBar);

            // The list is cleared before it is refilled, so repeated drop-downs do not pile up
            // duplicate port names.
            portComboBox.DropDown += (s, e) =>
            {
                portComboBox.Items.Clear();
                portComboBox.Items.AddRange(SerialPort.GetPortNames());
            };
            connectButton.Click += (s, e) => ConnectButtonEvent.Raise(this, e);
            uploadButton.Click += (s, e) => UploadConfigurationEvent.Raise(this, e);
            pressureConversionButton.Click += (s, e) => StartPressureTemperatureConversion.Raise(this, e);
            minimumPressureThresholdCheckBox.CheckedChanged += (s, e) => isMinimumPressureThresholdEnabledEvent.Raise(this, e);
            deltaPressureModeCheckBox.CheckedChanged += (s, e) => isDeltaPressureModeEnabled.Raise(this, e);
        }

        /// <summary>
        /// Places a caption and its controls on one 28-pixel row of the column starting at x.
        /// </summary>
        private void AddRow(int x, int row, string caption, params Control[] controls)
        {
            // Rows are 28 px apart, starting 10 px down; row 3 gives y = 94. The caption sits 3 px
            // lower so its text lines up with the controls. Its 120 px width, starting at x+10,
            // ends before the controls start at x+135.
            int y = 10 + row * 28;
            Controls.Add(new Label { Text = caption, Location = new Point(x + 10, y + 3), Width = 120 });
            int left = x + 135;
            foreach (Control control in controls)
            {
                // Each control goes 5 px after the previous one's width. For example, the 120-px
                // port combo at 135 puts the Connect button at 260.
                control.Location = new Point(left, y);
                Controls.Add(control);
                left += control.Width + 5;
            }
        }

        /// <summary>
        /// This getter and the others read controls directly, without InvokeIfRequired, unlike the
        /// setters. It returns whatever text is in the box, whether typed or picked from the list.
        /// </summary>
        public string GetCOMPort()
        {
            return portComboBox.Text;
        }

        public void SetMetaData(string serialNumber, string ManufacturingSerialNumber, string manufacturingDate, string version, string programmedBy, string programmedDate)
        {
            // A single marshalled call on the form updates all six fields together.
            this.InvokeIfRequired(() =>
            {
                serialNumberTextBox.Text = serialNumber;
                manufacturingSerialNumberTextBox.Text = ManufacturingSerialNumber;
                manufacturingDateTextBox.Text = manufacturingDate;
                versionTextBox.Text = version;
                programmedByTextBox.Text = programmedBy;
                programmedDateTextBox.Text = programmedDate;
            });
        }

        public void SetLogParams(string logEntryCount, string logSpaceRemaining)
        {
            // For example, "12" and "3000" show as "12 entries, 3000 remaining".
            logParametersLabel.InvokeIfRequired(() => logParametersLabel.Text = logEntryCount + " entries, " + logSpaceRemaining + " remaining");
        }

        public void SetTransmissionParameters(string txID, bool isMinimumPressurethresholdEnabled, string minimumPressureTurnOnThreshold, string maxCurrent, string maxPower)
        {
            this.InvokeIfRequired(() =>
            {
                transmitterIDTextBox.Text = txID;
                minimumPressureThresholdCheckBox.Checked = isMinimumPressurethresholdEnabled;
                minimumPressureThresholdTextBox.Text = minimumPressureTurnOnThreshold;
                maxCurrentTextBox.Text = maxCurrent;
                maxPowerTextBox.Text = maxPower;
            });
        }

        public string GetSerialNumber()
        {
            return serialNumberTextBox.Text;
        }

        public string GetProgrammedBy()
        {
            return programmedByTextBox.Text;
        }

        public string GetTransmitterID()
        {
            return transmitterIDTextBox.Text;
        }

        public bool GetisMinimumPressureThresholdEnabled()
        {
            return minimumPressureThresholdCheckBox.Checked;
        }

        public double GetMinimumPressureTurnOnThreshold()
        {
            // This uses double.Parse with the current culture. Empty or non-numeric text throws
            // FormatException, which includes a box emptied by ClearFields.
            return double.Parse(minimumPressureThresholdTextBox.Text);
        }

        public bool GetisDeltaPressureModeEnabled()
        {
            return deltaPressureModeCheckBox.Checked;
        }

        public double GetDeltaPressureNegativeThreshold()
        {
            // Like the other double getters, this throws FormatException on empty or non-numeric
            // text.
            return double.Parse(deltaPressureNegativeThresholdTextBox.Text);
        }

        public double GetDeltaPressurePositiveThreshold()
        {
            return double.Parse(deltaPressurePositiveThresholdTextBox.Text);
        }

        public string GetDeltaPressureSampleRate()
        {
            return deltaPressureSampleRateComboBox.Text;
        }

        public void SetisDeltaPressureModeEnabled(bool isEnabled)
        {
            deltaPressureModeCheckBox.InvokeIfRequired(() => deltaPressureModeCheckBox.Checked = isEnabled);
        }

        public void SetDeltapressureNegativeThreshold(double negativethreshold)
        {
            // ToString() uses the current culture, which matches the culture the Parse getters
            // use, so the value reads back the same.
            deltaPressureNegativeThresholdTextBox.InvokeIfRequired(() => deltaPressureNegativeThresholdTextBox.Text = negativethreshold.ToString());
        }

        public void SetDeltaPressurePositiveThreshold(double positivethreshold)
        {
            deltaPressurePositiveThresholdTextBox.InvokeIfRequired(() => deltaPressurePositiveThresholdTextBox.Text = positivethreshold.ToString());
        }

        public void SetDeltaPressureSampleRates(string[] sampleRates)
        {
            // The rates are appended to any items already present, and the call does not go
            // through InvokeIfRequired.
            deltaPressureSampleRateComboBox.Items.AddRange(sampleRates);
        }

        public void SetDeltaPressureSampleRate(string sampleRate)
        {
            // With the default DropDown style, the text need not match one of the listed sample
            // rates.
            deltaPressureSampleRateComboBox.InvokeIfRequired(() => deltaPressureSampleRateComboBox.Text = sampleRate);
        }

        public void isDeltaPressureControlsEnabeld(bool isEnabled)
        {
            // This switches the three delta inputs on or off. The delta-mode checkbox itself stays
            // enabled.
            this.InvokeIfRequired(() =>
            {
                deltaPressureNegativeThresholdTextBox.Enabled = isEnabled;
                deltaPressurePositiveThresholdTextBox.Enabled = isEnabled;
                deltaPressureSampleRateComboBox.Enabled = isEnabled;
            });
        }

        /// <summary>
        /// Row 0 to 3: the stage's rate and, for all but the last, its duration in hours.
        /// </summary>
        public string[] GetTransmissionScheduleRow(int row)
        {
            // The row must be 0 to 3, or the array index throws IndexOutOfRangeException. Row 3
            // returns {rate 4 text, ""} because stage 4 has no hours box.
            return new string[] { rateComboBoxes[row].Text, row < 3 ? durationTextBoxes[row].Text : "" };
        }

        public void SetMinimumPressureThresholdTextBoxEnabled(bool isEnabled)
        {
            minimumPressureThresholdTextBox.InvokeIfRequired(() => minimumPressureThresholdTextBox.Enabled = isEnabled);
        }

        public void ShowMessageBox(string messageBoxText)
        {
            this.InvokeIfRequired(() => MessageBox.Show(this, messageBoxText));
        }

        public void SetUploadConfigurationButtonEnabled(bool isEnabled)
        {
            uploadButton.InvokeIfRequired(() => uploadButton.Enabled = isEnabled);
        }

        public void UpdateProgressBar(double progress)
        {
            // The progress value is a fraction. For example, 0.42 sets 42. The bar keeps its
            // default range of 0 to 100, so a value that scales outside it, such as 1.01, throws
            // ArgumentOutOfRangeException.
            progressBar.InvokeIfRequired(() => progressBar.Value = (int)(100.0 * progress));
        }

        public void SetTransmissionScheduleRates(string[] rates)
        {
            // The same rate list is appended to all four stage boxes, and nothing is cleared
            // first.
            foreach (ComboBox comboBox in rateComboBoxes)
            {
                comboBox.Items.AddRange(rates);
            }
        }

        public void SetTransmissionScheduleGUIData(TransmissionScheduleGUIData data)
        {
            // Each text or check value that actually changes fires its changed handler. So one
            // call can raise BatteryLifeEstimationUpdate several times, once per changed field.
            this.InvokeIfRequired(() =>
            {
                rateComboBoxes[0].Text = data.rate1;
                rateComboBoxes[1].Text = data.rate2;
                rateComboBoxes[2].Text = data.rate3;
                rateComboBoxes[3].Text = data.rate4;
                durationTextBoxes[0].Text = data.rate1DurationHours;
                durationTextBoxes[1].Text = data.rate2DurationHours;
                durationTextBoxes[2].Text = data.rate3DurationHours;
                // Checkbox index 0 holds rate2Enabled, matching the offset described at the array
                // declarations.
                rateEnabledCheckBoxes[0].Checked = data.rate2Enabled;
                rateEnabledCheckBoxes[1].Checked = data.rate3Enabled;
                rateEnabledCheckBoxes[2].Checked = data.rate4Enabled;
            });
        }

        public TransmissionScheduleGUIData GetTransmissionScheduleGUIData()
        {
            // The view builds a new object from the controls on each call, so changing it later
            // does not touch the form.
            return new TransmissionScheduleGUIData
            {
                rate1 = rateComboBoxes[0].Text,
                rate2 = rateComboBoxes[1].Text,
                rate3 = rateComboBoxes[2].Text,
                rate4 = rateComboBoxes[3].Text,
                rate1DurationHours = durationTextBoxes[0].Text,
                rate2DurationHours = durationTextBoxes[1].Text,
                rate3DurationHours = durationTextBoxes[2].Text,
                rate2Enabled = rateEnabledCheckBoxes[0].Checked,
                rate3Enabled = rateEnabledCheckBoxes[1].Checked,
                rate4Enabled = rateEnabledCheckBoxes[2].Checked
            };
        }

        public void SetPressureTemperatureReadings(double pressure, double temperature)
        {
            // For example, 1.23456 bar shows as "1.235" and 21.5 C as "21.5". Trailing zeros are
            // dropped, and the decimal separator follows the current culture.
            pressureTemperatureLabel.InvokeIfRequired(() =>
                pressureTemperatureLabel.Text = pressure.ToString("0.###") + " bar, " + temperature.ToString("0.##") + " C");
        }

        public void Set_PressureConversionEnabled(bool isEnabled)
        {
            pressureConversionButton.InvokeIfRequired(() => pressureConversionButton.Enabled = isEnabled);
        }

        public void UpdateBatteryEstimateRemaining(string batteryLifeEstimate)
        {
            batteryEstimateLabel.InvokeIfRequired(() => batteryEstimateLabel.Text = batteryLifeEstimate + " days");
        }

        public void ClearFields()
        {
            this.InvokeIfRequired(() =>
            {
                // AddRow adds every control straight to the form, so this loop reaches each
                // TextBox, including the read-only ones. Combo boxes, checkboxes and labels keep
                // their values.
                foreach (Control control in Controls)
                {
                    if (control is TextBox)
                    {
                        control.Text = "";
                    }
                }
            });
        }
    }
}
