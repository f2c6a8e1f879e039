/*
 * Collects three-phase voltage samples for several measurement runs and stores each sample after
 * removing the common offset of its three values. AuxFunctions.findFundamental turns the stored
 * samples into fundamental frequency, flux and angle figures. The constructor wires an OxyPlot
 * model into the given view. InitArrays must then size the storage before setPhaseVolt is called
 * and before dTMeas is filled for each run. evaluate averages results over all runs, display plots
 * one run and returns its own result, and SaveData writes the samples as text.
 */
using System.IO;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace SolmeMex
{
    class FluxLinkage
    {
        /// <summary>
        /// One set of fundamental values: a frequency, plus a flux and an angle in degrees for each
        /// phase. evaluate fills it with run averages and with angles relative to phase A, while
        /// display fills it with one run's angles as found.
        /// </summary>
        public class FluxLinkageResult
        {
            public double Frequency;

            public double FluxA;
            public double FluxB;
            public double FluxC;

            public double AngleA;
            public double AngleB;
            public double AngleC;

            public FluxLinkageResult()
            {
                FluxA = 0;
                FluxB = 0;
                FluxC = 0;
                AngleA = 0;
                AngleB = 0;
                AngleC = 0;
            }

            /// <summary>
            /// Brings A minus B into [0, 360) and then folds it into [60, 180). Example: AngleA 0
            /// and AngleB 240 give -240, then 120, then 180 % 120 + 60 = 120. A difference of 10
            /// gives 130, and a difference of 0 gives 120.
            /// </summary>
            public double RelAngleAB()
            {
                double angle = AngleA - AngleB;
                if (angle < 0) angle += 360;
                return (angle + 60) % 120 + 60;
            }

            /// <summary>
            /// Same folding as RelAngleAB, applied to B minus C.
            /// </summary>
            public double RelAngleBC()
            {
                double angle = AngleB - AngleC;
                if (angle < 0) angle += 360;
                return (angle + 60) % 120 + 60;
            }

            /// <summary>
            /// Same folding as RelAngleAB, applied to C minus A.
            /// </summary>
            public double RelAngleCA()
            {
                double angle = AngleC - AngleA;
                if (angle < 0) angle += 360;
                return (angle + 60) % 120 + 60;
            }
        }

        #region Members

        PlotModel pm_phasevoltages;
        LineSeries ls_pha;
        LineSeries ls_phb;
        LineSeries ls_phc;

        /// <summary>
        /// Both stay 0 until InitArrays sets them, and the loops in evaluate, display and SaveData
        /// run over them.
        /// </summary>
        int _nrOfMeasurements;
        int _nrOfMeasPoints;
        /// <summary>
        /// Indexed [phase 0..2, run, sample] and null until InitArrays.
        /// </summary>
        double[,,] _phaseVolts;

        /// <summary>
        /// Sample interval of each run in seconds, filled by the caller; 1 / dTMeas[run] is the
        /// rate handed to findFundamental.
        /// </summary>
        public double[] dTMeas;

        #endregion
            
        #region Constructor

        public FluxLinkage(ref OxyPlot.WindowsForms.PlotView plot_flux)
        {
            InitPlot(ref plot_flux);
            _nrOfMeasurements = 0;
            dTMeas = null;
            _phaseVolts = null;
        }

        private void InitPlot(ref OxyPlot.WindowsForms.PlotView plot_flux)
        {
            pm_phasevoltages = new PlotModel();
    
            plot_flux.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            plot_flux.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            pm_phasevoltages.Legends.Add(new OxyPlot.Legends.Legend { LegendSymbolLength = 30, LegendPosition = OxyPlot.Legends.LegendPosition.RightTop });
            pm_phasevoltages.IsLegendVisible = false;

            LinearAxis voltageAxis = new LinearAxis()
            {
                Title = "Phase voltage",
                Unit = "V",
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            pm_phasevoltages.Axes.Add(voltageAxis);

            LinearAxis timeAxis = new LinearAxis()
            {
                Title = "Time",
                Unit = "ms",
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Position = AxisPosition.Bottom
            };
            pm_phasevoltages.Axes.Add(timeAxis);


            ls_pha = new LineSeries()
            {
                Title = "Phase U",
                CanTrackerInterpolatePoints = false,
                Color = OxyColors.Red,
                LineStyle = LineStyle.Solid,
                StrokeThickness = 2.5,
                MarkerType = MarkerType.None,
                Selectable = true
            };
            pm_phasevoltages.Series.Add(ls_pha);

            ls_phb = new LineSeries()
            {
                Title = "Phase V",
                CanTrackerInterpolatePoints = false,
                Color = OxyColors.Green,
                LineStyle = LineStyle.Solid,
                StrokeThickness = 2,
                MarkerType = MarkerType.None,
                Selectable = true
            };
            pm_phasevoltages.Series.Add(ls_phb);

            ls_phc = new LineSeries()
            {
                Title = "Phase W",
                CanTrackerInterpolatePoints = false,
                Color = OxyColors.Blue,
                LineStyle = LineStyle.Solid,
                StrokeThickness = 2,
                MarkerType = MarkerType.None,
                Selectable = true
            };
            pm_phasevoltages.Series.Add(ls_phc);

            plot_flux.Model = pm_phasevoltages;

            plot_flux.BackColor = System.Drawing.SystemColors.Control;
        }

        #endregion

        #region Public Methods

        public int NrOfMeas
        {
            get { return _nrOfMeasurements; }
        }

        /// <summary>
        /// Allocates fresh storage, so a second call discards all earlier samples and intervals.
        /// </summary>
        public void InitArrays(int nrOfMeas, int MeasSize)
        {
            _nrOfMeasurements = nrOfMeas;
            _nrOfMeasPoints = MeasSize;

            dTMeas = new double[nrOfMeas];
            _phaseVolts = new double[3, nrOfMeas, MeasSize];
        }

        /// <summary>
        /// Subtracting the mean of the three values makes each stored sample sum to zero. Example:
        /// A 10, B 4 and C 1 give an offset of 5, so 5, -1 and -4 are stored.
        /// </summary>
        public void setPhaseVolt(int measNr, int dataInd, double A, double B, double C)
        {
            // remove DC offset
            double dcOffset = (A + B + C) / 3;

            _phaseVolts[0, measNr, dataInd] = A - dcOffset;
            _phaseVolts[1, measNr, dataInd] = B - dcOffset;
            _phaseVolts[2, measNr, dataInd] = C - dcOffset;
        }

        public FluxLinkageResult evaluate()
        {
            FluxLinkageResult meanResult = new FluxLinkageResult();
            double[,] Result;

            for (int meas = 0; meas < _nrOfMeasurements; meas++)
            {
                // Column 2 of each row is read as that phase's angle and column 3 as its flux; the
                // frequency comes from row 0 only.
                Result = AuxFunctions.findFundamental(ref _phaseVolts, 1 / dTMeas[meas], meas);

                meanResult.Frequency += Result[0, 0];
                meanResult.FluxA += Result[0, 3];
                meanResult.FluxB += Result[1, 3];
                meanResult.FluxC += Result[2, 3];

                // Phase A is the reference, so its sum stays 0, while B and C each add their angle
                // minus A's, brought into [0, 360). Example: A at 10 and B at 250 add (240 + 360)
                // % 360 = 240.
                meanResult.AngleA += 0;
                meanResult.AngleB += (Result[1, 2] - Result[0, 2] + 360) % 360;
                meanResult.AngleC += (Result[2, 2] - Result[0, 2] + 360) % 360;
            }
            // With no runs the divisions are 0/0 and every field becomes NaN.
            meanResult.Frequency /= _nrOfMeasurements;
            meanResult.FluxA /= _nrOfMeasurements;
            meanResult.FluxB /= _nrOfMeasurements;
            meanResult.FluxC /= _nrOfMeasurements;

            meanResult.AngleA /= _nrOfMeasurements;
            meanResult.AngleB /= _nrOfMeasurements;
            meanResult.AngleC /= _nrOfMeasurements;

            return meanResult;
        }

        /// <summary>
        /// Replots run measNr with time in milliseconds, so an interval of 0.0001 s at sample 50
        /// gives 5 ms. It returns that run's result unaveraged and with absolute angles.
        /// </summary>
        public FluxLinkageResult display(int measNr)
        {    
            ls_pha.Points.Clear();
            ls_phb.Points.Clear();
            ls_phc.Points.Clear();

            for (int i = 0; i < _nrOfMeasPoints; i++)
            {
                ls_pha.Points.Add(new DataPoint(dTMeas[measNr] * 1000 * i, _phaseVolts[0, measNr, i]));
                ls_phb.Points.Add(new DataPoint(dTMeas[measNr] * 1000 * i, _phaseVolts[1, measNr, i]));
                ls_phc.Points.Add(new DataPoint(dTMeas[measNr] * 1000 * i, _phaseVolts[2, measNr, i]));
            }


            // Passing true makes OxyPlot re-read the series points rather than only redraw.
            pm_phasevoltages.InvalidatePlot(true);

            double[,] Result = AuxFunctions.findFundamental(ref _phaseVolts, 1 / dTMeas[measNr], measNr);
            return new FluxLinkageResult()
            {
                Frequency = Result[0, 0],
                AngleA = Result[0, 2],
                AngleB = Result[1, 2],
                AngleC = Result[2, 2],
                FluxA = Result[0, 3],
                FluxB = Result[1, 3],
                FluxC = Result[2, 3]
            };
        }

        /// <summary>
        /// Writes each run as a header line plus one tab-separated line per sample, with time in
        /// seconds to five decimals and voltages to two. Invariant culture keeps the decimal mark a
        /// point. Any exception, such as an unwritable path, yields false.
        /// </summary>
        public bool SaveData(string path)
        {
            try
            {
                using StreamWriter str = new StreamWriter(path);

                for (int meas = 0; meas < _nrOfMeasurements; meas++)
                {
                    str.WriteLine("Time [s]\tVolt U [V]\tVolt V [V]\tVolt W [V]");

                    for (int point = 0; point < _nrOfMeasPoints; point++)
                    {
                        string strLine =
                            (dTMeas[meas] * point).ToString("F5", System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                            _phaseVolts[0, meas, point].ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                            _phaseVolts[1, meas, point].ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                            _phaseVolts[2, meas, point].ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\t";

                        str.WriteLine(strLine);
                    }

                    // WriteLine of a newline character gives two line breaks, leaving empty lines
                    // between run blocks.
                    str.WriteLine("\n");
                }

                // An exception before this point closes the writer too, on leaving the block.
                str.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
