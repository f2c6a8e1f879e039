/*
 * Provides numeric helpers for speed and voltage measurements: a Hann-windowed sinc low-pass
 * filter that extrapolates linearly past both ends, a least-squares polynomial fit without a
 * constant term, and an FFT-based estimate of the dominant frequency, amplitude and phase of three
 * channels. calcLosses turns a speed trace into a per-sample J·α·ω series, fits it through
 * interpolateFunc and LSqrDll, and stores the coefficients in the static interpolCoeff, which
 * InterpolFunc then evaluates. calcLosses must therefore run before InterpolFunc, and every caller
 * shares that one array. findFundamental zero-pads each channel and transforms it in place with
 * four1.
 */
namespace SolmeMex;

using System;

class AuxFunctions
{
    /// <summary>
    /// Shared fit coefficients for the powers x^1..x^5, written by calcLosses and read by
    /// InterpolFunc; calcLosses zeroes all five before copying, so orders the fit did not produce
    /// contribute nothing.
    /// </summary>
    public static double[] interpolCoeff = new double[5];
    /// <summary>
    /// Wraps a1 - a2 into [0, 360) with one correction each way, e.g. 10 - 350 = -340 becomes 20;
    /// differences at or below -360 or at or above 720 stay outside that range.
    /// </summary>
    private static double AngleDiff(double a1, double a2)
    {
        double diff;

        diff = a1 - a2;
        if (diff >= 360)
        {
            diff -= 360;
        }
        if (diff < 0)
        {
            diff += 360;
        }

        return diff; // absolute diff !!!!!!
    }

    /// <summary>
    /// Evaluates c0·x + c1·x² + … + c4·x⁵ with no constant term, so the result at x = 0 is 0. x
    /// must use the fit's scaling (speed/1000 from calcLosses). Example: coefficients {2, 0.5, 0,
    /// 0, 0} at x = 2 give 4 + 2 = 6.
    /// </summary>
    public static double InterpolFunc(double x)
    {
        double x1, x2, x3, x4, x5;

        x1 = x;
        x2 = x1 * x1;
        x3 = x2 * x1;
        x4 = x3 * x1;
        x5 = x4 * x1;

        return interpolCoeff[0] * x1 + interpolCoeff[1] * x2 + interpolCoeff[2] * x3 + interpolCoeff[3] * x4 + interpolCoeff[4] * x5;
    }

    /// <summary>
    /// FIR low-pass with 2·width+1 taps: a sinc whose argument is stretched by period, times a Hann
    /// window, normalised by the tap sum so a constant input passes unchanged. Samples past either
    /// end are extrapolated linearly, so the output keeps the input's length without edge droop.
    /// val must be non-empty.
    /// </summary>
    public static double[] lowpass(double[] val, int width, double period)
    {
        double delta_start, delta_end;
        double start_val, end_val;
        double[] coeff = new double[2 * width + 1];
        double[] l_ret_val = new double[val.Length];
        double scaling = 0.0;
        int k;

        // Edge slopes come from the first and last width samples; if the series is not longer than
        // width, the slopes are 0 and the edges are held flat at the first and last value.
        if (val.Length > width)
        {
            delta_start = (val[width - 1] - val[0]) / width;
            delta_end = (val[val.Length - 1] - val[val.Length - width - 1]) / width;
        }
        else
        {
            delta_start = 0.0;
            delta_end = 0.0;
        }
        start_val = val[0];
        end_val = val[val.Length - 1];

        for (k = 0; k < 2 * width + 1; k++)
        {
            double sinc_arg, win;

            // Hann weight for offset k - width: 0 at both ends (offset ±width), 0.5 at ±width/2
            // and 1 at the centre, e.g. for width 2 the weights are 0, 0.5, 1, 0.5, 0.
            win = 0.5 * (Math.Cos(((-width + k) * Math.PI / width)) + 1);
            sinc_arg = ((-width + k) * Math.PI / width) * period;
            // The argument is 0 at the centre tap (and at every tap if period is 0), where
            // sin(x)/x takes its limit 1 instead of 0/0.
            if (sinc_arg == 0.0)
            {
                scaling += coeff[k] = 1.0 * win;
            }
            else
            {
                scaling += coeff[k] = (Math.Sin(sinc_arg) / sinc_arg) * win;
            }
        }
        for (int i = 0; i < val.Length; i++)
        {
            double l_pval;

            l_pval = 0;
            for (int l = 0; l < (2 * width + 1); l++)
            {
                int w_offset;
                double val_l;

                w_offset = +l - width;
                // Left extrapolation: offset -2 before the start gives start_val - 2·delta_start.
                if ((i + w_offset) < 0)
                {
                    val_l = (i + w_offset) * delta_start + start_val;
                }
                else if ((i + w_offset) >= val.Length)
                {
                    // Right extrapolation: one step past the end gives end_val + delta_end.
                    val_l = (i + w_offset - (val.Length - 1)) * delta_end + end_val;
                }
                else
                {
                    val_l = val[i + w_offset];
                }
                // Dividing by scaling makes the effective taps sum to 1.
                l_pval += coeff[l] / scaling * val_l;
            }

            l_ret_val[i] = l_pval;
        }

        return l_ret_val;
    }

    /// <summary>
    /// Fits over the whole vector with unscaled x and no ignored window; because the row loop stops
    /// before EndIndex, the last sample is not used.
    /// </summary>
    static private double[] interpolateFunc(ref double[] x_vector, ref double[] y_vector, int interpolOrder)
    {
        return interpolateFunc(ref x_vector, 1, ref y_vector, interpolOrder, 0, x_vector.Length - 1, -1, -1);
    }
    /// <summary>
    /// Builds a least-squares system whose rows are samples in [StartIndex, EndIndex) outside
    /// (StartIgnore, EndIgnore] and whose columns are (x·x_factor)^1..^interpolOrder, then solves
    /// it with LSqrDll.DoLSqr from a sparse matrix and its transpose.
    /// </summary>
    static private double[] interpolateFunc(ref double[] x_vector, double x_factor, ref double[] y_vector, int interpolOrder, int StartIndex, int EndIndex, int StartIgnore, int EndIgnore)
    {
        // Row count is the range length minus the ignored count, at least 1. Example: range 0..100
        // with StartIgnore 10 and EndIgnore 20 drops indices 11..20, giving 100 - 10 = 90 rows;
        // with -1, -1 nothing is dropped.
        int meas_cnt_ = Math.Max(EndIndex - StartIndex - Math.Max(Math.Min(EndIgnore, EndIndex - 1) - StartIgnore, 0), 1);
        double[,] dInterpolWert_vals = new double[meas_cnt_, interpolOrder];
        double[] dInterpolWert = new double[meas_cnt_];
        int meas_cnt = 0;

        for (int intp_index = StartIndex; intp_index < EndIndex; intp_index++)
        {
            if ((intp_index <= StartIgnore) || (intp_index > EndIgnore))
            {
                // n starts at the scaled x and is multiplied by it once per column, so column k
                // holds the power k+1.
                double n = x_vector[intp_index] * x_factor;
                for (int k = 0; k < interpolOrder; k++)
                {
                    dInterpolWert_vals[meas_cnt, k] = n;
                    n *= x_vector[intp_index] * x_factor;
                }
                dInterpolWert[meas_cnt] = y_vector[intp_index];
                meas_cnt++;
            }
        }
        LSqrSparseMatrix dInterpolWert_vals_sparse = LSqrSparseMatrix.FromDenseMatrix(dInterpolWert_vals);
        LSqrSparseMatrix dInterpolWert_vals_AT_sparse = LSqrSparseMatrix.TransposeFromDenseMatrix(dInterpolWert_vals);
        // The final argument grows with the matrix size: rows + columns + 5000.
        return LSqrDll.DoLSqr(interpolOrder, dInterpolWert_vals_sparse, dInterpolWert_vals_AT_sparse, dInterpolWert, dInterpolWert_vals.GetLength(0) + dInterpolWert_vals.GetLength(1) + 5000);
    }

    /// <summary>
    /// Returns a 2 × (Length-1) array: row 0 is speed/1000 and row 1 is the J·α·ω series with the
    /// ignored window set to 0; as a side effect it refits interpolCoeff. EndInd must not exceed
    /// s_smooth.Length - 1, since the fitted y vector is one shorter than the speeds.
    /// </summary>
    public static double[,] calcLosses(ref double[] s_smooth,
                                       double deltaT,
                                       double J,
                                       int StartInd, int EndInd, int interpolOrder, int StartIgnoreInd, int EndIgnoreInd)
    {
        double[] accelTrq_smooth = new double[s_smooth.Length - 1];
        double[] deltaS_smooth = new double[s_smooth.Length - 1];
        double[,] MotorTrqList = new double[2, s_smooth.Length - 1];
        for (int i = 0; (i < s_smooth.Length - 1); i++)
        {
            // The speed drop per step, divided by 60 and by deltaT, is positive while the speed
            // falls. Example: 3000 → 2994 with deltaT 0.01 gives 6 / 0.6 = 10.
            deltaS_smooth[i] = (s_smooth[i] - s_smooth[i + 1]) / (60.0 * deltaT);
            // 2π·deltaS is the angular deceleration and 2π·s/60 the angular speed, so the product
            // times J is the rate at which kinetic energy falls. Example: s = 3000 and deltaS = 10
            // give 62.83 · 314.16 · J, i.e. 19.74 for J = 0.001.
            accelTrq_smooth[i] = (2.0 * Math.PI * deltaS_smooth[i] * 2.0 * Math.PI * s_smooth[i] / 60.0) * J;

            // Speed is divided by 1000, the same 0.001 factor passed to the fit, so row 0 can be
            // fed straight into InterpolFunc.
            MotorTrqList[0, i] = s_smooth[i] / 1000.0;
            // Samples in (StartIgnoreInd, EndIgnoreInd] are reported as 0 here and are also left
            // out of the fit below.
            if ((i <= StartIgnoreInd) || (i > EndIgnoreInd))
            {
                MotorTrqList[1, i] = accelTrq_smooth[i];
            }
            else
            {
                MotorTrqList[1, i] = 0.0;
            }
        }

        double[] r = interpolateFunc(ref s_smooth, 0.001, ref accelTrq_smooth, interpolOrder, StartInd, EndInd, StartIgnoreInd, EndIgnoreInd);

        interpolCoeff[0] = interpolCoeff[1] = interpolCoeff[2] = interpolCoeff[3] = interpolCoeff[4] = 0.0;
        // Umkopieren von double[] r nach interpolCoeff[]
        for (int i = 0; i < r.Length; i++)
        {
            interpolCoeff[i] = r[i];
        }

        return MotorTrqList;
    }

    /// <summary>
    /// For measurement meas, finds the peak FFT bin of each of the three channels of
    /// phaseVolt[channel, meas, sample] and averages the three bins. For each channel it returns
    /// frequency, amplitude, phase in degrees, and amplitude / (2π·frequency).
    /// </summary>
    static public double[,] findFundamental(ref double[,,] phaseVolt, double SamplingFrequency, int meas)
    {
        int Nmax;
        int sample_max;
        int sample_index;
        double[] data_buf0;
        double[] data_buf1;
        double[] data_buf2;
        int res0, res1, res2;
        double max0, max1, max2;
        double[,] phasenVolt_val = new double[3, 4];

        Nmax = phaseVolt.GetLength(2);
        // The buffers hold 4·Nmax complex points as interleaved re/im doubles; four1 is a radix-2
        // transform, so Nmax must be a power of two.
        sample_max = 2 * Nmax * 4;
        data_buf0 = new double[sample_max];
        data_buf1 = new double[sample_max];
        data_buf2 = new double[sample_max];

        // Real samples fill the first Nmax points and zeros the rest; this fourfold padding makes
        // the bins four times finer without changing the peak magnitude.
        for (int i_index = 0; i_index < sample_max / 2; i_index++)
        {
            if (i_index < Nmax)
            {
                data_buf0[i_index * 2] = phaseVolt[0, meas, i_index]; // Re   - U1
                data_buf0[i_index * 2 + 1] = 0.0;                   // Imag -

                data_buf1[i_index * 2] = phaseVolt[1, meas, i_index]; // Re   - U2
                data_buf1[i_index * 2 + 1] = 0.0;                   // Imag -

                data_buf2[i_index * 2] = phaseVolt[2, meas, i_index]; // Re   - V1
                data_buf2[i_index * 2 + 1] = 0.0;                   // Imag -
            }
            else
            {
                data_buf0[i_index * 2] = 0.0;                   // Re   - U1
                data_buf0[i_index * 2 + 1] = 0.0;                   // Imag -

                data_buf1[i_index * 2] = 0.0;                   // Re   - U2
                data_buf1[i_index * 2 + 1] = 0.0;                   // Imag -

                data_buf2[i_index * 2] = 0.0;                   // Re   - V1
                data_buf2[i_index * 2 + 1] = 0.0;                   // Imag -
            }
        }
        four1(ref data_buf0);
        four1(ref data_buf1);
        four1(ref data_buf2);

        max0 = 0.0;
        res0 = 0;
        max1 = 0.0;
        res1 = 0;
        max2 = 0.0;
        res2 = 0;
        // Scans bins 0 to N/2 - 1, where N = sample_max/2 complex points, i.e. the non-negative
        // frequencies; on a tie the first bin is kept.
        for (int i_index = 0; i_index < sample_max / 4; i_index++)
        {
            double n;

            n = data_buf0[i_index * 2] * data_buf0[i_index * 2] + data_buf0[i_index * 2 + 1] * data_buf0[i_index * 2 + 1];
            if (n > max0)
            {
                res0 = i_index;
                max0 = n;
            }
            n = data_buf1[i_index * 2] * data_buf1[i_index * 2] + data_buf1[i_index * 2 + 1] * data_buf1[i_index * 2 + 1];
            if (n > max1)
            {
                res1 = i_index;
                max1 = n;
            }
            n = data_buf2[i_index * 2] * data_buf2[i_index * 2] + data_buf2[i_index * 2 + 1] * data_buf2[i_index * 2 + 1];
            if (n > max2)
            {
                res2 = i_index;
                max2 = n;
            }
        }
        // The cast applies to 1.5 + sum before the integer division by 3. Example: bins 100, 101,
        // 101 give (int)303.5 = 303, and 303 / 3 = 101; bins 100, 100, 101 give 302 / 3 = 100.
        sample_index = (int)(1.5 + res0 + res1 + res2) / 3;

        // Bin to frequency is fs·bin/N. Example: Nmax 1024 gives N = 4096, so fs = 10000 and bin
        // 41 give 100.1 Hz.
        phasenVolt_val[0, 0] = SamplingFrequency * sample_index / (sample_max / 2);
        // A sinusoid of amplitude A over Nmax real samples peaks at about A·Nmax/2, so scaling by
        // 2/Nmax recovers A.
        phasenVolt_val[0, 1] = 2 * Math.Sqrt(data_buf0[sample_index * 2] * data_buf0[sample_index * 2] + data_buf0[sample_index * 2 + 1] * data_buf0[sample_index * 2 + 1]) / Nmax;
        phasenVolt_val[1, 0] = SamplingFrequency * sample_index / (sample_max / 2);
        phasenVolt_val[1, 1] = 2 * Math.Sqrt(data_buf1[sample_index * 2] * data_buf1[sample_index * 2] + data_buf1[sample_index * 2 + 1] * data_buf1[sample_index * 2 + 1]) / Nmax;
        phasenVolt_val[2, 0] = SamplingFrequency * sample_index / (sample_max / 2);
        phasenVolt_val[2, 1] = 2 * Math.Sqrt(data_buf2[sample_index * 2] * data_buf2[sample_index * 2] + data_buf2[sample_index * 2 + 1] * data_buf2[sample_index * 2 + 1]) / Nmax;

        // Phase comes from four1's forward sign convention (negative exponent), converted to
        // degrees.
        phasenVolt_val[0, 2] = 180.0 / Math.PI * Math.Atan2(data_buf0[sample_index * 2 + 1], data_buf0[sample_index * 2]);
        phasenVolt_val[1, 2] = 180.0 / Math.PI * Math.Atan2(data_buf1[sample_index * 2 + 1], data_buf1[sample_index * 2]);
        phasenVolt_val[2, 2] = 180.0 / Math.PI * Math.Atan2(data_buf2[sample_index * 2 + 1], data_buf2[sample_index * 2]);

        // If the peak is at bin 0, the frequency is 0 and this column becomes infinity or NaN.
        phasenVolt_val[0, 3] = phasenVolt_val[0, 1] / (2 * Math.PI * phasenVolt_val[0, 0]);
        phasenVolt_val[1, 3] = phasenVolt_val[1, 1] / (2 * Math.PI * phasenVolt_val[1, 0]);
        phasenVolt_val[2, 3] = phasenVolt_val[2, 1] / (2 * Math.PI * phasenVolt_val[2, 0]);

        return phasenVolt_val;
    }

    // fast fourier transformation
    static private void four1(ref double[] data)
    {
        // In-place, unnormalised forward FFT on interleaved re/im data. It first reorders the data
        // into bit-reversed order, then runs butterfly stages of doubling span. The complex count
        // data.Length/2 must be a power of two.
        long n, mmax, m, j, istep, i;
        double wtemp, wr, wpr, wpi, wi, theta;
        double tempr, tempi;
        int nn = data.Length / 2;

        // n counts doubles; loop indices are 1-based, hence the i - 1 and j - 1 accesses.
        n = nn << 1;
        j = 1;
        // Bit-reversal permutation: j tracks the reversed index of i and pairs are swapped only
        // once, when j > i.
        for (i = 1; i < n; i += 2)
        {
            if (j > i)
            {
                double n1;

                n1 = data[j - 1];
                data[j - 1] = data[i - 1];
                data[i - 1] = n1;
                n1 = data[j];
                data[j] = data[i];
                data[i] = n1;
            }
            m = nn;
            while (m >= 2 && j > m)
            {
                j -= m;
                m >>= 1;
            }
            j += m;
        }
        // Each stage combines sub-transforms of span mmax doubles into transforms of span istep =
        // 2·mmax, until the span reaches n.
        mmax = 2;
        while (n > mmax)
        {
            istep = mmax << 1;
            // theta is -2π divided by the span in doubles; the minus sign makes this a forward
            // transform.
            theta = -6.283185307179586 / mmax;
            wtemp = Math.Sin(0.5f * theta);
            // wpr = cos θ - 1 and wpi = sin θ drive a recurrence that rotates the twiddle factor
            // without calling sin or cos for every m.
            wpr = -2.0 * wtemp * wtemp;
            wpi = Math.Sin(theta);
            wr = 1.0;
            wi = 0.0;
            for (m = 1; m < mmax; m += 2)
            {
                i = m;
                while (i <= n)
                {
                    j = i + mmax;
                    tempr = wr * data[j - 1] - wi * data[j];
                    tempi = wr * data[j] + wi * data[j - 1];
                    data[j - 1] = data[i - 1] - tempr;
                    data[j] = data[i] - tempi;
                    data[i - 1] += tempr;
                    data[i] += tempi;
                    i += istep;
                }
                wtemp = wr;
                // Multiplies (wr, wi) by e^{iθ} through the recurrence; wtemp holds the old wr
                // that the wi update needs.
                wr += wr * wpr - wi * wpi;
                wi += wi * wpr + wtemp * wpi;
            }
            mmax = istep;
        }
    }
}
