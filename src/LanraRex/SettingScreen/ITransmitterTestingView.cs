/*
 * Declares a view contract: argument-free events report operator button presses, and methods let
 * event handlers read the chosen port and push readings, captions, enable state, progress and log
 * lines back to the screen.
 */
using System;

namespace LanraRex.SettingScreen
{
    public interface ITransmitterTestingView
    {
        /// <summary>
        /// Plain EventHandler events carry no data, so handlers must fetch the port through
        /// GetCOMPort.
        /// </summary>
        event EventHandler StartPressureConversionEvent;
        event EventHandler _5VPowerButtonPressEvent;
        event EventHandler AntennapowerButtonPressEvent;
        event EventHandler PressureSensorPowerButtonPressEvent;
        event EventHandler StartTransmissionButtonPressEvent;
        event EventHandler StopTransmissionButtonPressEvent;
        event EventHandler GetToolStatusButtonPressEvent;
        string GetCOMPort();
        void SetPressureTempValues(double pressure, double temperature);
        void SetAllControlEnable(bool isEnabled);
        void Set5VPowerText(string buttonText);
        void SetAntennaPowerButtonText(string buttonText);
        void SetPressureSensorPowerButtonText(string buttonText);
        void SetTransmitterStatusLabelText(string text);
        void UpdateProgressBar(double progress);
        void Status_Textbox_Append(string statusUpdate);
    }
}
