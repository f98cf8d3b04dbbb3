/*
 * Contract for the live receiver screen. The view raises events for closing, starting, choosing
 * chart data, stepping gain up or down, and toggling AGC or the short-input option. The driver
 * responds by pushing status text, signal traces, chart selection choices, grid rows, eye-diagram
 * and constellation points, and pressure and temperature readings. It also reads back the port,
 * the selected graph and the check-box states.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace LanraRex
{
    public interface IReceiverScreenView
    {

        event EventHandler<FormClosingEventArgs> FormClosingEvent;
        event EventHandler StartButtonPressed;

        event EventHandler SignalChart1_DataSelected;
        event EventHandler SignalChart2_DataSelected;

        event EventHandler IncreaseGain_ButtonEvent;
        event EventHandler DecreaseGain_ButtonEvent;
        event EventHandler AGC_CheckMarkStateChangeEvent;
        event EventHandler ShortInputCheckMarkChangedEvent;

        //update status update text box 2
        void UpdateStatusUpdateTextBox2(string textBox);
        void UpdateStatusUpdateTextBox(string textBox);

        //update signal chart
        void UpdateSignalChart1(double[] yValues);
        void UpdateSignalChart2(double[] yvalues);
        /// <summary>
        /// This overload takes time-stamped samples rather than bare y values.
        /// </summary>
        void UpdateSignalChart1(Tuple<DateTime, double>[] data);
        void UpdateSignalChartComboBoxSelections(string[] values);
        void ClearSignalCharts();

        string getChosen_COM_Port();

        //data grid view full of receiver data
        void UpdateDataGridView(RecieverDataGridValue[] values, string framestate);
        void SetAGCCheckMark(bool isChecked);
        string[] GetSelectedGraph();

        void UpdateEyeDiagramChart(double[] xvalues, double[] yvalues);

        void UpdateConstellationChart(double[] xvalues, double[] yValues);

        void UpdatePressureTempeartureCharts(double pressure, double temperature);

        void UpdatePressureTemperatureLabels(double pressure, double temperature);

        bool GetShortInputCheckMarkState();

        bool GetAGCEnabledCHeckMarkState();




    }
}
