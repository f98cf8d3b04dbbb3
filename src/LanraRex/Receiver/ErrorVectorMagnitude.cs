/*
 * Error vector magnitude of one received symbol against the nearest ideal point of the receiver's
 * two-point constellation, at +1 and -1 on the in-phase axis.
 */
using System;

namespace LanraRex.Receiver
{
    public class ErrorVectorMagnitude
    {
        /// <summary>
        /// Returns the distance to the nearest ideal point in percent of the ideal amplitude; a
        /// symbol exactly on +1 or -1 gives 0.
        /// </summary>
        public double GetEVM(double qPoint, double iPoint)
        {
            double iError = Math.Abs(iPoint) - 1.0;
            return 100.0 * Math.Sqrt(iError * iError + qPoint * qPoint);
        }
    }
}
