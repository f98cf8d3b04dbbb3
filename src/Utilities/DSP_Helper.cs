/*
 * Extension methods that reduce a double array to its root-mean-square value and to its
 * peak-to-peak span.
 */
using System;
using System.Linq;

namespace Utilities
{
    public static class DSP_Helper
    {
        public static double RMS(this double[] values)
        {
            double mean = 0;
            foreach (double v in values)
            {
                mean += (v * v);
            }

            // An empty array divides zero by zero here, so RMS returns NaN.
            mean = mean / values.Length;
            return Math.Sqrt(mean);
        }

        public static double GetPkPk(this double[] x)
        {
            return x.Max() - x.Min();
        }
    }


}
