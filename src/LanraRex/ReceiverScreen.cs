/*
 * Windows Forms screen implementing IReceiverScreenView: port choice, start/stop, gain and AGC
 * controls, two signal charts with their data choices, the eye diagram, the constellation, the
 * pressure and temperature trends, the summary grid and two status boxes. Control events only raise
 * the view's events; the update methods may be called from any thread and wrap their changes in
 * InvokeIfRequired. The charts are drawn by the small Plot control below, because Mono's
 * DataVisualization chart cannot hold a series.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace LanraRex
{
    /// <summary>
    /// Program pairs it with a ReceiverScreenPresenter; the form keeps no state beyond what its
    /// controls and charts show.
    /// </summary>
    public class ReceiverScreen : Form, IReceiverScreenView
    {
        private ComboBox portComboBox = new ComboBox { Location = new Point(10, 10), Width = 120 };
        private Button startButton = new Button { Location = new Point(140, 9), Text = "Start / Stop", Width = 90 };
        private Button increaseGainButton = new Button { Location = new Point(240, 9), Text = "Gain Up", Width = 70 };
        private Button decreaseGainButton = new Button { Location = new Point(315, 9), Text = "Gain Down", Width = 75 };
        private CheckBox agcCheckBox = new CheckBox { Location = new Point(400, 10), Text = "AGC", Width = 60 };
        private CheckBox shortInputCheckBox = new CheckBox { Location = new Point(465, 10), Text = "Short Input", Width = 100 };
        private Label pressureLabel = new Label { Location = new Point(580, 14), Width = 160, Text = "Pressure: -" };
        private Label temperatureLabel = new Label { Location = new Point(745, 14), Width = 160, Text = "Temperature: -" };
        /// <summary>
        /// DropDownList limits the chart choices to listed items, so GetSelectedGraph gets a listed
        /// name or an empty string.
        /// </summary>
        private ComboBox chart1ComboBox = new ComboBox { Location = new Point(10, 40), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox chart2ComboBox = new ComboBox { Location = new Point(420, 40), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The Plot arguments are location, size, whether to draw dots instead of lines, and one
        /// name per series; the two signal charts each hold a single unnamed series at index 0.
        /// </summary>
        private Plot signalChart1 = new Plot(10, 65, 400, 200, false, "");
        private Plot signalChart2 = new Plot(420, 65, 400, 200, false, "");
        private Plot eyeDiagramChart = new Plot(10, 270, 400, 200, false, "Eye Diagram");
        private Plot constellationChart = new Plot(420, 270, 200, 200, true, "Constellation");
        /// <summary>
        /// Two names give two series: index 0 is pressure in blue and index 1 is temperature in
        /// red, each scaled to its own range.
        /// </summary>
        private Plot pressureTemperatureChart = new Plot(630, 270, 300, 200, false, "Pressure [bar]", "Temperature [C]");
        private DataGridView dataGridView = new DataGridView { Location = new Point(830, 40), Size = new Size(250, 225), ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
        private TextBox statusTextBox = new TextBox { Location = new Point(10, 480), Size = new Size(530, 150), Multiline = true, ScrollBars = ScrollBars.Vertical };
        private TextBox statusTextBox2 = new TextBox { Location = new Point(550, 480), Size = new Size(530, 150), Multiline = true, ScrollBars = ScrollBars.Vertical };

        /// <summary>
        /// The closing event passes the FormClosingEventArgs through unchanged to the presenter's
        /// handler.
        /// </summary>
        public event EventHandler<FormClosingEventArgs> FormClosingEvent;
        public event EventHandler StartButtonPressed;
        public event EventHandler SignalChart1_DataSelected;
        public event EventHandler SignalChart2_DataSelected;
        public event EventHandler IncreaseGain_ButtonEvent;
        public event EventHandler DecreaseGain_ButtonEvent;
        public event EventHandler AGC_CheckMarkStateChangeEvent;
        public event EventHandler ShortInputCheckMarkChangedEvent;

        public ReceiverScreen()
        {
            Text = "Receiver";
            ClientSize = new Size(1090, 640);
            Controls.AddRange(new Control[] { portComboBox, startButton, increaseGainButton, decreaseGainButton, agcCheckBox, shortInputCheckBox,
                pressureLabel, temperatureLabel, chart1ComboBox, chart2ComboBox, signalChart1, signalChart2, eyeDiagramChart,
                constellationChart, pressureTemperatureChart, dataGridView, statusTextBox, statusTextBox2 });
            dataGridView.Columns.Add("description", "Parameter");
            dataGridView.Columns.Add("value", "Value");

            portComboBox.DropDown += (s, e) =>
            {
                portComboBox.Items.Clear();
                portComboBox.Items.AddRange(SerialPort.GetPortNames());
            };
            startButton.Click += (s, e) => StartButtonPressed.Raise(this, e);
            increaseGainButton.Click += (s, e) => IncreaseGain_ButtonEvent.Raise(this, e);
            decreaseGainButton.Click += (s, e) => DecreaseGain_ButtonEvent.Raise(this, e);
            // Click fires only for the user's own change, not when incoming data sets the box.
            agcCheckBox.Click += (s, e) => AGC_CheckMarkStateChangeEvent.Raise(this, e);
            // Click runs after the CheckBox has toggled, so a handler that reads
            // GetShortInputCheckMarkState sees the new state.
            shortInputCheckBox.Click += (s, e) => ShortInputCheckMarkChangedEvent.Raise(this, e);
            // SelectionChangeCommitted fires only when the user picks an item, not when code
            // changes the selection.
            chart1ComboBox.SelectionChangeCommitted += (s, e) => SignalChart1_DataSelected.Raise(this, e);
            chart2ComboBox.SelectionChangeCommitted += (s, e) => SignalChart2_DataSelected.Raise(this, e);
            FormClosing += (s, e) => FormClosingEvent.Raise(this, e);
        }

        /// <summary>
        /// Without x values, the index is used as x, so y values {3, 5} become (0, 3) and (1, 5);
        /// any given x values must be at least as long as the y values. The points are built inside
        /// the lambda on the UI thread and replace series 0.
        /// </summary>
        private void SetPoints(Plot chart, double[] xValues, double[] yValues)
        {
            chart.InvokeIfRequired(() => chart.SetPoints(0, Enumerable.Range(0, yValues.Length).Select(i => new PointF(xValues == null ? i : (float)xValues[i], (float)yValues[i]))));
        }

        private void AppendText(TextBox textBox, string text)
        {
            // No line break is added, so callers include their own.
            textBox.InvokeIfRequired(() => textBox.AppendText(text));
        }

        public void UpdateStatusUpdateTextBox2(string textBox)
        {
            AppendText(statusTextBox2, textBox);
        }

        public void UpdateStatusUpdateTextBox(string textBox)
        {
            AppendText(statusTextBox, textBox);
        }

        public void UpdateSignalChart1(double[] yValues)
        {
            SetPoints(signalChart1, null, yValues);
        }

        public void UpdateSignalChart2(double[] yvalues)
        {
            SetPoints(signalChart2, null, yvalues);
        }

        /// <summary>
        /// Times become OLE Automation dates, which are days held as a double, so the plot scales
        /// them like any other x value; points are drawn in the order given.
        /// </summary>
        public void UpdateSignalChart1(Tuple<DateTime, double>[] data)
        {
            signalChart1.InvokeIfRequired(() => signalChart1.SetPoints(0, data.Select(p => new PointF((float)p.Item1.ToOADate(), (float)p.Item2))));
        }

        public void UpdateSignalChartComboBoxSelections(string[] values)
        {
            // Each call appends, so calling it twice lists every name twice; it touches the combo
            // boxes without InvokeIfRequired.
            chart1ComboBox.Items.AddRange(values);
            chart2ComboBox.Items.AddRange(values);
        }

        public void ClearSignalCharts()
        {
            // Empty point lists leave the charts blank, since OnPaint skips series with no
            // drawable points and these series have empty names.
            signalChart1.InvokeIfRequired(() => signalChart1.SetPoints(0, new PointF[0]));
            signalChart2.InvokeIfRequired(() => signalChart2.SetPoints(0, new PointF[0]));
        }

        /// <summary>
        /// Null when no port was picked, which the presenter ignores.
        /// </summary>
        public string getChosen_COM_Port()
        {
            return portComboBox.SelectedItem == null ? null : portComboBox.SelectedItem.ToString();
        }

        public void UpdateDataGridView(RecieverDataGridValue[] values, string framestate)
        {
            // The grid is rebuilt on each update: one row per value, shown with up to four
            // decimals (1.23456 becomes 1.2346), then the frame state as the last row.
            dataGridView.InvokeIfRequired(() =>
            {
                dataGridView.Rows.Clear();
                foreach (RecieverDataGridValue value in values)
                {
                    dataGridView.Rows.Add(value.description, value.value.ToString("0.####"));
                }
                dataGridView.Rows.Add("Frame State", framestate);
            });
        }

        public void SetAGCCheckMark(bool isChecked)
        {
            agcCheckBox.InvokeIfRequired(() => agcCheckBox.Checked = isChecked);
        }

        public string[] GetSelectedGraph()
        {
            // Chart 1's choice comes first, then chart 2's.
            return new string[] { chart1ComboBox.Text, chart2ComboBox.Text };
        }

        public void UpdateEyeDiagramChart(double[] xvalues, double[] yvalues)
        {
            SetPoints(eyeDiagramChart, xvalues, yvalues);
        }

        public void UpdateConstellationChart(double[] xvalues, double[] yValues)
        {
            SetPoints(constellationChart, xvalues, yValues);
        }

        public void UpdatePressureTempeartureCharts(double pressure, double temperature)
        {
            pressureTemperatureChart.InvokeIfRequired(() =>
            {
                // Each call adds one point per series, with x equal to that series' point count;
                // the trend keeps growing, because no point is ever removed.
                pressureTemperatureChart.AddY(0, pressure);
                pressureTemperatureChart.AddY(1, temperature);
            });
        }

        public void UpdatePressureTemperatureLabels(double pressure, double temperature)
        {
            // Both labels are set in one marshalled call, since they belong to the same UI thread.
            pressureLabel.InvokeIfRequired(() =>
            {
                pressureLabel.Text = "Pressure: " + pressure.ToString("0.###") + " bar";
                temperatureLabel.Text = "Temperature: " + temperature.ToString("0.##") + " C";
            });
        }

        public bool GetShortInputCheckMarkState()
        {
            // Both check-box getters read the control directly, without InvokeIfRequired.
            return shortInputCheckBox.Checked;
        }

        public bool GetAGCEnabledCHeckMarkState()
        {
            return agcCheckBox.Checked;
        }
    }

    /// <summary>
    /// A plain chart drawn with GDI+: each named series is scaled to its own range and drawn as a
    /// line, broken at NaN values, or as dots.
    /// </summary>
    public class Plot : Panel
    {
        /// <summary>
        /// True draws each point as a dot instead of joining the points with lines.
        /// </summary>
        private readonly bool dots;
        private readonly string[] names;
        /// <summary>
        /// There is one point list per name, and the array is sized from the names once, so indexes
        /// passed to SetPoints and AddY must be below the name count.
        /// </summary>
        private readonly List<PointF>[] series;
        /// <summary>
        /// Series s is painted in colors[s], so a Plot can draw at most two series.
        /// </summary>
        private static readonly Color[] colors = { Color.Blue, Color.Red };

        public Plot(int x, int y, int width, int height, bool dots, params string[] names)
        {
            Location = new Point(x, y);
            Size = new Size(width, height);
            BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
            // Double buffering stops the flicker of the repaints that each Invalidate requests.
            DoubleBuffered = true;
            this.dots = dots;
            this.names = names;
            series = names.Select(n => new List<PointF>()).ToArray();
        }

        public void SetPoints(int index, IEnumerable<PointF> points)
        {
            // The points are copied into a new list, so later changes to the caller's sequence do
            // not reach the chart; Invalidate only schedules a repaint.
            series[index] = points.ToList();
            Invalidate();
        }

        public void AddY(int index, double y)
        {
            // The first value gets x 0, the next gets x 1, and so on.
            series[index].Add(new PointF(series[index].Count, (float)y));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int s = 0; s < series.Length; s++)
            {
                using (Pen pen = new Pen(colors[s]))
                using (Brush brush = new SolidBrush(colors[s]))
                {
                    // Legends stack 14 px apart, with series 0 at y 4 and series 1 at y 18.
                    e.Graphics.DrawString(names[s], Font, brush, 4, 4 + 14 * s);
                    // Only drawable points decide the ranges; the loop below still walks every
                    // point so that skipped points can break the line.
                    PointF[] finite = series[s].Where(IsDrawn).ToArray();
                    if (finite.Length == 0)
                    {
                        // A series with no drawable points shows only its legend.
                        continue;
                    }
                    float minX = finite.Min(p => p.X), maxX = finite.Max(p => p.X), minY = finite.Min(p => p.Y), maxY = finite.Max(p => p.Y);
                    PointF? previous = null;
                    foreach (PointF p in series[s])
                    {
                        if (!IsDrawn(p))
                        {
                            // Dropping the previous point breaks the line at the skipped value.
                            previous = null;
                            continue;
                        }
                        // x maps from 5 to Width - 7, and y maps from Height - 7 at minY up to 33
                        // at maxY, leaving the top for the legends; with a 200 px height, minY
                        // lands at 193 and maxY at 33. The 1e-9 floor avoids dividing by zero when
                        // all values are equal, which puts every point at the bottom.
                        PointF point = new PointF(5 + (p.X - minX) / Math.Max(maxX - minX, 1e-9f) * (Width - 12),
                            Height - 7 - (p.Y - minY) / Math.Max(maxY - minY, 1e-9f) * (Height - 40));
                        if (dots)
                        {
                            e.Graphics.FillEllipse(brush, point.X - 2, point.Y - 2, 4, 4);
                        }
                        else if (previous.HasValue)
                        {
                            e.Graphics.DrawLine(pen, previous.Value, point);
                        }
                        previous = point;
                    }
                    // The range label reads, for example, "0.5 .. 2.125" and sits at mid-width on
                    // the legend's row.
                    e.Graphics.DrawString(minY.ToString("0.###") + " .. " + maxY.ToString("0.###"), Font, brush, Width / 2, 4 + 14 * s);
                }
            }
        }

        /// <summary>
        /// NaN and infinite values are not drawn and break the line.
        /// </summary>
        private static bool IsDrawn(PointF p)
        {
            // Only Y is checked; x values are taken as they come.
            return !float.IsNaN(p.Y) && !float.IsInfinity(p.Y);
        }
    }
}
