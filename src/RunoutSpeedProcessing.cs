using System;

namespace PriviDex.DataProcessing
{
    /// <summary>
    /// Processing of a runout (spin-down) speed record: deceleration against speed and the lift-off
    /// point of the bearings.
    /// </summary>
    static class RunoutSpeedProcessing
    {
        /// <summary>
        /// Derives the deceleration against speed from the raw speed array (rpm, one sample every
        /// dT s) and finds the lift-off point. Going down in speed from the start of the runout,
        /// above minSpeed, the lift-off region starts at the lowest deceleration after which the
        /// deceleration rises by more than relThreshold (0.3 = 30 %); the lift-off is where it then
        /// rises most steeply against the falling speed.
        /// </summary>
        /// <param name="speedOut">speed (rpm) smoothed over the derivative window, one value per sample</param>
        /// <param name="accel">acceleration (rpm/s, negative while spinning down), one value per sample</param>
        /// <param name="startIndex">index where the lift-off region starts in speedOut/accel; 0 when no lift-off is found</param>
        public static void GetLiftoff(double[] speed, double dT, double minSpeed, out double liftoffSpeed, out double liftoffDecel,
            out int startIndex, out double[] speedOut, out double[] accel, double relThreshold)
        {
            int n = speed.Length;
            speedOut = new double[n];
            accel = new double[n];
            // The noise of a differentiated speed is reduced by a straight-line fit over
            // 2 * halfWidth + 1 samples (fewer at both ends), a hundredth of the record on each side.
            int halfWidth = Math.Max(1, n / 100);
            for (int i = 0; i < n; i++)
            {
                int first = Math.Max(0, i - halfWidth);
                int last = Math.Min(n - 1, i + halfWidth);
                double meanIndex = 0.5 * (first + last);
                double meanSpeed = 0, sxy = 0, sxx = 0;
                for (int k = first; k <= last; k++)
                {
                    meanSpeed += speed[k];
                }
                meanSpeed /= (last - first + 1);
                for (int k = first; k <= last; k++)
                {
                    sxy += (k - meanIndex) * (speed[k] - meanSpeed);
                    sxx += (k - meanIndex) * (k - meanIndex);
                }
                double slope = (sxx > 0) ? sxy / sxx : 0;
                speedOut[i] = meanSpeed + slope * (i - meanIndex);
                accel[i] = slope / dT;
            }

            liftoffSpeed = double.NaN;
            liftoffDecel = double.NaN;
            startIndex = 0;
            double minDecel = double.PositiveInfinity;
            int minIndex = 0;
            for (int i = 0; (i < n) && (speedOut[i] > minSpeed); i++)
            {
                double decel = -accel[i];
                if (decel < minDecel)
                {
                    minDecel = decel;
                    minIndex = i;
                }
                else if ((minDecel > 0) && (decel > (1.0 + relThreshold) * minDecel))
                {
                    // Stays 0 (none found) when the lowest deceleration is the first sample: the
                    // record starts below the lift-off.
                    startIndex = minIndex;
                    break;
                }
            }
            if (startIndex > 0)
            {
                // The lift-off is the steepest rise of the deceleration against the falling speed
                // after the start of the rise, each taken over the derivative window.
                int liftoffIndex = startIndex;
                double steepest = 0;
                for (int i = startIndex; (i + halfWidth < n) && (speedOut[i + halfWidth] > minSpeed); i++)
                {
                    int before = Math.Max(0, i - halfWidth);
                    double fall = speedOut[before] - speedOut[i + halfWidth];
                    double rise = (fall > 0) ? (accel[before] - accel[i + halfWidth]) / fall : 0;
                    if (rise > steepest)
                    {
                        steepest = rise;
                        liftoffIndex = i;
                    }
                }
                liftoffSpeed = speedOut[liftoffIndex];
                liftoffDecel = accel[liftoffIndex];
            }
        }
    }
}
