using OxyPlot;
using OxyPlot.Series;
using SolmeMex.Properties;

namespace SolmeMex
{
    /// <summary>
    /// Controls of the logging plot that propLogging drives: the logged variables with their axis
    /// (1, 2 or none, remembered by id in the settings), one LineSeries per active variable, the
    /// displayed time span, the auto axis switches, Reset, Save and the flash logging window.
    /// </summary>
    internal partial class LoggingControl : UserControl
    {
        public class ActiveLoggingVariable
        {
            /// <summary>
            /// Column of the variable in the logging data.
            /// </summary>
            public int VarIndex;
            public LineSeries series;
        }

        public class UpdatePlotEventArgs : EventArgs
        {
            public bool DisablePlot;
            public bool EnablePlot;
            public bool UpdatePlot;
        }

        public class AxisTitleChangedEventArgs : EventArgs
        {
            public string PrimaryTitle;
            public string PrimaryUnit;
            public string SecondaryTitle;
            public string SecondaryUnit;
        }

        /// <summary>
        /// Spans of the time scale entries in s; the last one is "All".
        /// </summary>
        private static readonly double[] TimeScales_s = { 10, 30, 60, 300, 600, 1800, 3600, 7200, 21600, 86400, double.MaxValue };
        private const string NoAxis = "-";

        public readonly List<ActiveLoggingVariable> active_vars_axis1 = new List<ActiveLoggingVariable>();
        public readonly List<ActiveLoggingVariable> active_vars_axis2 = new List<ActiveLoggingVariable>();

        public event EventHandler<AxisTitleChangedEventArgs>? AxisTitleChanged;
        public event EventHandler<UpdatePlotEventArgs>? UpdatePlot;
        public event EventHandler? SaveRequested;
        public event EventHandler? Reset;
        public event EventHandler<FlashLoggingData>? DisplayFlashDataset;

        private PlotModel? _model;
        private ILoggingData? _loggingData;
        private FlashLogging? _flashLogging;
        private frmFlashLogging? _frmFlashLogging;
        private bool _enableReset;
        /// <summary>
        /// Set by SetMaxDisplayTime, so the next ResetAndDisplayDefaultVariables keeps that span
        /// instead of the remembered one.
        /// </summary>
        private bool _keepDisplayTime;
        /// <summary>
        /// Set while the code itself fills the controls, so their change handlers do nothing.
        /// </summary>
        private bool _loading;

        public LoggingControl()
        {
            InitializeComponent();
            colAxis.Items.AddRange(NoAxis, "1", "2");
            _loading = true;
            cb_timeScale.SelectedIndex = Math.Min(Math.Max(Settings.Default.TimeScale, 0), TimeScales_s.Length - 1);
            _loading = false;
        }

        public bool EnableReset
        {
            get => _enableReset;
            set
            {
                _enableReset = value;
                onUiThread(() => b_reset.Enabled = value);
            }
        }

        public string PanelText
        {
            set => onUiThread(() => gb_logging.Text = value);
        }

        public bool AutoTimeaxis
        {
            get => cb_autoTime.Checked;
            set => cb_autoTime.Checked = value;
        }

        public bool AutoPrimAxis
        {
            get => cb_autoPrim.Checked;
            set => cb_autoPrim.Checked = value;
        }

        public bool AutoSecAxis
        {
            get => cb_autoSec.Checked;
            set => cb_autoSec.Checked = value;
        }

        /// <summary>
        /// The displayed time span in s.
        /// </summary>
        public double disp_time_s => TimeScales_s[Math.Max(cb_timeScale.SelectedIndex, 0)];

        /// <summary>
        /// Shows the whole log (for an earlier log or a flash set) without changing the remembered span.
        /// </summary>
        public void SetMaxDisplayTime()
        {
            onUiThread(() =>
            {
                _loading = true;
                cb_timeScale.SelectedIndex = TimeScales_s.Length - 1;
                _loading = false;
                _keepDisplayTime = true;
            });
        }

        /// <summary>
        /// Shows the variables of a new logging data object, with the remembered axes (or the first
        /// variable on axis 1 and the second on axis 2 when none of them is remembered).
        /// </summary>
        public void ResetAndDisplayDefaultVariables(PlotModel model, ILoggingData loggingData, FlashLogging? flashLogging)
        {
            onUiThread(() =>
            {
                _model = model;
                _loggingData = loggingData;
                _flashLogging = flashLogging;
                b_flashLogging.Enabled = flashLogging != null;

                _loading = true;
                if (!_keepDisplayTime)
                    cb_timeScale.SelectedIndex = Math.Min(Math.Max(Settings.Default.TimeScale, 0), TimeScales_s.Length - 1);
                _keepDisplayTime = false;

                List<uint> axis1 = ids(Settings.Default.Axis1Variables_ids);
                List<uint> axis2 = ids(Settings.Default.Axis2Variables_ids);
                List<ILoggingData.LoggingVariable> vars = loggingData.LoggingVariables;
                bool remembered = vars.Any(v => axis1.Contains(v.ID) || axis2.Contains(v.ID));
                dgv_variables.Rows.Clear();
                for (int i = 0; i < vars.Count; i++)
                {
                    string axis;
                    if (remembered)
                        axis = axis1.Contains(vars[i].ID) ? "1" : axis2.Contains(vars[i].ID) ? "2" : NoAxis;
                    else
                        axis = i == 0 ? "1" : i == 1 ? "2" : NoAxis;
                    dgv_variables.Rows.Add(vars[i].Name, vars[i].Unit, axis);
                }
                _loading = false;
                updateSeries();
            });
        }

        private static List<uint> ids(string setting)
        {
            return setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToList();
        }

        /// <summary>
        /// Rebuilds the series and the active lists from the axis column and tells propLogging.
        /// </summary>
        private void updateSeries()
        {
            if (_model == null || _loggingData == null)
                return;
            UpdatePlot?.Invoke(this, new UpdatePlotEventArgs { DisablePlot = true });
            _model.Series.Clear();
            active_vars_axis1.Clear();
            active_vars_axis2.Clear();
            for (int i = 0; i < dgv_variables.Rows.Count; i++)
            {
                DataGridViewCellStyle nameStyle = dgv_variables.Rows[i].Cells[colName.Index].Style;
                string axis = (string)dgv_variables.Rows[i].Cells[colAxis.Index].Value;
                nameStyle.ForeColor = nameStyle.SelectionForeColor = SystemColors.ControlText;
                if (axis == NoAxis)
                    continue;
                OxyColor color = _model.DefaultColors[i % _model.DefaultColors.Count];
                LineSeries series = new LineSeries { Title = _loggingData.LoggingVariables[i].Name, Color = color, YAxisKey = axis == "1" ? "ax_prim" : "ax_sec" };
                _model.Series.Add(series);
                (axis == "1" ? active_vars_axis1 : active_vars_axis2).Add(new ActiveLoggingVariable { VarIndex = i, series = series });
                // The legend is hidden: the variable's name shows the colour of its line.
                nameStyle.ForeColor = nameStyle.SelectionForeColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
            AxisTitleChanged?.Invoke(this, new AxisTitleChangedEventArgs
            {
                PrimaryTitle = titleOf(active_vars_axis1),
                PrimaryUnit = unitOf(active_vars_axis1),
                SecondaryTitle = titleOf(active_vars_axis2),
                SecondaryUnit = unitOf(active_vars_axis2)
            });
            UpdatePlot?.Invoke(this, new UpdatePlotEventArgs { EnablePlot = true, UpdatePlot = true });
        }

        private string titleOf(List<ActiveLoggingVariable> vars)
        {
            return string.Join(", ", vars.Select(v => _loggingData!.LoggingVariables[v.VarIndex].Name));
        }

        private string unitOf(List<ActiveLoggingVariable> vars)
        {
            return string.Join(", ", vars.Select(v => _loggingData!.LoggingVariables[v.VarIndex].Unit).Distinct());
        }

        private void onUiThread(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        private void dgv_variables_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A combo box cell reports its new value only when committed.
            if (dgv_variables.IsCurrentCellDirty)
                dgv_variables.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Remembers the axes of all listed variables; ids of variables of other sources stay.
        /// </summary>
        private void dgv_variables_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_loading || _loggingData == null || e.RowIndex < 0 || e.ColumnIndex != colAxis.Index)
                return;
            List<uint> axis1 = ids(Settings.Default.Axis1Variables_ids);
            List<uint> axis2 = ids(Settings.Default.Axis2Variables_ids);
            for (int i = 0; i < dgv_variables.Rows.Count; i++)
            {
                uint id = _loggingData.LoggingVariables[i].ID;
                string axis = (string)dgv_variables.Rows[i].Cells[colAxis.Index].Value;
                axis1.Remove(id);
                axis2.Remove(id);
                if (axis == "1")
                    axis1.Add(id);
                else if (axis == "2")
                    axis2.Add(id);
            }
            Settings.Default.Axis1Variables_ids = string.Join(",", axis1);
            Settings.Default.Axis2Variables_ids = string.Join(",", axis2);
            Settings.Default.Save();
            updateSeries();
        }

        private void cb_timeScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            Settings.Default.TimeScale = cb_timeScale.SelectedIndex;
            Settings.Default.Save();
            // The span applies to the automatic time axis.
            AutoTimeaxis = true;
            UpdatePlot?.Invoke(this, new UpdatePlotEventArgs { UpdatePlot = true });
        }

        private void cb_auto_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePlot?.Invoke(this, new UpdatePlotEventArgs { UpdatePlot = true });
        }

        private void b_reset_Click(object sender, EventArgs e)
        {
            Reset?.Invoke(this, EventArgs.Empty);
        }

        private void b_save_Click(object sender, EventArgs e)
        {
            SaveRequested?.Invoke(this, EventArgs.Empty);
        }

        private void b_flashLogging_Click(object sender, EventArgs e)
        {
            if (_frmFlashLogging == null || _frmFlashLogging.IsDisposed)
            {
                _frmFlashLogging = new frmFlashLogging(_flashLogging!);
                _frmFlashLogging.DisplayFlashDataset += (s, fld) => DisplayFlashDataset?.Invoke(this, fld);
            }
            else
            {
                _frmFlashLogging.FlashLogging = _flashLogging!;
            }
            _frmFlashLogging.Show(FindForm());
            _frmFlashLogging.Activate();
        }
    }
}
