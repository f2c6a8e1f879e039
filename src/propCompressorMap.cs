/*
 * Loads a compressor map from a sectioned text file, draws its per-speed pressure-ratio and
 * shaft-power curves and two surge lines on two OxyPlot models, and overlays the live operating
 * point read from device variables. The constructor builds the plot models and subscribes to the
 * speed, speed reference and output power variables, while mass flow and the two pressures are
 * attached later through properties, each with its own scale factor and offset. setPlot must
 * attach the two PlotViews before loadCompressorMap or any update can do work, since both plotting
 * methods and the change handler use them. Every variable change funnels into one handler that, at
 * most every 100 ms and on the UI thread, recomputes pressure ratio, motor loss and compressor
 * power, moves the live markers, appends to the recorded trace while recording is active and
 * raises evnt_ValuesChanged. The loaded map arrays are shared state that decide the axis ranges,
 * the marker colour and the loss polynomial.
 */
using PriviDex;
using PriviDex.ValnedorIntLib;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SolmeMex
{
    /// <summary>
    /// Implements IDisposable explicitly, so Dispose is reachable only through an IDisposable
    /// reference; disposing detaches the shared change handler from the variables.
    /// </summary>
    internal class propCompressorMap : IDisposable
    {
        /// <summary>
        /// Raised at the end of each accepted update, after the new values and markers are in
        /// place; since the update is marshalled to the UI thread, handlers run there.
        /// </summary>
        public event VoidFunction evnt_ValuesChanged;
		/// <summary>
		/// Multiplier used by speed_expandX and, together with rho_t1, by massflow_expandX to turn
		/// the reduced values stored in the map file into plotted values.
		/// </summary>
		private const double a_t1 = 343.3387;
		/// <summary>
		/// Second factor of the mass flow expansion: massflow_expandX multiplies by rho_t1 * a_t1,
		/// about 393.2258.
		/// </summary>
		private const double rho_t1 = 1.1453;
		/// <summary>
		/// Seconds the speed must stay within 1000 of its reference before recorded points are
		/// taken.
		/// </summary>
		private const int RECORDING_START_DELAY_S = 3;

        /// <summary>
        /// pmmodel1 carries the pressure-ratio plot and pmmodel2 the power plot; both are built
        /// once in InitilizePlot and reused across every map load.
        /// </summary>
        private PlotModel pmmodel1;
        private PlotModel pmmodel2;
        /// <summary>
        /// One series per map speed, indexed like arr_speeds_red; replaced wholesale by
        /// plotCompressorMap on each load, and read by the change handler for the curve colours it
        /// blends.
        /// </summary>
        private LineSeries[] ls_pressureMassflow;
        private LineSeries[] ls_powerMassflow;
        /// <summary>
        /// Act series hold only the live operating point; Record series hold the accumulated trace
        /// while recording is active.
        /// </summary>
        private LineSeries ls_pwrtrackingAct;
        private LineSeries ls_pwrtrackingRecord;
        private LineSeries ls_pressuretrackingAct;
        private LineSeries ls_pressuretrackingRecord;

        /// <summary>
        /// Surge lines built from the two polynomial sets in the map file, real drawn in red and
        /// opt in orange, each on both plots.
        /// </summary>
        private LineSeries ls_pr_surgeline_real;
        private LineSeries ls_pr_surgeline_opt;
        private LineSeries ls_pwr_surgeline_real;
        private LineSeries ls_pwr_surgeline_opt;

        private OxyPlot.Axes.LinearAxis ax_pressureRatio;
        private OxyPlot.Axes.LinearAxis ax_massflow1;
        private OxyPlot.Axes.LinearAxis ax_power;
        private OxyPlot.Axes.LinearAxis ax_massflow2;

        /// <summary>
        /// Set by setPlot; while plot_compressorMap is null the change handler returns without
        /// doing anything.
        /// </summary>
        private OxyPlot.WindowsForms.PlotView plot_compressorMap;
        private OxyPlot.WindowsForms.PlotView plot_compressorPower;

        /// <summary>
        /// _speed, _speedRef and _power come from the collection in the constructor; the other
        /// three are assigned through the Variable properties and may be null at any time.
        /// </summary>
        private Variable _speed;
        private Variable _speedRef;
        private Variable _power;
        private Variable _massflow;
        private Variable _inletPressure;
        private Variable _outletPressure;

        /// <summary>
        /// Reduced speeds from the map header; null whenever no valid map is loaded, which is the
        /// test plotSurgeLine and the change handler use.
        /// </summary>
        private double[] arr_speeds_red;
        /// <summary>
        /// Motor loss polynomial coefficients, highest power first, evaluated in powers of speed *
        /// 0.001.
        /// </summary>
        private double[] arr_losscoeffs;
        /// <summary>
        /// Surge mass flow as a polynomial of reduced speed, lowest power first.
        /// </summary>
        private double[] arr_surge_mfVsSpeed_red_opt;
        private double[] arr_surge_mfVsSpeed_red_real;
        /// <summary>
        /// Reduced mass flow grid shared by both map sections: row i of either section is plotted
        /// at lst_massflow_red[i].
        /// </summary>
        private List<double> lst_massflow_red;
        /// <summary>
        /// Per speed, one value per grid row, with NaN where that curve has no point.
        /// </summary>
        private List<double>[] arr_pressureRatioLst;
        private List<double>[] arr_powerLst;
        /// <summary>
        /// Index of the first and of the last non-NaN power on each speed curve, -1 when none; the
        /// last stays -1 when the curve has only one value.
        /// </summary>
        private int[] arr_powerLstMinInd;
        private int[] arr_powerLstMaxInd;

        /// <summary>
        /// Raw variable values are converted as value * scale factor + offset; the defaults of 1
        /// and 0 leave them unchanged. For example a raw 2.5 with scale 10 and offset 1 gives 26.
        /// </summary>
        private double _massflowScaleFactor;
        private double _massflowOffset;
        private double _inletPressureScaleFactor;
        private double _inletPressureOffset;
        private double _outletPressureScaleFactor;
        private double _outletPressureOffset;

        /// <summary>
        /// Latest values computed by the change handler and exposed through the read-only
        /// properties.
        /// </summary>
        private double _speedVal;
        private double _pressureratioVal;
        private double _inletPresureVal;
        private double _outletPresureVal;

        private double _outpowerVal;
        private double _massflowVal;
        private double _comppowerVal;
        private double _motlossesVal;

        /// <summary>
        /// Time of the last accepted update; starting at DateTime.MinValue lets the very first
        /// event through the 100 ms throttle.
        /// </summary>
        private DateTime lastUpdate;

        /// <summary>
        /// _speedReachedTime marks when the speed last entered the 1000 band around the reference,
        /// so the recording delay is measured from that moment.
        /// </summary>
        private bool _speedReached;
        private DateTime _speedReachedTime;

        /// <summary>
        /// _recordingStarted is the request set by StartRecording; _recording is whether points are
        /// actually appended on the current update.
        /// </summary>
        private bool _recording;
        private bool _recordingStarted;

        /// <summary>
        /// Holds the loaded file path, or the prompt text while no valid map is loaded.
        /// </summary>
        private string _cmFilePath;

        /// <summary>
        /// Builds the plot models first, then looks up the three fixed variables by id; a variable
        /// that is not found is left null and simply not subscribed, which Supported reports for
        /// speed and power.
        /// </summary>
        public propCompressorMap(VariableCollection VarCollection)
        {
            InitilizePlot();
            ls_pressureMassflow = null;
            ls_powerMassflow = null;
            arr_speeds_red = null;
            arr_losscoeffs = null;
            arr_surge_mfVsSpeed_red_opt = null;
            arr_surge_mfVsSpeed_red_real = null;
            lst_massflow_red = null;
            arr_powerLst = null;
            arr_powerLstMinInd = null;
            arr_powerLstMaxInd = null;
            arr_pressureRatioLst = null;
            lastUpdate = DateTime.MinValue;
            // Each variable found is registered for update with the collection and then subscribed
            // to the shared handler.
            _speed = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_ACTUALSPEED);
            if (_speed != null)
            {
                VarCollection.addVariableForUpdate(_speed);
                _speed.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_VariableChanged);
            }
            _speedRef = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_SPEEDREF);
            if (_speedRef != null)
            {
                VarCollection.addVariableForUpdate(_speedRef);
                _speedRef.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_VariableChanged);
            }
            _power = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_OUTPUTPOWER);
            if (_power != null)
            {
                VarCollection.addVariableForUpdate(_power);
                _power.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_VariableChanged);
            }
            // Mass flow and pressure sources start unassigned; until they are set the handler uses
            // 0 for mass flow and 1000 for each pressure.
            _massflow = null;
            _inletPressure = null;
            _outletPressure = null;
            _massflowScaleFactor = 1.0;
            _inletPressureScaleFactor = 1.0;
            _outletPressureScaleFactor = 1.0;
            _massflowOffset = 0.0;
            _inletPressureOffset = 0.0;
            _outletPressureOffset = 0.0;
            // The same prompt text that a failed load restores.
            _cmFilePath = "Select Compressor Map File";
        }

        /// <summary>
        /// On collection, logs and hands this object to LanbezaDevice.DisposeObject.
        /// </summary>
        ~propCompressorMap()
        {
            LanbezaDevice.Log("Destruct compressor properties");
            LanbezaDevice.DisposeObject(this);
        }

        /// <summary>
        /// Unsubscribes the shared handler from every variable that is set, so no further events
        /// reach this object; the plot models and their series are left as they are.
        /// </summary>
        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose compressor map.");
            if (_power != null)
            {
                _power.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            if (_speedRef != null)
            {
                _speedRef.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            if (_speed != null)
            {
                _speed.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            if (_massflow != null)
            {
                _massflow.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            if (_inletPressure != null)
            {
                _inletPressure.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            if (_outletPressure != null)
            {
                _outletPressure.evnt_ValueChanged -= evnthndl_VariableChanged;
            }
            LanbezaDevice.Log("Dispose compressor map done.");
        }

        /// <summary>
        /// Creates both plot models, two axes each, and the fixed tracking and surge-line series;
        /// the per-speed curves are added later by plotCompressorMap. Series bind to their y axis
        /// through YAxisKey, which must match the Key strings set on the axes here.
        /// </summary>
        private void InitilizePlot()
        {
            pmmodel1 = new PlotModel();
            // Only the pressure-ratio plot shows a legend, which lists the krpm titles of the
            // speed curves.
            pmmodel1.Legends.Add(new OxyPlot.Legends.Legend { LegendSymbolLength = 30.0, LegendPosition = OxyPlot.Legends.LegendPosition.RightTop });
            pmmodel1.IsLegendVisible = true;

            pmmodel2 = new PlotModel();
            pmmodel2.Legends.Add(new OxyPlot.Legends.Legend { LegendSymbolLength = 30.0, LegendPosition = OxyPlot.Legends.LegendPosition.RightTop });
            pmmodel2.IsLegendVisible = false;

            ax_massflow1 = new OxyPlot.Axes.LinearAxis();
            ax_massflow1.Title = "Mass flow";
            ax_massflow1.Unit = "g/s";
            ax_massflow1.MajorGridlineStyle = LineStyle.Solid;
            ax_massflow1.MinorGridlineStyle = LineStyle.Dot;
            ax_massflow1.Position = OxyPlot.Axes.AxisPosition.Bottom;
            // Mass flow axes cannot be panned or zoomed below zero.
            ax_massflow1.AbsoluteMinimum = 0;

            ax_pressureRatio = new OxyPlot.Axes.LinearAxis();
            ax_pressureRatio.Title = "Pressure ratio";
            ax_pressureRatio.Unit = "-";
            ax_pressureRatio.MajorGridlineStyle = LineStyle.Solid;
            ax_pressureRatio.MinorGridlineStyle = LineStyle.Dot;
            ax_pressureRatio.Position = OxyPlot.Axes.AxisPosition.Left;
            ax_pressureRatio.Key = "ax_pressureratio";

            ax_massflow2 = new OxyPlot.Axes.LinearAxis();
            ax_massflow2.Title = "Mass flow";
            ax_massflow2.Unit = "g/s";
            ax_massflow2.MajorGridlineStyle = LineStyle.Solid;
            ax_massflow2.MinorGridlineStyle = LineStyle.Dot;
            ax_massflow2.Position = OxyPlot.Axes.AxisPosition.Bottom;
            ax_massflow2.AbsoluteMinimum = 0;

            ax_power = new OxyPlot.Axes.LinearAxis();
            ax_power.Title = "Shaft power";
            ax_power.Unit = "W";
            ax_power.MajorGridlineStyle = LineStyle.Solid;
            ax_power.MinorGridlineStyle = LineStyle.Dot;
            ax_power.Position = OxyPlot.Axes.AxisPosition.Left;
            ax_power.Key = "ax_power";
            ax_power.AbsoluteMinimum = 0;

            // Each model gets a bottom mass flow axis and a left value axis; the two mass flow
            // axes are separate objects so each plot zooms on its own.
            pmmodel1.Axes.Add(ax_massflow1);
            pmmodel1.Axes.Add(ax_pressureRatio);
            pmmodel2.Axes.Add(ax_massflow2);
            pmmodel2.Axes.Add(ax_power);

            // Live marker: a single red cross with no connecting line, whose stroke colour the
            // handler replaces with a blend of the surrounding speed curve colours.
            ls_pressuretrackingAct = new LineSeries();
            ls_pressuretrackingAct.CanTrackerInterpolatePoints = false;
            ls_pressuretrackingAct.Color = OxyColors.Red;
            ls_pressuretrackingAct.LineStyle = LineStyle.None;
            ls_pressuretrackingAct.MarkerStroke = OxyColors.Red;
            ls_pressuretrackingAct.MarkerStrokeThickness = 2;
            ls_pressuretrackingAct.MarkerType = MarkerType.Cross;
            ls_pressuretrackingAct.MarkerSize = 10;
            ls_pressuretrackingAct.Selectable = true;
            ls_pressuretrackingAct.YAxisKey = "ax_pressureratio";
            ls_pressuretrackingAct.CanTrackerInterpolatePoints = false;
            ls_pressuretrackingAct.Selectable = false;
            pmmodel1.Series.Add(ls_pressuretrackingAct);

            // Recorded trace: small black stars with no connecting line, one per recorded update.
            ls_pressuretrackingRecord = new LineSeries();
            ls_pressuretrackingRecord.CanTrackerInterpolatePoints = false;
            ls_pressuretrackingRecord.Color= OxyColors.Red;
            ls_pressuretrackingRecord.LineStyle= LineStyle.None;
            ls_pressuretrackingRecord.MarkerStroke= OxyColors.Black;
            ls_pressuretrackingRecord.MarkerStrokeThickness= 2;
            ls_pressuretrackingRecord.MarkerType= MarkerType.Star;
            ls_pressuretrackingRecord.MarkerSize= 2;
            ls_pressuretrackingRecord.Selectable = true;
            ls_pressuretrackingRecord.YAxisKey = "ax_pressureratio";
            ls_pressuretrackingRecord.CanTrackerInterpolatePoints = false;
            ls_pressuretrackingRecord.Selectable = false;
            pmmodel1.Series.Add(ls_pressuretrackingRecord);

            ls_pwrtrackingAct = new LineSeries();
            ls_pwrtrackingAct.CanTrackerInterpolatePoints = false;
            ls_pwrtrackingAct.Color = OxyColors.Red;
            ls_pwrtrackingAct.LineStyle = OxyPlot.LineStyle.None;
            ls_pwrtrackingAct.MarkerStroke= OxyColors.Red;
            ls_pwrtrackingAct.MarkerStrokeThickness = 2;
            ls_pwrtrackingAct.MarkerType = OxyPlot.MarkerType.Cross;
            ls_pwrtrackingAct.MarkerSize = 10;
            ls_pwrtrackingAct.Selectable = true;
            ls_pwrtrackingAct.YAxisKey = "ax_power";
            ls_pwrtrackingAct.CanTrackerInterpolatePoints = false;
            ls_pwrtrackingAct.Selectable = false;
            pmmodel2.Series.Add(ls_pwrtrackingAct);

            ls_pwrtrackingRecord = new LineSeries();
            ls_pwrtrackingRecord.CanTrackerInterpolatePoints = false;
            ls_pwrtrackingRecord.Color= OxyColors.Red;
            ls_pwrtrackingRecord.LineStyle = OxyPlot.LineStyle.None;
            ls_pwrtrackingRecord.MarkerStroke= OxyColors.Black;
            ls_pwrtrackingRecord.MarkerStrokeThickness = 2;
            ls_pwrtrackingRecord.MarkerType= OxyPlot.MarkerType.Star;
            ls_pwrtrackingRecord.MarkerSize = 2;
            ls_pwrtrackingRecord.Selectable = true;
            ls_pwrtrackingRecord.YAxisKey = "ax_power";
            ls_pwrtrackingRecord.CanTrackerInterpolatePoints = false;
            ls_pwrtrackingRecord.Selectable = false;
            pmmodel2.Series.Add(ls_pwrtrackingRecord);

            // Surge-line series are added after the tracking series, in the same opt-then-real
            // order on both models.
            ls_pr_surgeline_opt = new LineSeries();
            ls_pr_surgeline_opt.Color= OxyColors.Orange;
            ls_pr_surgeline_opt.LineStyle = OxyPlot.LineStyle.Dash;
            ls_pr_surgeline_opt.MarkerType = OxyPlot.MarkerType.None;
            ls_pr_surgeline_opt.YAxisKey = "ax_pressureratio";
            ls_pr_surgeline_opt.CanTrackerInterpolatePoints = false;
            ls_pr_surgeline_opt.Selectable = false;

            ls_pr_surgeline_real = new LineSeries();
            ls_pr_surgeline_real.Color = OxyColors.Red;
            ls_pr_surgeline_real.LineStyle = OxyPlot.LineStyle.Dash;
            ls_pr_surgeline_real.MarkerType = OxyPlot.MarkerType.None;
            ls_pr_surgeline_real.YAxisKey = "ax_pressureratio";
            ls_pr_surgeline_real.CanTrackerInterpolatePoints = false;
            ls_pr_surgeline_real.Selectable = false;

            pmmodel1.Series.Add(ls_pr_surgeline_opt);
            pmmodel1.Series.Add(ls_pr_surgeline_real);

            ls_pwr_surgeline_opt = new LineSeries();
            ls_pwr_surgeline_opt.Color = OxyColors.Orange;
            ls_pwr_surgeline_opt.LineStyle = OxyPlot.LineStyle.Dash;
            ls_pwr_surgeline_opt.MarkerType = OxyPlot.MarkerType.None;
            ls_pwr_surgeline_opt.YAxisKey = "ax_power";
            ls_pwr_surgeline_opt.CanTrackerInterpolatePoints = false;
            ls_pwr_surgeline_opt.Selectable = false;

            ls_pwr_surgeline_real = new LineSeries();
            ls_pwr_surgeline_real.Color = OxyColors.Red;
            ls_pwr_surgeline_real.LineStyle = OxyPlot.LineStyle.Dash;
            ls_pwr_surgeline_real.MarkerType = OxyPlot.MarkerType.None;
            ls_pwr_surgeline_real.YAxisKey = "ax_power";
            ls_pwr_surgeline_real.CanTrackerInterpolatePoints = false;
            ls_pwr_surgeline_real.Selectable = false;

            pmmodel2.Series.Add(ls_pwr_surgeline_opt);
            pmmodel2.Series.Add(ls_pwr_surgeline_real);            
        }

        /// <summary>
        /// Binds the prebuilt models to the two views and keeps the views for layout suspension and
        /// thread marshalling; must run before loadCompressorMap, and until it does the change
        /// handler returns at once.
        /// </summary>
        public void setPlot(OxyPlot.WindowsForms.PlotView plot_pm, OxyPlot.WindowsForms.PlotView plot_pwr)
        {
            plot_compressorMap = plot_pm;
            plot_compressorPower = plot_pwr;
            plot_pm.Model = pmmodel1;
            plot_pm.BackColor = SystemColors.Control;
            plot_pwr.Model = pmmodel2;
            plot_pwr.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Turns a reduced mass flow into plotted units by multiplying by rho_t1 * a_t1; for
        /// example 0.1 gives about 39.32, which callers scale by 1000 for the axis, about 39323.
        /// </summary>
        private double massflow_expandX(double massflow_red)
        {
            return massflow_red * (rho_t1 * a_t1);
        }

        /// <summary>
        /// Turns a reduced speed into actual speed; for example 100 gives 34333.87, shown in a
        /// curve title as 34 krpm.
        /// </summary>
        private double speed_expandX(double speed_red)
        {
            return speed_red * a_t1;
        }

        /// <summary>
        /// For each map speed, evaluates both surge polynomials to a surge mass flow, then takes
        /// the first non-NaN pressure ratio and power on that speed's curve at or beyond that mass
        /// flow as the surge point. Does nothing without a loaded map.
        /// </summary>
        private void plotSurgeLine()
        {
            if (arr_speeds_red == null)
            {
                return;
            }

            plot_compressorMap.SuspendLayout();
            plot_compressorPower.SuspendLayout();
            // Each of the four lines is emptied and restarted at (0, 1) before the per-speed
            // points are appended in speed order.
            ls_pr_surgeline_opt?.Points.Clear();
            ls_pr_surgeline_real?.Points.Clear();
            ls_pwr_surgeline_opt?.Points.Clear();
            ls_pwr_surgeline_real?.Points.Clear();
            ls_pr_surgeline_opt.Points.Add(new OxyPlot.DataPoint(0.0, 1.0));
            ls_pr_surgeline_real.Points.Add(new OxyPlot.DataPoint(0.0, 1.0));
            ls_pwr_surgeline_opt.Points.Add(new OxyPlot.DataPoint(0.0, 1.0));
            ls_pwr_surgeline_real.Points.Add(new OxyPlot.DataPoint(0.0, 1.0));
            // ind walks arr_pressureRatioLst and arr_powerLst in step with arr_speeds_red.
            int ind = 0;
            foreach (double speed_red in arr_speeds_red)
            {
                double speedMult = 1;
                double massflow_surgeOpt_red = 0;
                double massflow_surgeReal_red = 0;
                double surgepr_opt = double.NaN;
                double surgepr_real = double.NaN;
                double surgepwr_opt = double.NaN;
                double surgepwr_real = double.NaN;
                // Coefficient k multiplies speed_red to the k-th power, lowest power first. With
                // coefficients 0.01 and 0.0002 and a reduced speed of 100, the surge flow is 0.01
                // + 0.02 = 0.03.
                foreach (double coeff in arr_surge_mfVsSpeed_red_opt)
                {
                    massflow_surgeOpt_red += coeff * speedMult;
                    speedMult *= speed_red;
                }
                speedMult = 1;
                foreach (double coeff in arr_surge_mfVsSpeed_red_real)
                {
                    massflow_surgeReal_red += coeff * speedMult;
                    speedMult *= speed_red;
                }

                // Scans the mass flow grid from the low end; at the first grid point at or above a
                // surge flow, the inner loops search forward along the curve past NaN gaps. A
                // value once found stays fixed, and the scan ends early when all four are found.
                for (int massflowInd = 0; massflowInd < lst_massflow_red.Count; massflowInd++)
                {
                    if (lst_massflow_red[massflowInd] >= massflow_surgeOpt_red)
                    {
                        if (double.IsNaN(surgepr_opt))
                        {
                            for (int prInd = massflowInd; prInd < arr_pressureRatioLst[ind].Count; prInd++)
                            {
                                if (!double.IsNaN(arr_pressureRatioLst[ind][prInd]))
                                {
                                    surgepr_opt = arr_pressureRatioLst[ind][prInd];
                                    break;
                                }
                            }
                        }
                        if (double.IsNaN(surgepwr_opt))
                        {
                            for (int pwrInd = massflowInd; pwrInd < arr_powerLst[ind].Count; pwrInd++)
                            {
                                if (!double.IsNaN(arr_powerLst[ind][pwrInd]))
                                {
                                    surgepwr_opt = arr_powerLst[ind][pwrInd];
                                    break;
                                }
                            }
                        }
                    }
                    if (lst_massflow_red[massflowInd] >= massflow_surgeReal_red)
                    {
                        if (double.IsNaN(surgepr_real))
                        {
                            for (int prInd = massflowInd; prInd < arr_pressureRatioLst[ind].Count; prInd++)
                            {
                                if (!double.IsNaN(arr_pressureRatioLst[ind][prInd]))
                                {
                                    surgepr_real = arr_pressureRatioLst[ind][prInd];
                                    break;
                                }
                            }
                        }
                        if (double.IsNaN(surgepwr_real))
                        {
                            for (int pwrInd = massflowInd; pwrInd < arr_powerLst[ind].Count; pwrInd++)
                            {
                                if (!double.IsNaN(arr_powerLst[ind][pwrInd]))
                                {
                                    surgepwr_real = arr_powerLst[ind][pwrInd];
                                    break;
                                }
                            }
                        }
                    }
                    if (!double.IsNaN(surgepr_opt) && !double.IsNaN(surgepwr_opt) && !double.IsNaN(surgepr_real) && !double.IsNaN(surgepwr_real))
                    {
                        break;
                    }
                }
                // Points use the polynomial surge flow as x, not the grid flow where the value was
                // found, scaled by 1000 like the curves.
                double massflowSurgeOpt = massflow_expandX(massflow_surgeOpt_red);
                double massflowSurgeReal = massflow_expandX(massflow_surgeReal_red);
                // A speed whose curve has no value at or past the surge flow adds no point to that
                // line, and the line joins its neighbours directly.
                if (!double.IsNaN(surgepr_opt))
                {
                    ls_pr_surgeline_opt.Points.Add(new OxyPlot.DataPoint(1000 * massflowSurgeOpt, surgepr_opt));
                }
                if (!double.IsNaN(surgepwr_opt))
                {
                    ls_pwr_surgeline_opt.Points.Add(new OxyPlot.DataPoint(1000 * massflowSurgeOpt, surgepwr_opt));
                }
                if (!double.IsNaN(surgepr_real))
                {
                    ls_pr_surgeline_real.Points.Add(new OxyPlot.DataPoint(1000 * massflowSurgeReal, surgepr_real));
                }
                if (!double.IsNaN(surgepwr_real))
                {
                    ls_pwr_surgeline_real.Points.Add(new OxyPlot.DataPoint(1000 * massflowSurgeReal, surgepwr_real));
                }
                ind++;                
            }
            // Both models are redrawn with their data refreshed while the views' layout is
            // suspended.
            pmmodel1.InvalidatePlot(true);
            pmmodel2.InvalidatePlot(true);
            plot_compressorMap.ResumeLayout();
            plot_compressorPower.ResumeLayout();
        }

        /// <summary>
        /// Rebuilds the per-speed series from the loaded arrays: earlier series are removed from
        /// the models, new ones are filled from the non-NaN values, then the axis limits are set
        /// from the extremes found. Needs a loaded map and setPlot.
        /// </summary>
        private void plotCompressorMap()
        {
            int arrlen = arr_speeds_red.Length;
            double maxPower = 0;
            double maxPressureratio = 0;
            double minPressureratio = double.PositiveInfinity;
            // On the first load these arrays are null, so there is nothing to remove.
            if (ls_pressureMassflow != null)
            {
                foreach (LineSeries ls in ls_pressureMassflow)
                {
                    pmmodel1.Series.Remove(ls);
                }
            }
            if (ls_powerMassflow != null)
            {
                foreach (LineSeries ls in ls_powerMassflow)
                {
                    pmmodel2.Series.Remove(ls);
                }
            }
            ls_pressureMassflow = new LineSeries[arrlen];
            ls_powerMassflow = new LineSeries[arrlen];
            for (int speedInd = 0; speedInd < arrlen; speedInd++)
            {
                ls_pressureMassflow[speedInd]= new LineSeries();
                // Title is the expanded speed in thousands with no decimals; reduced 100 gives
                // 34333.87, shown as 34 krpm.
                ls_pressureMassflow[speedInd].Title = (speed_expandX(arr_speeds_red[speedInd]) / 1000.0).ToString("F0") + " krpm";
                ls_pressureMassflow[speedInd].CanTrackerInterpolatePoints = false;
                ls_pressureMassflow[speedInd].LineStyle = LineStyle.Solid;
                ls_pressureMassflow[speedInd].StrokeThickness = 2.5;
                ls_pressureMassflow[speedInd].MarkerType = MarkerType.None;
                ls_pressureMassflow[speedInd].Selectable = true;
                ls_pressureMassflow[speedInd].YAxisKey = "ax_pressureratio";
                ls_pressureMassflow[speedInd].Selectable = false;

                ls_powerMassflow[speedInd] = new LineSeries();
                ls_powerMassflow[speedInd].CanTrackerInterpolatePoints = false;
                ls_powerMassflow[speedInd].LineStyle = LineStyle.Solid;
                ls_powerMassflow[speedInd].StrokeThickness = 2.5;
                ls_powerMassflow[speedInd].MarkerType = MarkerType.None;
                ls_powerMassflow[speedInd].Selectable = true;
                ls_powerMassflow[speedInd].YAxisKey = "ax_power";
                ls_powerMassflow[speedInd].Selectable = false;
            }
            for (int speedInd = 0; speedInd < arrlen; speedInd++)
            {
                // Row mfInd is plotted at lst_massflow_red[mfInd]; NaN entries are skipped, so the
                // line joins the points on either side of a gap.
                for (int mfInd = 0; mfInd < arr_pressureRatioLst[speedInd].Count; mfInd++)
                {
                    double massflow_red = lst_massflow_red[mfInd];
                    double pressureratio = arr_pressureRatioLst[speedInd][mfInd];
                    if (!double.IsNaN(pressureratio))
                    {
                        ls_pressureMassflow[speedInd].Points.Add(new OxyPlot.DataPoint(1000 * massflow_expandX(massflow_red), pressureratio));
                        if (pressureratio > maxPressureratio)
                        {
                            maxPressureratio = pressureratio;
                        }
                        if (pressureratio < minPressureratio)
                        {
                            minPressureratio = pressureratio;
                        }
                    }
                }
                // Power rows index the same mass flow grid; the loader never compares their first
                // column to the pressure section, so both sections must list rows in the same
                // order.
                for (int mfInd = 0; mfInd < arr_powerLst[speedInd].Count; mfInd++)
                {
                    double massflow_red = lst_massflow_red[mfInd];
                    double power = arr_powerLst[speedInd][mfInd];
                    if (!double.IsNaN(power))
                    {
                        ls_powerMassflow[speedInd].Points.Add(new OxyPlot.DataPoint(1000 * massflow_expandX(massflow_red), power));
                        if (power > maxPower)
                        {
                            maxPower = power;
                        }
                    }
                }
            }

            // New series are added after the fixed tracking and surge series, so they come later
            // in each model's series list.
            plot_compressorMap.SuspendLayout();
            plot_compressorPower.SuspendLayout();
            foreach (LineSeries ls in ls_pressureMassflow)
            {
                pmmodel1.Series.Add(ls);
            }
            foreach (LineSeries ls in ls_powerMassflow)
            {
                pmmodel2.Series.Add(ls);
            }
            ax_massflow1.AbsoluteMinimum = 0;
            ax_massflow2.AbsoluteMinimum = 0;
            // The mass flow axes may extend 20 percent beyond the last grid flow: 1200 is the
            // plot's 1000 scale times 1.2. Pressure ratio allows 0.9 to 1.2 times its extremes and
            // power 0 to 1.2 times its maximum.
            ax_massflow1.AbsoluteMaximum = 1200 * massflow_expandX(lst_massflow_red[lst_massflow_red.Count - 1]);
            ax_massflow2.AbsoluteMaximum = 1200 * massflow_expandX(lst_massflow_red[lst_massflow_red.Count - 1]);
            ax_power.AbsoluteMinimum = 0;
            ax_power.AbsoluteMaximum = 1.2 * maxPower;
            ax_pressureRatio.AbsoluteMinimum = 0.9 * minPressureratio;
            ax_pressureRatio.AbsoluteMaximum = 1.2 * maxPressureratio;
            pmmodel1.InvalidatePlot(true);
            pmmodel2.InvalidatePlot(true);
            plot_compressorMap.ResumeLayout();
            plot_compressorPower.ResumeLayout();
        }

        /// <summary>
        /// Parses the map with a stage counter that expects in order: &lt;Speed&gt; and a line of
        /// reduced speeds; &lt;Massflow/Pressureratio&gt; and rows of mass flow then one pressure
        /// ratio per speed; &lt;Massflow/ShaftPower&gt; and rows of the same shape;
        /// &lt;MotorLosses&gt; and a coefficient line; &lt;SurgeLine_opt&gt; and
        /// &lt;SurgeLine_real&gt;, each followed by a coefficient line. Numbers use invariant
        /// culture, so the decimal separator is a period.
        /// </summary>
        public bool loadCompressorMap(string path)
        {
            // The reader is opened on the path directly, so a missing or unreadable file throws
            // out of this method instead of returning false.
            StreamReader sr = new StreamReader(path);
            int stage = 0;
            bool valid = true;
            int numinList = 0;
            int arrlen;
            // Reading stops at the first invalid line. Lines after the last coefficient line match
            // no case of the switch and are read but ignored.
            while (valid && !sr.EndOfStream)
            {
                string[] strlist;
                string curLine = sr.ReadLine();
                switch (stage)
                {
                    // Section tags must match the whole line exactly, with no surrounding spaces.
                    case 0:
                        if (curLine == "<Speed>")
                        {
                            stage++;
                        }
                        else
                        {
                            valid = false;
                        }
                        break;

                    // The number of speeds here fixes the column count every map row must have,
                    // plus one for the leading mass flow; each speed gets its own pressure and
                    // power lists.
                    case 1:
                        strlist = curLine.Split(new char[] { ',' });
                        numinList = strlist.Length;
                        arr_speeds_red = new double[numinList];
                        lst_massflow_red = new List<double>(2000);
                        arr_powerLst = new List<double>[numinList];
                        arr_powerLstMinInd = new int[numinList];
                        arr_powerLstMaxInd = new int[numinList];
                        arr_pressureRatioLst = new List<double>[numinList];
                        arrlen = 0;
                        foreach (string str in strlist)
                        {
                            try
                            {
                                arr_powerLst[arrlen] = new List<double>(2000);
                                // -1 means no non-NaN power has been seen on that curve yet.
                                arr_powerLstMinInd[arrlen] = -1;
                                arr_powerLstMaxInd[arrlen] = -1;
                                arr_pressureRatioLst[arrlen] = new List<double>(2000);
                                arr_speeds_red[arrlen++] = Convert.ToDouble(str, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                valid = false;
                            }
                        }
                        stage++;
                        break;

                    case 2:
                        if (curLine == "<Massflow/Pressureratio>")
                        {
                            stage++;
                        }
                        else
                        {
                            valid = false;
                        }
                        break;

                    // Rows are read until the power tag; each row adds one grid mass flow and one
                    // pressure ratio per speed. With two speeds a row looks like 0.05,1.2,NaN.
                    case 3:
                        if (curLine == "<Massflow/ShaftPower>")
                        {
                            stage++;
                        }
                        else
                        {
                            strlist = curLine.Split(new char[] { ',' });
                            // A row with the wrong column count ends the load as invalid.
                            if (strlist.Length != numinList + 1)
                            {
                                valid = false;
                            }
                            else
                            {
                                double massflow_red;
                                try
                                {
                                    massflow_red = Convert.ToDouble(strlist[0], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    valid = false;
                                    // This break leaves the switch; valid is false, so the while
                                    // loop ends too.
                                    break;
                                }
                                lst_massflow_red.Add(massflow_red);

                                for (int speedind = 0; speedind < numinList; speedind++)
                                {
                                    double pressureratio;
                                    try
                                    {
                                        // The literal token NaN marks a curve with no point at
                                        // this mass flow.
                                        if (strlist[speedind + 1] == "NaN")
                                        {
                                            pressureratio = double.NaN;
                                        }
                                        else
                                        {
                                            pressureratio = Convert.ToDouble(strlist[speedind + 1], CultureInfo.InvariantCulture);
                                        }
                                    }
                                    catch
                                    {
                                        valid = false;
                                        break;
                                    }
                                    arr_pressureRatioLst[speedind].Add(pressureratio);
                                }
                            }
                        }

                        break;

                    case 4:
                        if (curLine == "<MotorLosses>")
                        {
                            stage++;
                        }
                        else
                        {
                            strlist = curLine.Split(new char[] { ',' });
                            if (strlist.Length != numinList + 1)
                            {
                                valid = false;
                            }
                            else
                            {
                                try
                                {
                                    // The leading mass flow is only checked to be a number and is
                                    // not stored, since power rows reuse the grid from the
                                    // pressure section.
                                    Convert.ToDouble(strlist[0], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    valid = false;
                                    break;
                                }

                                for (int speedind = 0; speedind < numinList; speedind++)
                                {
                                    double power;
                                    try
                                    {
                                        if (strlist[speedind + 1] == "NaN")
                                        {
                                            power = double.NaN;
                                        }
                                        else
                                        {
                                            power = Convert.ToDouble(strlist[speedind + 1], CultureInfo.InvariantCulture);
                                        }
                                    }
                                    catch
                                    {
                                        valid = false;
                                        break;
                                    }
                                    arr_powerLst[speedind].Add(power);
                                    // Tracks the first and last non-NaN power row per speed: the
                                    // first hit sets the min index, each later hit moves the max
                                    // index. Values 5, NaN, 7 and 8 at rows 0 to 3 give min 0 and
                                    // max 3.
                                    if (!double.IsNaN(power))
                                    {
                                        if (arr_powerLstMinInd[speedind] == -1)
                                        {
                                            arr_powerLstMinInd[speedind] = arr_powerLst[speedind].Count - 1;
                                        }
                                        else
                                        {
                                            arr_powerLstMaxInd[speedind] = arr_powerLst[speedind].Count - 1;
                                        }
                                    }                                    
                                }
                            }
                        }
                        break;

                    // The motor loss coefficients are one comma-separated line; numinList is
                    // reused as the fill index here, as the speed count is no longer needed.
                    case 5:
                        strlist = curLine.Split(new char[] { ',' });
                        arrlen = strlist.Length;
                        arr_losscoeffs = new double[arrlen];
                        numinList = 0;
                        foreach (string str in strlist)
                        {
                            try
                            {
                                arr_losscoeffs[numinList++] = Convert.ToDouble(str, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                valid = false;
                            }
                        }
                        stage++;
                        break;

                    case 6:
                        if (curLine == "<SurgeLine_opt>")
                        {
                            stage++;
                        }
                        else
                        {
                            valid = false;
                        }
                        break;

                    // Coefficients of the opt surge polynomial, lowest power first.
                    case 7:
                        strlist = curLine.Split(new char[] { ',' });
                        arrlen = strlist.Length;
                        arr_surge_mfVsSpeed_red_opt = new double[arrlen];
                        numinList = 0;
                        foreach (string str in strlist)
                        {
                            try
                            {
                                arr_surge_mfVsSpeed_red_opt[numinList++] = Convert.ToDouble(str, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                valid = false;
                            }
                        }
                        stage++;
                        break;

                    case 8:
                        if (curLine == "<SurgeLine_real>")
                        {
                            stage++;
                        }
                        else
                        {
                            valid = false;
                        }
                        break;

                    // Reading this line moves the stage to 10, the only value counted as complete.
                    case 9:
                        strlist = curLine.Split(new char[] { ',' });
                        arrlen = strlist.Length;
                        arr_surge_mfVsSpeed_red_real = new double[arrlen];
                        numinList = 0;
                        foreach (string str in strlist)
                        {
                            try
                            {
                                arr_surge_mfVsSpeed_red_real[numinList++] = Convert.ToDouble(str, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                valid = false;
                            }
                        }
                        stage++;
                        break;
                }                
            }
            // The reader is closed once the file is read, before the plots are built. An
            // exception raised by the StreamReader itself escapes before reaching it.
            sr.Close();
            // Curves are plotted before surge lines. plotSurgeLine only needs the map arrays, but
            // both methods depend on setPlot having been called first, because they use the
            // PlotView fields.
            // A file that ends before its last section is no map either.
            valid = valid && stage == 10;
            if (valid)
            {
                _cmFilePath = path;
                plotCompressorMap();
                plotSurgeLine();
            }
            else
            {
                // On failure the map arrays are cleared, so the handler and plotSurgeLine behave
                // as if no map were loaded.
                _cmFilePath = "Select Compressor Map File";
                arr_speeds_red = null;
                arr_losscoeffs = null;
                arr_surge_mfVsSpeed_red_opt = null;
                arr_surge_mfVsSpeed_red_real = null;
                lst_massflow_red = null;
                arr_powerLst = null;
                arr_powerLstMinInd = null;
                arr_powerLstMaxInd = null;
            }
            return valid;
        }

        /// <summary>
        /// Takes one step of an iterative search for the x index at which the weighted blend of two
        /// curves reaches yVal. Indexes are clamped to each curve's valid range, each curve's slope
        /// is a central difference over the neighbouring indexes, and the step is the remaining y
        /// difference over the blended slope, halved, which damps the step, and capped at 500
        /// indexes either way.
        /// </summary>
        private int interpolateMap(double yVal, List<double> yLower, int minyLowerInd, int maxyLowerInd, List<double> yUpper, int minyUpperInd, int maxyUpperInd, double lowerWeight, double upperWeight, int prevXInd)
        {
            int curXIndexLower = Math.Min(Math.Max(prevXInd, minyLowerInd), maxyLowerInd);
            int curXIndexUpper = Math.Min(Math.Max(prevXInd, minyUpperInd), maxyUpperInd);
            int nextXIndexLower = Math.Min(Math.Max(curXIndexLower + 1, minyLowerInd), maxyLowerInd);
            int nextXIndexUpper = Math.Min(Math.Max(curXIndexUpper + 1, minyUpperInd), maxyUpperInd);
            int lastFromRightXIndexLower = Math.Min(Math.Max(curXIndexLower - 1, minyLowerInd), maxyLowerInd);
            int lastFromRightXIndexUpper = Math.Min(Math.Max(curXIndexUpper - 1, minyUpperInd), maxyUpperInd);

            double yValNextXLower = yLower[nextXIndexLower];
            double yValLastXLower = yLower[lastFromRightXIndexLower];
            double yValNextXUpper = yUpper[nextXIndexUpper];
            double yValLastXUpper = yUpper[lastFromRightXIndexUpper];
            // Example: both curves hold 1.8, 1.9 and 2.0 at indexes 9 to 11, weights are 0.5 each
            // and prevXInd is 10. Slopes are 0.1, the blended value is 1.9, and for yVal 2.3 the
            // step is 0.4 / 0.1 / 2 = 2, giving index 12 before clamping.
            double mLower = (yValNextXLower - yValLastXLower) / (nextXIndexLower - lastFromRightXIndexLower);
            double mUpper = (yValNextXUpper - yValLastXUpper) / (nextXIndexUpper - lastFromRightXIndexUpper);
            double mIdeal = mLower * lowerWeight + mUpper * upperWeight;
            double yValIdeal = upperWeight * yUpper[curXIndexUpper] + lowerWeight * yLower[curXIndexLower];
            double diff = yVal - yValIdeal;
            int stepsToGo;
            // A flat slope still moves one index toward yVal, so the search does not stall.
            if (mIdeal == 0)
            {
                stepsToGo = diff > 0 ? 1 : -1;
            }
            else
            {
                stepsToGo = (int)Math.Min(Math.Max(diff / mIdeal / 2, -500), 500);
            }
            prevXInd += stepsToGo;
            // The result is clamped between the lower curve's first valid index and the upper
            // curve's last.
            prevXInd = Math.Min(Math.Max(prevXInd, minyLowerInd), maxyUpperInd);
            return prevXInd;
        }

        /// <summary>
        /// Read-only snapshots of the last accepted update.
        /// </summary>
        public double Speed
        {
            get { return _speedVal; }
        }
        public double PressureRatio
        {
            get { return _pressureratioVal; }
        }
        public double InletPressure
        {
            get { return _inletPresureVal; }
        }
        public double OutletPressure
        {
            get { return _outletPresureVal; }
        }
        public double Massflow
        {
            get { return _massflowVal; }
        }
        public double OutputPower
        {
            get { return _outpowerVal; }
        }
        public double CompPower 
        { 
            get { return _comppowerVal; } 
        }
        public double MotorLoss
        {
            get { return _motlossesVal; }
        }
        /// <summary>
        /// True only when all five measured sources are assigned; the speed reference is not
        /// required.
        /// </summary>
        public bool Supported
        {
            get {
                return _massflow != null && _inletPressure != null && _outletPressure != null && _speed != null && _power != null;
            }
        }
        public string CompressorMapFilePath
        {
            get { return _cmFilePath; }
        }

        public Variable MassflowVariable
        {
            get {
                return _massflow;
            }
            // Setting a new variable unsubscribes the old one first, so the handler is never
            // attached twice. null (no variable chosen) only unsubscribes.
            set
            {
                if (_massflow != null)
                {
                    _massflow.evnt_ValueChanged -= evnthndl_VariableChanged;                    
                }
                _massflow = value;
                if (_massflow == null)
                    return;
                // The new variable is registered for update with its own device's collection, not
                // the one passed to the constructor.
                _massflow.CelDevice.VarCollection.addVariableForUpdate(_massflow);
                _massflow.evnt_ValueChanged += evnthndl_VariableChanged;
            }
        }

        public Variable InletPressureVariable
        {
            get
            {
                return _inletPressure;
            }
            set
            {
                if (_inletPressure != null)
                {
                    _inletPressure.evnt_ValueChanged -= evnthndl_VariableChanged;
                }
                _inletPressure = value;
                if (_inletPressure == null)
                    return;
                _inletPressure.CelDevice.VarCollection.addVariableForUpdate(_inletPressure);
                _inletPressure.evnt_ValueChanged += evnthndl_VariableChanged;
            }
        }

        public Variable OutletPressureVariable
        {
            get
            {
                return _outletPressure;
            }
            set
            {
                if (_outletPressure != null)
                {
                    _outletPressure.evnt_ValueChanged -= evnthndl_VariableChanged;
                }
                _outletPressure = value;
                if (_outletPressure == null)
                    return;
                _outletPressure.CelDevice.VarCollection.addVariableForUpdate(_outletPressure);
                _outletPressure.evnt_ValueChanged += evnthndl_VariableChanged;
            }
        }

        /// <summary>
        /// Scale factors and offsets take effect at the next accepted update, which reads the
        /// cached values again.
        /// </summary>
        public double MassflowScaleFactor
        {
            set { _massflowScaleFactor = value; }
            get { return _massflowScaleFactor; }
        }
        public double InletPressureScaleFactor
        {
            set { _inletPressureScaleFactor = value; }
            get { return _inletPressureScaleFactor; }
        }
        public double OutletPressureScaleFactor
        {
            set { _outletPressureScaleFactor = value; }
            get { return _outletPressureScaleFactor; }
        }

        public double MassflowOffset
        {
            set { _massflowOffset = value; }
            get { return _massflowOffset; }
        }
        public double InletPressureOffset
        {
            set { _inletPressureOffset = value; }
            get { return _inletPressureOffset; }
        }
        public double OutletPressureOffset
        {
            set { _outletPressureOffset = value; }
            get { return _outletPressureOffset; }
        }

        /// <summary>
        /// Only requests recording; points are appended once the speed has stayed near its
        /// reference for more than RECORDING_START_DELAY_S.
        /// </summary>
        public void StartRecording()
        {
            _recordingStarted = true;
        }

        /// <summary>
        /// Stops appending from the next update on but keeps the points already recorded.
        /// </summary>
        public void StopRecording()
        {
            _recordingStarted = false;
        }

        /// <summary>
        /// Clears the recorded trace on both plots; the change is drawn at the next accepted
        /// update, which invalidates both models.
        /// </summary>
        public void ResetRecording()
        {
            ls_pressuretrackingRecord.Points.Clear();
            ls_pwrtrackingRecord.Points.Clear();
        }

        /// <summary>
        /// Shared handler for all six variables, whichever changed: the var and value arguments are
        /// only passed along when marshalling, and every value is read from the variables' caches
        /// instead.
        /// </summary>
        private void evnthndl_VariableChanged(Variable var, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value)
        {            
            // Any exception inside is swallowed by the empty catch at the end, so a failing update
            // stops where it failed and the event source never sees it.
            try
            {
                if (plot_compressorMap == null)
                {
                    return;
                }
                // Calls from another thread are re-run synchronously on the plot's UI thread, so
                // all plot and field updates happen on that one thread.
                if (plot_compressorMap.InvokeRequired)
                {
                    VariableValueChangedFunc del = new VariableValueChangedFunc(evnthndl_VariableChanged);
                    plot_compressorMap.Invoke(del, new object[] { var, value });
                }
                else
                { 
                    // At most one update per 100 ms; events inside that window are dropped, not
                    // queued, so the final value of a burst shows only when a later change
                    // arrives.
                    if (DateTime.Now - lastUpdate >= TimeSpan.FromMilliseconds(100))
                    {
                        lastUpdate = DateTime.Now;
                        if (_speed != null)
                        {
                            _speedVal = _speed.CacheFltValue;
                        }
                        else
                        {
                            _speedVal = 0;
                        }
                        if (_speedRef != null)
                        {
                            // Speed counts as reached within 1000 of the reference, for example
                            // 29500 against 30000. The timestamp is set only on the transition
                            // into the band, so staying in it does not restart the delay.
                            if (Math.Abs(_speedVal - _speedRef.CacheFltValue) <= 1000)
                            {
                                if (!_speedReached)
                                {
                                    _speedReachedTime = DateTime.Now;
                                }
                                _speedReached = true;
                            }                        
                            else
                            {
                                _speedReached = false;
                            }
                        }
                        else
                        {
                            _speedReached = false;
                        }
                        // Recording is active only while requested and after the speed has been in
                        // the band for more than 3 seconds; leaving the band stops it, and
                        // re-entering restarts the 3 second wait.
                        if (_recordingStarted)
                        {
                            if (_speedReached)
                            {
                                if (DateTime.Now.Subtract(_speedReachedTime) > TimeSpan.FromSeconds(RECORDING_START_DELAY_S))
                                {
                                    _recording = true;
                                }
                                else
                                {
                                    _recording = false;
                                }
                            }
                            else
                            {
                                _recording = false;
                            }
                        }
                        else
                        {
                            _recording = false;
                        }
                        if (_power != null)
                        {
                            _outpowerVal = _power.CacheFltValue;
                        }
                        else
                        {
                            _outpowerVal = 0;
                        }
                        // motLoss stays 0 unless a map is loaded.
                        double motLoss = 0;
                        if (_massflow != null)
                        {
                            try
                            {
                                // A failing read here detaches and unsubscribes the variable for
                                // the rest of the session.
                                _massflowVal = _massflow.CacheFltValue * _massflowScaleFactor + _massflowOffset;
                            }
                            catch
                            {
                                MassflowVariable = null;
                            }
                        }
                        else
                        {
                            _massflowVal = 0;
                        }
                        if (_inletPressure != null)
                        {
                            try
                            {
                                _inletPresureVal = _inletPressure.CacheFltValue * _inletPressureScaleFactor + _inletPressureOffset;
                            }
                            catch
                            {
                                InletPressureVariable = null;
                            }
                        }
                        else
                        {
                            // Without pressure variables both default to 1000, so the pressure
                            // ratio is 1 when neither is set.
                            _inletPresureVal = 1000;
                        }
                        if (_outletPressure != null)
                        {
                            try
                            {
                                _outletPresureVal = _outletPressure.CacheFltValue * _outletPressureScaleFactor + _outletPressureOffset;
                            }
                            catch
                            {
                                OutletPressureVariable = null;
                            }
                        }
                        else
                        {
                            _outletPresureVal = 1000;
                        }
                        // With an inlet pressure of 100 and an outlet of 250 this gives 2.5.
                        _pressureratioVal = _outletPresureVal / _inletPresureVal;
                        byte curR = 255;
                        byte curG = 0;
                        byte curB = 0;
                        if (arr_speeds_red != null)
                        {
                            int prinInd;
                            // prinInd ends at the first expanded map speed above the current
                            // speed, or at the array length when the speed is at or above all of
                            // them.
                            for (prinInd = 0; prinInd < arr_speeds_red.Length; prinInd++)
                            {
                                if (_speedVal < speed_expandX(arr_speeds_red[prinInd]))
                                {
                                    break;
                                }
                            }
                            int lowerInd, upperInd;
                            double lowerWeight, upperWeight;
                            // Below the lowest map speed, or in a map of one speed, the colour is
                            // scaled from that first curve alone: lowerWeight is 0 and upperWeight
                            // is speed divided by the first speed. For example, 15000 against
                            // 30000 gives 0.5.
                            if (prinInd == 0 || arr_speeds_red.Length == 1)
                            {
                                lowerInd = 0;
                                upperInd = 0;
                                lowerWeight = 0;
                                upperWeight = _speedVal / speed_expandX(arr_speeds_red[0]);
                            }
                            else
                            {
                                // Above the top map speed the last two curves are used and the
                                // weights extrapolate: with expanded map speeds 20000 and 30000, a
                                // speed of 35000 gives upperWeight 1.5 and lowerWeight -0.5, while
                                // 25000 gives 0.5 each.
                                if (prinInd > arr_speeds_red.Length - 1)
                                {
                                    lowerInd = arr_speeds_red.Length - 2;
                                    upperInd = arr_speeds_red.Length - 1;
                                }
                                else
                                {
                                    lowerInd = prinInd - 1;
                                    upperInd = prinInd;
                                }
                                // Linear weights between the two bracketing speeds; they always
                                // sum to 1.
                                upperWeight = (_speedVal - speed_expandX(arr_speeds_red[lowerInd])) / (speed_expandX(arr_speeds_red[upperInd]) - speed_expandX(arr_speeds_red[lowerInd]));
                                lowerWeight = (speed_expandX(arr_speeds_red[upperInd]) - _speedVal) / (speed_expandX(arr_speeds_red[upperInd]) - speed_expandX(arr_speeds_red[lowerInd]));
                            }
                            // Evaluates the loss polynomial from the last coefficient up, in
                            // powers of speed * 0.001. Coefficients 2, 5 and 10 at speed 30000
                            // give 10 + 5 * 30 + 2 * 900 = 1960.
                            double speedMult = 1;
                            for (prinInd = 0; prinInd < arr_losscoeffs.Length; prinInd++)
                            {
                                motLoss += arr_losscoeffs[arr_losscoeffs.Length - 1 - prinInd] * speedMult;
                                speedMult *= (_speedVal * 0.001);
                            }
                            // The live marker colour is blended from the two neighbouring speed
                            // curves, so its colour indicates where the current speed sits between
                            // them. Weights extrapolated past 1 are held to the byte range.
                            curR = (byte)Math.Min(Math.Max(lowerWeight * ls_powerMassflow[lowerInd].ActualColor.R + upperWeight * ls_powerMassflow[upperInd].ActualColor.R, 0), 255);
                            curG = (byte)Math.Min(Math.Max(lowerWeight * ls_powerMassflow[lowerInd].ActualColor.G + upperWeight * ls_powerMassflow[upperInd].ActualColor.G, 0), 255);
                            curB = (byte)Math.Min(Math.Max(lowerWeight * ls_powerMassflow[lowerInd].ActualColor.B + upperWeight * ls_powerMassflow[upperInd].ActualColor.B, 0), 255);
                        }
                        _motlossesVal = motLoss;
                        // Compressor power is the measured output power minus the motor loss
                        // computed from the current speed (0 without a loaded map).
                        _comppowerVal = _outpowerVal - motLoss;
                        OxyColor curCol = OxyColor.FromRgb(curR, curG, curB);

                        // The live markers are replaced, not added to, so each holds only the
                        // latest point.
                        ls_pwrtrackingAct.MarkerStroke = curCol;
                        ls_pwrtrackingAct.Points.Clear();
                        ls_pwrtrackingAct.Points.Add(new OxyPlot.DataPoint(_massflowVal, _comppowerVal));
                        ls_pressuretrackingAct.MarkerStroke= curCol;
                        ls_pressuretrackingAct.Points.Clear();
                        ls_pressuretrackingAct.Points.Add(new OxyPlot.DataPoint(_massflowVal,_pressureratioVal));
                        // Each recorded series is held to about 18000 points by dropping the
                        // oldest; with the 100 ms throttle that is at least 30 minutes of
                        // recording.
                        if (_recording)
                        {
                            if (ls_pwrtrackingRecord.Points.Count > 18000)
                            {
                                ls_pwrtrackingRecord.Points.RemoveAt(0);
                            }
                            ls_pwrtrackingRecord.Points.Add(new OxyPlot.DataPoint(_massflowVal, _comppowerVal));
                            if (ls_pressuretrackingRecord.Points.Count > 18000)
                            {
                                ls_pressuretrackingRecord.Points.RemoveAt(0);
                            }
                            ls_pressuretrackingRecord.Points.Add(new OxyPlot.DataPoint(_massflowVal, _pressureratioVal));
                        }
                        pmmodel2.InvalidatePlot(true);
                        pmmodel1.InvalidatePlot(true);
                        // Listeners are notified only after both plots have been invalidated.
                        evnt_ValuesChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch { }
        }
    }
}
