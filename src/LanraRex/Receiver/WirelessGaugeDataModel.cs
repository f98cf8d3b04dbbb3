/*
 * Holds a series of time-stamped gauge readings. The receiver screen fills it with generated data
 * so that chart 1 shows something before a receiver is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraRex.Receiver
{
    public class WirelessGaugeDataModel
    {
        List<DateTime> times = new List<DateTime>();
        List<double> pressures = new List<double>();
        List<double> temperatures = new List<double>();

        /// <summary>
        /// One reading a minute for the last hour, newest first as a receiver lists them: pressure
        /// around 100 bar and temperature around 60 C, with a slow swing and some noise.
        /// </summary>
        public void GenerateFakeData()
        {
            Random random = new Random();
            DateTime now = DateTime.Now;
            times.Clear();
            pressures.Clear();
            temperatures.Clear();
            for (int i = 0; i < 60; i++)
            {
                times.Add(now.AddMinutes(-i));
                pressures.Add(100 + 5 * Math.Sin(i / 10.0) + random.NextDouble());
                temperatures.Add(60 + 2 * Math.Cos(i / 15.0) + 0.1 * random.NextDouble());
            }
        }

        /// <summary>
        /// Pairs each reading of the chosen kind with its time, sorted oldest first when asked.
        /// </summary>
        public Tuple<DateTime, double>[] GetTimeVsDateTime(WirelessGaugeDataTypes dataType, bool isOldestFirst)
        {
            List<double> values = dataType == WirelessGaugeDataTypes.pressure ? pressures : temperatures;
            var data = times.Select((t, i) => Tuple.Create(t, values[i]));
            if (isOldestFirst)
            {
                data = data.OrderBy(d => d.Item1);
            }
            return data.ToArray();
        }
    }
}
