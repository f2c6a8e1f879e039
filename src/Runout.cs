/*
 * Analyses a recorded speed run-down on three plots: speed against time, total losses against
 * speed, and deceleration against speed with a lift-off marker. A caller sets arr_speed, dT, J and
 * interPolOrder, then calls display(true), which picks an initial window. After that, dragging the
 * two vertical lines on the speed plot or an ignore band on the losses plot calls display(false),
 * which reads the window and the band back from those annotations. Line positions are kept in
 * seconds and turned into sample indices by dividing by dT.
 */
using PriviDex.DataProcessing;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Legends;
using OxyPlot.WindowsForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace SolmeMex
{
    class Runout
    {
        /// <summary>
        /// Speed in rpm. display(true) ends the initial window at the first sample below it, and it
        /// is also passed to RunoutSpeedProcessing.GetLiftoff.
        /// </summary>
        private const double MIN_LIFTOFF_SPEED = 1000.0;
        /// <summary>
        /// Speed in rpm. Only points under this speed go on the deceleration plot.
        /// </summary>
        private const double MAX_LIFTOFF_SPEED_PLOT = 10000.0;

        private PlotView plot_speed;
        private PlotView plot_losses;
        private PlotView plot_liftoff;

        private PlotModel pm_speed;
        private LineSeries ls_speed, ls_speed_filt;

        private PlotModel pm_losses;
        private LineSeries ls_losses;
        private FunctionSeries fs_losses;
        private LineAnnotation lineA;
        private LineAnnotation lineB;
        private RectangleAnnotation ra;

        private PlotModel pm_liftoff;
        private LineSeries ls_decel, ls_liftoff;

        /// <summary>
        /// Sample interval in seconds: sample i sits at time i*dT, and an annotation position x
        /// maps back to index Round(x / dT). The constructor sets it to 1.
        /// </summary>
        public double dT;
        public double J;
        /// <summary>
        /// Stays NaN until a display run gets a start index above zero from GetLiftoff, and returns
        /// to NaN whenever a later run does not.
        /// </summary>
        public double Liftoff { get; private set; } = double.NaN;
        public int interPolOrder;

        public double[] arr_speed;
        /// <summary>
        /// Start x of an ignore-band drag in progress, or NaN when no drag is active. Because it is
        /// static, every Runout instance shares it.
        /// </summary>
        private static double startIgnoreX = double.NaN;

        /// <summary>
        /// Low-pass output over the whole record. It is passed by ref to calcLosses, and only its
        /// window part is drawn.
        /// </summary>
        private double[] arr_speed_filt;
        private double[,] arr_losses;

        /// <summary>
        /// Window start used for the last losses plot. Point i of ls_losses belongs to sample
        /// prevStartInd + i, so the next display uses this value to map band segments back to
        /// samples.
        /// </summary>
        int prevStartInd;

        /// <summary>
        /// Invoked directly at the end of each display run that draws anything, so a handler must
        /// be attached before display is called.
        /// </summary>
        public event VoidFunction plotModified;

        /// <summary>
        /// Builds all three plot models before keeping and disabling the views. The arrays start
        /// null, so display does nothing until arr_speed is assigned.
        /// </summary>
        public Runout(PlotView plot_speed, PlotView plot_losses, PlotView plot_liftoff)
        {
            InitRunoutSpeedPlot(plot_speed);
            InitRunoutLossesPlot(plot_losses);
            InitLiftoffPlot(plot_liftoff);
            dT = 1;

            this.plot_speed = plot_speed;
            this.plot_losses = plot_losses;
            this.plot_liftoff = plot_liftoff;

            plot_losses.Enabled = false;
            plot_speed.Enabled = false;
            plot_liftoff.Enabled = false;

            arr_losses = null;
            arr_speed = null;
            arr_speed_filt = null;
        }

        /// <summary>
        /// Speed is drawn in krpm against time in seconds. Lines A and B start at x = 0 and mark
        /// the start and end of the analysis window; their mouse handlers drag them along the
        /// sample grid.
        /// </summary>
        private void InitRunoutSpeedPlot(PlotView plot_speed)
        {
            pm_speed = new PlotModel();
            plot_speed.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            plot_speed.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);

            pm_speed.IsLegendVisible = false;
            LinearAxis speedAxis = new LinearAxis();
            speedAxis.Title = "Speed";
            speedAxis.Unit = "krpm";
            speedAxis.MajorGridlineStyle = LineStyle.Solid;
            speedAxis.MinorGridlineStyle = LineStyle.Dot;
            pm_speed.Axes.Add(speedAxis);

            var timeAxis = new LinearAxis();
            timeAxis.Title = "Time";
            timeAxis.Unit = "s";
            timeAxis.MajorGridlineStyle = LineStyle.Solid;
            timeAxis.MinorGridlineStyle = LineStyle.Dot;
            timeAxis.Position = AxisPosition.Bottom;
            pm_speed.Axes.Add(timeAxis);

            lineA = new LineAnnotation();
            lineA.Type = LineAnnotationType.Vertical;
            lineA.Color = OxyColors.DarkBlue;
            lineA.StrokeThickness = 2.0;
            lineA.X = 0.0;
            lineA.MouseDown += LineAnnotationAMouseDown;
            lineA.MouseMove += LineAnnotationAMouseMove;
            lineA.MouseUp += LineAnnotationAMouseUp;
            pm_speed.Annotations.Add(lineA);

            lineB = new LineAnnotation();
            lineB.Type = LineAnnotationType.Vertical;
            lineB.Color = OxyColors.DarkBlue;
            lineB.StrokeThickness = 2.0;
            lineB.X = 0.0;
            lineB.MouseDown += LineAnnotationBMouseDown;
            lineB.MouseMove += LineAnnotationBMouseMove;
            lineB.MouseUp += LineAnnotationBMouseUp;
            pm_speed.Annotations.Add(lineB);

            ls_speed = new LineSeries();
            ls_speed.Title = "Measured";
            ls_speed.CanTrackerInterpolatePoints = false;
            ls_speed.Color = OxyColors.Black;
            ls_speed.LineStyle = LineStyle.Solid;
            ls_speed.StrokeThickness = 2.5;
            ls_speed.MarkerType = MarkerType.None;
            ls_speed.Selectable = true;
            pm_speed.Series.Add(ls_speed);

            ls_speed_filt = new LineSeries();
            ls_speed_filt.Title = "Filtered";
            ls_speed_filt.CanTrackerInterpolatePoints = false;
            ls_speed_filt.Color = OxyColors.Red;
            ls_speed_filt.LineStyle = LineStyle.Dash;
            ls_speed_filt.StrokeThickness = 2.0;
            ls_speed_filt.MarkerType = MarkerType.None;
            ls_speed_filt.Selectable = true;
            pm_speed.Series.Add(ls_speed_filt);

            plot_speed.Model = pm_speed;
            plot_speed.BackColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// The band ra starts with zero width. Its mouse handlers are attached to the whole model,
        /// not to ra, so a drag anywhere over the losses plot draws the band.
        /// </summary>
        private void InitRunoutLossesPlot(PlotView plot_losses)
        {
            pm_losses = new PlotModel();

            var legend = new Legend
            {
                LegendSymbolLength = 30,
                LegendPosition = LegendPosition.LeftTop
            };
            pm_losses.Legends.Add(legend);
            pm_losses.IsLegendVisible = false;

            ra = new RectangleAnnotation();
            ra.Fill = OxyColors.SkyBlue;
            ra.MinimumX = 0;
            ra.MaximumX = 0;

            pm_losses.MouseDown += RectAnnotationMouseDown;
            pm_losses.MouseMove += RectAnnotationMouseMove;
            pm_losses.MouseUp += RectAnnotationMouseUp;
            pm_losses.Annotations.Add(ra);

            LinearAxis lossesAxis = new LinearAxis();
            lossesAxis.Title = "Total losses";
            lossesAxis.Unit = "W";
            lossesAxis.MajorGridlineStyle = LineStyle.Solid;
            lossesAxis.MinorGridlineStyle = LineStyle.Dot;
            pm_losses.Axes.Add(lossesAxis);
            LinearAxis speedAxis = new LinearAxis();
            speedAxis.Title = "Speed";
            speedAxis.Unit = "krpm";
            speedAxis.MajorGridlineStyle = LineStyle.Solid;
            speedAxis.MinorGridlineStyle = LineStyle.Dot;
            speedAxis.Position = AxisPosition.Bottom;
            pm_losses.Axes.Add(speedAxis);

            ls_losses = new LineSeries();
            ls_losses.Title = "Measured";
            ls_losses.CanTrackerInterpolatePoints = false;
            ls_losses.Color = OxyColors.Black;
            ls_losses.LineStyle = LineStyle.Solid;
            ls_losses.StrokeThickness = 2.5;
            ls_losses.MarkerType = MarkerType.None;

            // Placeholder curve from 0 to 50 in steps of 0.5. display replaces it with a curve
            // whose upper end depends on the first speed sample.
            fs_losses = new FunctionSeries(AuxFunctions.InterpolFunc,
                0, 50, 0.5, "Interpolated");
            fs_losses.CanTrackerInterpolatePoints = false;
            fs_losses.Color = OxyColors.Red;
            fs_losses.LineStyle = LineStyle.Dash;
            fs_losses.StrokeThickness = 2.0;
            fs_losses.MarkerType = MarkerType.None;

            pm_losses.Series.Add(ls_losses);
            pm_losses.Series.Add(fs_losses);

            plot_losses.Model = pm_losses;
            plot_losses.BackColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// The deceleration axis starts at 0 because display negates accelerations before plotting
        /// them.
        /// </summary>
        private void InitLiftoffPlot(PlotView plot_liftoff)
        {
            pm_liftoff = new PlotModel();

            var legend = new Legend
            {
                LegendSymbolLength = 30,
                LegendPosition = LegendPosition.LeftTop
            };
            pm_liftoff.Legends.Add(legend);
            pm_liftoff.IsLegendVisible = false;

            LinearAxis decelAxis = new LinearAxis();
            decelAxis.Title = "Deceleration";
            decelAxis.Unit = "krpm/s";
            decelAxis.MajorGridlineStyle = LineStyle.Solid;
            decelAxis.MinorGridlineStyle = LineStyle.Dot;
            decelAxis.Minimum = 0;
            pm_liftoff.Axes.Add(decelAxis);

            LinearAxis speedAxis = new LinearAxis();
            speedAxis.Title = "Speed";
            speedAxis.Unit = "krpm";
            speedAxis.MajorGridlineStyle = LineStyle.Solid;
            speedAxis.MinorGridlineStyle = LineStyle.Dot;
            speedAxis.Position = AxisPosition.Bottom;
            pm_liftoff.Axes.Add(speedAxis);

            ls_decel = new LineSeries();
            ls_decel.Title = "Deceleration";
            ls_decel.CanTrackerInterpolatePoints = true;
            ls_decel.Color = OxyColors.Black;
            ls_decel.LineStyle = LineStyle.Solid;
            ls_decel.StrokeThickness = 2.5;
            ls_decel.MarkerType = MarkerType.None;

            ls_liftoff = new LineSeries();
            ls_liftoff.Title = "Lift-off";
            ls_liftoff.CanTrackerInterpolatePoints = true;
            ls_liftoff.Color = OxyColors.Red;
            ls_liftoff.MarkerFill = OxyColors.Red;
            ls_liftoff.MarkerStroke = OxyColors.Red;
            ls_liftoff.LineStyle = LineStyle.Solid;
            ls_liftoff.StrokeThickness = 2.5;
            ls_liftoff.MarkerType = MarkerType.Cross;
            ls_liftoff.MarkerStrokeThickness = 4.0;
            ls_liftoff.MarkerSize = 10.0;

            pm_liftoff.Series.Add(ls_decel);
            pm_liftoff.Series.Add(ls_liftoff);

            plot_liftoff.Model = pm_liftoff;
            plot_liftoff.BackColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// Writes a tab-separated table with a header row. Time gets four decimals and speed is
        /// rounded to whole rpm, both in the invariant culture, so dT = 0.01 and a sample of 1234.6
        /// at i = 3 give 0.0300 and 1235.
        /// </summary>
        public bool SaveSpeedArray(string path)
        {
            try
            {
                // If writing throws, the exception is swallowed, false is returned and the writer
                // is closed on leaving the block. A null arr_speed also ends up returning false.
                using StreamWriter sw = new StreamWriter(path);
                sw.WriteLine("Time [s]\tSpeed [rpm]");
                for (int i = 0; i < arr_speed.Length; i++)
                {
                    string s = (dT * i).ToString("F4", CultureInfo.InvariantCulture) + "\t"
                        + arr_speed[i].ToString("F0", CultureInfo.InvariantCulture);
                    sw.WriteLine(s);
                }
                sw.Close();
                return true;
            }
            catch { return false; }

        }

        /// <summary>
        /// Only the left button starts a drag. The stroke is doubled as a visual cue and halved
        /// again on mouse up.
        /// </summary>
        private void LineAnnotationAMouseDown(object s, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left) return;
            lineA.StrokeThickness *= 2;
            pm_speed.InvalidatePlot(false);
            e.Handled = true;
        }

        /// <summary>
        /// Snaps the line to the nearest sample and keeps it at least one sample left of B. With dT
        /// = 0.1 and B at 1.0, a pointer at 0.37 gives index 4 and x = 0.4, and a pointer at 1.3 is
        /// held at index 9.
        /// </summary>
        private void LineAnnotationAMouseMove(object s, OxyMouseEventArgs e)
        {
            double x = lineA.InverseTransform(e.Position).X;
            int ind = (int)Math.Round(x / dT);
            int ind2 = (int)Math.Round(lineB.X / dT);
            if (ind < 0)
            {
                ind = 0;
            }
            if (ind >= (ind2 - 1))
            {
                ind = ind2 - 1;
            }

            x = (double)ind * dT;
            lineA.X = x;
            pm_speed.InvalidatePlot(false);
            e.Handled = true;
        }

        /// <summary>
        /// Restores the thickness and reruns display(false), which recomputes everything from the
        /// new line positions.
        /// </summary>
        private void LineAnnotationAMouseUp(object s, OxyMouseEventArgs e)
        {
            lineA.StrokeThickness /= 2;
            display(false);
            e.Handled = true;
        }

        private void LineAnnotationBMouseDown(object s, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left) return;
            lineB.StrokeThickness *= 2;
            pm_speed.InvalidatePlot(false);
            e.Handled = true;
        }

        /// <summary>
        /// Keeps B at least one sample right of A and no further than the last sample, so arr_speed
        /// must already be set.
        /// </summary>
        private void LineAnnotationBMouseMove(object s, OxyMouseEventArgs e)
        {
            double x = lineB.InverseTransform(e.Position).X;
            int ind1 = (int)Math.Round(lineA.X / dT);
            int ind = (int)Math.Round(x / dT);
            if (ind < (ind1 + 1))
            {
                ind = ind1 + 1;
            }
            if (ind >= arr_speed.Length)
            {
                ind = arr_speed.Length - 1;
            }

            x = (double)ind * dT;
            lineB.X = x;
            pm_speed.InvalidatePlot(false);
            e.Handled = true;
        }

        private void LineAnnotationBMouseUp(object s, OxyMouseEventArgs e)
        {
            lineB.StrokeThickness /= 2;
            pm_speed.InvalidatePlot(false);
            display(false);
            e.Handled = true;
        }

        /// <summary>
        /// Starts a new zero-width band at the pointer's x. startIgnoreX becoming non-NaN marks the
        /// drag as active.
        /// </summary>
        private void RectAnnotationMouseDown(object s, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                // The ignore band is drawn on the losses plot, where x is the speed in krpm, not
                // time.
                startIgnoreX = ra.InverseTransform(e.Position).X;
                ra.MinimumX = startIgnoreX;
                ra.MaximumX = startIgnoreX;
                pm_losses.InvalidatePlot(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The band spans from the start point to the pointer in either direction, because Min and
        /// Max order the two edges.
        /// </summary>
        private void RectAnnotationMouseMove(object s, OxyMouseEventArgs e)
        {
            if (!double.IsNaN(startIgnoreX))
            {
                double x = ra.InverseTransform(e.Position).X;
                ra.MinimumX = Math.Min(x, startIgnoreX);
                ra.MaximumX = Math.Max(x, startIgnoreX);
                ra.Text = "Ignore";
                pm_losses.InvalidatePlot(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on any mouse up over the losses plot, even when no drag took place. A zero-width
        /// band loses its label, the drag ends, and display(false) turns the band into sample
        /// indices.
        /// </summary>
        private void RectAnnotationMouseUp(object s, OxyMouseEventArgs e)
        {
            if (ra.MinimumX == ra.MaximumX) ra.Text = "";
            startIgnoreX = double.NaN;
            display(false);
        }

        /// <summary>
        /// Returns the larger of the speeds at the two line positions, truncated to int, not a
        /// maximum over the whole window: 9000 at A and 2000 at B give 9000. The lines must lie on
        /// valid indices, which display and the drag handlers maintain.
        /// </summary>
        public int MaxSpeedSelected
        {
            get
            {
                int ind1 = (int)Math.Round(lineA.X / dT);
                int ind2 = (int)Math.Round(lineB.X / dT);
                return (int)Math.Max(arr_speed[ind1], arr_speed[ind2]);
            }
        }

        public int MinSpeedSelected
        {
            get
            {
                int ind1 = (int)Math.Round(lineA.X / dT);
                int ind2 = (int)Math.Round(lineB.X / dT);
                return (int)Math.Min(arr_speed[ind1], arr_speed[ind2]);
            }
        }

        /// <summary>
        /// With dT = 0.01 and the lines at indices 100 and 350, this gives 2.5 s.
        /// </summary>
        public double SpeedDurationSelected
        {
            get
            {
                int ind1 = (int)Math.Round(lineA.X / dT);
                int ind2 = (int)Math.Round(lineB.X / dT);
                return dT * (ind2 - ind1);
            }
        }

        /// <summary>
        /// Returns 0.0 instead of throwing for any index outside AuxFunctions.interpolCoeff.
        /// </summary>
        public double InterpolCoeff(int index)
        {
            if (index >= 0 && index < AuxFunctions.interpolCoeff.Length)
            {
                return AuxFunctions.interpolCoeff[index];
            }
            else
            {
                return 0.0;
            }
        }


        /// <summary>
        /// Picks the window and converts the ignore band to sample indices. It then low-pass
        /// filters the whole record and passes the window and band to AuxFunctions.calcLosses. Next
        /// it runs GetLiftoff on the unfiltered record, and finally it refills every series and
        /// raises plotModified.
        /// </summary>
        public void display(bool initial)
        {
            if (arr_speed == null) return;
            if (arr_speed.Length == 0) return;

            //осуществляет просчет входных данных и вывод графиков

            int startInd, endInd;

            // The first run takes the window from sample 0 to the first sample below
            // MIN_LIFTOFF_SPEED, or to the last sample if there is none, and clears the band.
            // Later runs read the window from lines A and B.
            if (initial)
            {
                startInd = 0;
                endInd = arr_speed.Length - 1;
                // Speeds 5000, 3000, 1500, 900, 400 give endInd = 3, and a first sample already
                // under 1000 gives endInd = 0.
                for (int i = 0; i < arr_speed.Length; i++)
                {
                    if (arr_speed[i] < MIN_LIFTOFF_SPEED)
                    {
                        endInd = i;
                        break;
                    }
                }
                ra.MinimumX = 0;
                ra.MaximumX = 0;
                ra.Text = "";
            }
            else
            {
                startInd = (int)Math.Round(lineA.X / dT);
                endInd = (int)Math.Round(lineB.X / dT);
            }

            // Clamps both ends into the array and then lifts endInd to startInd, so the window
            // keeps startInd <= endInd and may be a single sample.
            if (startInd < 0)
            {
                startInd = 0;
            }
            if (startInd >= arr_speed.Length)
            {
                startInd = arr_speed.Length - 1;
            }
            if (endInd >= arr_speed.Length)
            {
                endInd = arr_speed.Length - 1;
            }
            endInd = Math.Max(startInd, endInd);

            //поиск сегментов, которые исключаются пользователем
            int igrStart = -1;
            int igrEnd = -1;
            double x1 = Math.Min(ra.MinimumX, ra.MaximumX);
            double x2 = Math.Max(ra.MinimumX, ra.MaximumX);
            // Finds the losses-plot segments whose x-span (krpm) contains each edge of the ignore
            // band. This uses the points from the previous display call, which is why prevStartInd
            // is added below. An edge that no segment reaches stays -1.
            for (int i = 0; i < (ls_losses.Points.Count - 1); i++)
            {
                if (igrStart == -1)
                {
                    if ((ls_losses.Points[i].X <= x1 && ls_losses.Points[i + 1].X >= x1)
                        || (ls_losses.Points[i].X >= x1 && ls_losses.Points[i + 1].X <= x1))
                    {
                        igrStart = i;
                    }
                }

                if (igrEnd == -1)
                {
                    if ((ls_losses.Points[i].X <= x2 && ls_losses.Points[i + 1].X >= x2)
                         || (ls_losses.Points[i].X >= x2 && ls_losses.Points[i + 1].X <= x2))
                    {
                        igrEnd = i;
                    }
                }
            }

            // Orders the two segment indices, shifts them into sample indices and clamps them into
            // the window. With prevStartInd = 200 and edges in segments 10 and 25, the band covers
            // samples 210 to 225. If no segment holds either edge, both stay -1; when the window
            // starts at prevStartInd, both then end up at startInd.
            if (igrStart > igrEnd)
            {
                int t = igrStart;
                igrStart = igrEnd;
                igrEnd = t;
            }
            igrStart += prevStartInd;
            igrEnd += prevStartInd;
            if (igrStart < startInd)
            {
                igrStart = startInd;
            }
            if (igrEnd < startInd)
            {
                igrEnd = startInd;
            }
            if (igrStart > endInd)
            {
                igrStart = endInd;
            }
            if (igrEnd > endInd)
            {
                igrEnd = endInd;
            }
            if (igrStart > igrEnd)
            {
                int t = igrStart;
                igrStart = igrEnd;
                igrEnd = t;
            }

            //фильтрация скорости
            arr_speed_filt = AuxFunctions.lowpass(arr_speed, 25, 1);

            //вычисление потерь
            arr_losses = AuxFunctions.calcLosses(ref arr_speed_filt, dT, J, startInd, endInd, interPolOrder, igrStart, igrEnd);

            //вычисление углового ускорения
            RunoutSpeedProcessing.GetLiftoff(arr_speed, dT, MIN_LIFTOFF_SPEED,
                out double liftoffSpeed, out double liftoffDecel, out int startLiftoff, out double[] speedLiftoff,
                out double[] accelLiftoff, 0.3);

            // At this point arr_speed_filt and arr_losses hold this run's results and GetLiftoff
            // has filled its outputs. Each series is cleared and rebuilt from them.
            ls_speed.Points.Clear();
            //добавление отметок на графики
            ls_speed_filt.Points.Clear();
            // Upper end of the fitted curve: the first sample in krpm plus 20 percent, rounded up,
            // so 31000 rpm gives 38. It uses sample 0, not the window start.
            double maxInterpSpeed = Math.Ceiling(arr_speed[0] * 0.0012);
            for (int i = 0; i < (arr_speed.Length); i++)
            {
                // Speeds are plotted in krpm, and the filtered series only covers startInd to
                // endInd.
                ls_speed.Points.Add(new DataPoint((double)i * dT, arr_speed[i] * 0.001));

                if (i >= startInd && i <= endInd)
                {
                    ls_speed_filt.Points.Add(new DataPoint((double)i * dT, arr_speed_filt[i] * 0.001));
                }
            }
            // Moves the lines onto the clamped indices so the handles show the window that was
            // actually used.
            lineA.X = (double)startInd * dT;
            lineB.X = (double)endInd * dT;
            pm_speed.InvalidatePlot(true);

            ls_losses.Points.Clear();
            // Adds one point per sample from startInd to endInd - 1, so a single-sample window
            // leaves the plot empty. The next run searches these points for the band edges.
            for (int i = startInd; i <= (endInd - 1); i++)
            {
                ls_losses.Points.Add(new DataPoint(arr_losses[0, i], arr_losses[1, i]));
            }

            // A FunctionSeries takes its range when it is built, so it is removed and rebuilt to
            // span 0 to maxInterpSpeed in steps of 0.5.
            pm_losses.Series.Remove(fs_losses);
            fs_losses = new FunctionSeries(AuxFunctions.InterpolFunc,
               0, maxInterpSpeed, 0.5, "Interpolated");
            fs_losses.CanTrackerInterpolatePoints = false;
            fs_losses.Color = OxyColors.Red;
            fs_losses.LineStyle = LineStyle.Dash;
            fs_losses.StrokeThickness = 2.0;
            fs_losses.MarkerType = MarkerType.None;
            pm_losses.Series.Add(fs_losses);
            pm_losses.InvalidatePlot(true);
            // Stored only after ls_losses is rebuilt, so that it matches the points the next run
            // will search.
            prevStartInd = startInd;

            //график зависимости крутящего момента от скорости
            ls_decel.Points.Clear();
            // Plots GetLiftoff's samples from startLiftoff on, keeping only those under
            // MAX_LIFTOFF_SPEED_PLOT. Accelerations are scaled by -0.001, so -2500 rpm/s appears
            // as 2.5 krpm/s.
            for (int i = startLiftoff; i < speedLiftoff.Length; i++)
            {
                if (speedLiftoff[i] < MAX_LIFTOFF_SPEED_PLOT)
                {
                    ls_decel.Points.Add(new DataPoint(speedLiftoff[i] * 0.001, accelLiftoff[i] * (-0.001)));
                }
            }

            //график лиф-офф
            ls_liftoff.Points.Clear();
            // A startLiftoff above zero counts as a found lift-off, and its speed is stored and
            // marked. Otherwise Liftoff is NaN and the marker series stays empty.
            if (startLiftoff > 0)
            {
                Liftoff = liftoffSpeed;
                ls_liftoff.Points.Add(new DataPoint(liftoffSpeed * 0.001, liftoffDecel * (-0.001)));
            }
            else
            {
                Liftoff = double.NaN;
            }
            pm_liftoff.InvalidatePlot(true);

            this.plotModified(this, EventArgs.Empty);
        }
    }
}
