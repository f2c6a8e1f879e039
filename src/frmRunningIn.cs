/*
 * Lets the user edit a list of run-in steps (speed in rpm, CW or CCW, dwell in seconds), previews
 * them as a planned speed curve, and then drives the connected device through them on a
 * BackgroundWorker while plotting measured speed and power. PlotRuninCurve is the hub: every edit,
 * reorder, load and the initial setup calls it, and it rebuilds the runinSpeeds, runinCCW,
 * runinDuration, runinAccTime and runinStartCmdDelay arrays, the reference series and
 * ExpectedNrOfRotations. The worker reads only those arrays, and the list and profile buttons are
 * disabled while it runs, so the plan cannot change mid-run. Samples travel from the worker to the
 * UI thread as RuninWorkProgress objects through ReportProgress, and RunWorkerCompleted restores
 * the buttons. The form closes itself when the device reports a disconnect, and detaches from that
 * event while closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PilotControls;

namespace SolmeMex
{
    class frmRunningIn : Form
    {
        /// <summary>
        /// Extra seconds allowed beyond a step's planned ramp time (runinAccTime) before the worker
        /// gives up waiting for the speed to come within 100 rpm of the target.
        /// </summary>
        const int RUNIN_TIMEOUT = 5;
        /// <summary>
        /// Seconds the worker waits, after switching the drive off for a direction change, for
        /// Default.Status to read 1 before it fails the run.
        /// </summary>
        const int RUNIN_STOPTIMEOUT = 10;

        /// <summary>
        /// Device passed in by the constructor; its parameters shape the default profile and the
        /// planned curve, and the worker commands it during a run.
        /// </summary>
        LanbezaDevice _celDevice;
        
        /// <summary>
        /// The connection event may be raised off the UI thread, so the handler re-invokes itself
        /// on the UI thread through Invoke before touching the form. On a disconnect it closes the
        /// form, which runs FormClosing and so cancels any run and detaches this handler.
        /// </summary>
        private void evnthndl_DeviceConnected(LanbezaDevice celDev, bool Connected, LanbezaDevice.CONNECTIONTYPES Type)
        {
            if (this.InvokeRequired)
            {
                CelDeviceConnectedFunc mdelegate = new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
                this.Invoke(mdelegate, celDev, Connected, Type);
            }
            else
            {
                if (!Connected)
                {
                    Close();
                }
            }
        }

        public frmRunningIn(LanbezaDevice celDevice)
        {
            // InitializeComponent must come first so the list view and plot exist before
            // Initialize fills and plots them.
            InitializeComponent();
            _celDevice = celDevice;
            _celDevice.evnt_DeviceConnected += new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
            Initialize();
        }

        /// <summary>
        /// The handler is removed in Destroy when the form closes; removing it again here does
        /// nothing.
        /// </summary>
        ~frmRunningIn()
        {
            _celDevice.evnt_DeviceConnected -= new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
        }

        /// <summary>
        /// The button's text doubles as the run state. RunWorkerAsync is called before the series
        /// are cleared; this is fine because ProgressChanged is queued to this UI thread and cannot
        /// run until this handler returns.
        /// </summary>
        private void b_startstop_Click(object sender, EventArgs e)
        {
            if (b_startstop.Text == "Start")
            {
                b_startstop.Text = "Cancel";
                lv_runinsteps.Enabled = false;
                backgroundWorker.RunWorkerAsync();
                // Power extremes are reset per run so the power axis in ProgressChanged fits only
                // this run's samples.
                _maxPwr = double.NegativeInfinity;
                _minPwr = double.PositiveInfinity;
                ls_speed.Points.Clear();ls_power.Points.Clear();
                b_loadProfile.Enabled = false;
                b_saveProfile.Enabled = false;
                b_saveResults.Enabled = false;
            }
            else
            {
                // CancelAsync only sets CancellationPending; the worker sees it at its next poll,
                // at most about 100 ms later, switches the drive off and finishes. The button
                // stays disabled until RunWorkerCompleted re-enables it, so a second run cannot
                // start while the first is still winding down.
                backgroundWorker.CancelAsync();
                b_startstop.Text = "Start";
                b_startstop.Enabled = false;
            }
        }

        /// <summary>
        /// Moves the selected step one place up by removing and reinserting the same item, then
        /// renumbers only the two rows whose positions changed. Example: the row at index 3 moves
        /// to index 2 and gets Id "3", and the row that was at 2 is now at 3 with Id "4". Nothing
        /// happens for the first row.
        /// </summary>
        private void moveUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lv_runinsteps.SelectedIndices.Count > 0)
            {
                int index = lv_runinsteps.SelectedIndices[0];
                if (index > 0)
                {
                    ListViewItem swapItem = lv_runinsteps.Items[index];
                    lv_runinsteps.Items.RemoveAt(index);
                    lv_runinsteps.Items.Insert(index - 1, swapItem);
                    lv_runinsteps.Items[index].Text = (index + 1).ToString();
                    lv_runinsteps.Items[index - 1].Text = (index ).ToString();
                    PlotRuninCurve();
                }
            }
        }
        
        /// <summary>
        /// Mirror of the move up: the row at index 2 moves to 3 with Id "4", and the row now at 2
        /// gets Id "3". Nothing happens for the last row.
        /// </summary>
        private void moveDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lv_runinsteps.SelectedIndices.Count > 0)
            {
                int index = lv_runinsteps.SelectedIndices[0];
                if (index < lv_runinsteps.Items.Count - 1)
                {
                    ListViewItem swapItem = lv_runinsteps.Items[index];
                    lv_runinsteps.Items.RemoveAt(index);
                    lv_runinsteps.Items.Insert(index + 1, swapItem);
                    lv_runinsteps.Items[index].Text = (index + 1).ToString();
                    lv_runinsteps.Items[index + 1].Text = (index + 2).ToString();
                    PlotRuninCurve();
                }
            }
            
        }

        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveCurrentItemFromList();
        }

        /// <summary>
        /// With a selection, a default step of 1000 rpm, CW, 10 s is inserted before the selected
        /// row, every row after it is renumbered, and the new row is opened in the edit dialog.
        /// Without a selection the step is appended with Id Count + 1. In both cases the curve is
        /// replotted.
        /// </summary>
        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lv_runinsteps.SelectedIndices.Count > 0)
            {
                int index = lv_runinsteps.SelectedIndices[0];
                ListViewItem insertItem = new ListViewItem();
                insertItem.Text = (index + 1).ToString();
                insertItem.SubItems.AddRange(new string[] { "1000", "CW", "10" });
                lv_runinsteps.Items.Insert(index, insertItem);
                for (int i = index + 1; i < lv_runinsteps.Items.Count; i++)
                {
                    lv_runinsteps.Items[i].Text = (i + 1).ToString();
                }
                // SelectedItems is ordered by position and the new row sits just before the
                // previous selection, so the ItemActivate call below edits the new row.
                lv_runinsteps.Items[index].Selected = true;
                lv_runinsteps_ItemActivate(lv_runinsteps,null);
            }
            else
            {
                ListViewItem insertItem = new ListViewItem();
                insertItem.Text = (lv_runinsteps.Items.Count + 1).ToString();
                insertItem.SubItems.AddRange(new string[] { "1000", "CW", "10" });
                lv_runinsteps.Items.Add(insertItem);
            }
            PlotRuninCurve();
        }
        
        private void lv_runinsteps_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Reads the selected row, opens frmRunningInEdit modally, and writes back only when the
        /// dialog reports Valid, rounding speed and duration to whole numbers with F0. Row text is
        /// parsed with the current culture, the same culture used when rows are filled, while
        /// profile files use the invariant culture. A row that does not parse is skipped silently,
        /// and the curve is replotted in every case.
        /// </summary>
        private void lv_runinsteps_ItemActivate(object sender, EventArgs e)
        {
            if (lv_runinsteps.SelectedItems.Count > 0)
            {
                try
                {
                    double speed = Convert.ToDouble(lv_runinsteps.SelectedItems[0].SubItems[1].Text);
                    bool ccw = lv_runinsteps.SelectedItems[0].SubItems[2].Text == "CCW";
                    double time = Convert.ToDouble(lv_runinsteps.SelectedItems[0].SubItems[3].Text);
                    frmRunningInEdit runinEdit = new frmRunningInEdit(speed, time, ccw);
                    runinEdit.ShowDialog();
                    if (runinEdit.Valid)
                    {
                        lv_runinsteps.SelectedItems[0].SubItems[1].Text = runinEdit.Speed.ToString("F0");
                        lv_runinsteps.SelectedItems[0].SubItems[2].Text = runinEdit.CCW ? "CCW" : "CW";
                        lv_runinsteps.SelectedItems[0].SubItems[3].Text = runinEdit.Duration.ToString("F0");
                    }
                }
                catch { }
            }
            PlotRuninCurve();
        }
        
        private void lv_runinsteps_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// On a load failure the current list is kept and a message is shown.
        /// </summary>
        private void b_loadProfile_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Lanbeza Runin Profile|*.crp";
            ofd.Title = "SolmeMex - Specify runin profile file ...";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (!LoadRuninProfile(ofd.FileName))
                {
                    MessageBox.Show("The selected runin profile file is invalid.", "SolmeMex"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// The file is written from the arrays PlotRuninCurve last built, not read directly from
        /// the list view.
        /// </summary>
        private void b_saveProfile_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Lanbeza Runin Profile|*.crp";
            sfd.Title = "SolmeMex - Specify runin profile file ...";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                if (!SaveRuninProfile(sfd.FileName))
                {
                    MessageBox.Show("The runin profile file could not be saved.", "SolmeMex"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Reachable only after a run left at least one sample, which SaveResults needs because it
        /// takes the first point as the time origin.
        /// </summary>
        private void b_saveResults_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Text file|*.txt|All files|*.*";
            sfd.Title = "SolmeMex - Specify runin result target file ...";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                if (!SaveResults(sfd.FileName))
                {
                    MessageBox.Show("The runin data could not be saved.", "SolmeMex"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void b_close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancelling here asks a running worker to stop the drive. Destroy detaches the connection
        /// handler, so later device events no longer reach this form.
        /// </summary>
        private void frmRunningIn_FormClosing(object sender, FormClosingEventArgs e)
        {
            backgroundWorker.CancelAsync();
            Destroy();
        }

        private void frmRunningIn_Load(object sender, EventArgs e)
        {

        }

        void Initialize()
        {
            // The default profile has nine 10 s steps built from quarters of the device's maximum
            // speed. The factor (i + 1) % 5 gives 1, 2, 3, 4 for i = 0..3, i = 4 is a stop, and i
            // = 5..8 give 1, 2, 3, 4 again in CCW. With MaxRotSpeed 40000 this is 10000, 20000,
            // 30000, 40000 rpm CW, then 0, then 10000 to 40000 rpm CCW.
            double sp = _celDevice.Parameters.MaxRotSpeed / 4;
            for (uint i = 0; i < 9; i++)
            {
                ListViewItem item = new ListViewItem();
                item.Text = (i + 1).ToString();
                double speed;
                if (i % 5 != 4)
                {
                    speed = sp * ((i + 1) % 5);
                }
                else
                {
                    speed = 0;
                }
                bool ccw =  i > 4;
                double duration = 10;
                item.SubItems.AddRange(new string[] { speed.ToString(), ccw ? "CCW" : "CW", duration.ToString() });
                lv_runinsteps.Items.Add(item);
            }
            // The plot must be built before PlotRuninCurve, which writes into its series and axes.
            InitilizePlot(plot_runin);
            PlotRuninCurve();            
        }

        void Destroy()
        {
            // A freshly built delegate removes the subscription because delegates compare equal by
            // target and method.
            _celDevice.evnt_DeviceConnected -= new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
        }

        private OxyPlot.PlotModel pmmodel;
        private OxyPlot.Series.LineSeries ls_reference;
        private OxyPlot.Series.LineSeries ls_speed;
        private OxyPlot.Series.LineSeries ls_power;
        OxyPlot.Axes.LinearAxis ax_speed,ax_power, ax_time;

        /// <summary>
        /// Builds the plot model with time on the bottom axis in seconds, speed on the left in krpm
        /// and power on the right in W. Each series attaches to an axis through a YAxisKey that
        /// matches the axis Key. ls_reference is the dashed planned curve filled by PlotRuninCurve,
        /// while ls_speed and ls_power are filled by ProgressChanged during a run. A legend is
        /// added but kept hidden.
        /// </summary>
        void InitilizePlot(OxyPlot.WindowsForms.PlotView plot)
        {
            pmmodel = new OxyPlot.PlotModel();
            pmmodel.Legends.Add(new OxyPlot.Legends.Legend { LegendSymbolLength = 30, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight });
            pmmodel.IsLegendVisible = false;

            ax_time = new OxyPlot.Axes.LinearAxis();
            ax_time.Title = "Time";
            ax_time.Unit = "s";
            ax_time.MajorGridlineStyle = OxyPlot.LineStyle.None;
            ax_time.MinorGridlineStyle = OxyPlot.LineStyle.Dot;
            ax_time.Position = OxyPlot.Axes.AxisPosition.Bottom;
            ax_time.AbsoluteMinimum = 0;
            pmmodel.Axes.Add(ax_time);

            ax_speed = new OxyPlot.Axes.LinearAxis();
            ax_speed.Title = "Speed";
            ax_speed.Unit = "krpm";
            ax_speed.MajorGridlineStyle = OxyPlot.LineStyle.None;
            ax_speed.MinorGridlineStyle = OxyPlot.LineStyle.Dot;
            ax_speed.Position = OxyPlot.Axes.AxisPosition.Left;
            ax_speed.Key = "ax_speed";
            pmmodel.Axes.Add(ax_speed);

            ax_power = new OxyPlot.Axes.LinearAxis();
            ax_power.Title = "Power";
            ax_power.Unit = "W";
            ax_power.MajorGridlineStyle = OxyPlot.LineStyle.None;
            ax_power.MinorGridlineStyle = OxyPlot.LineStyle.Dot;
            ax_power.Position = OxyPlot.Axes.AxisPosition.Right;
            ax_power.Key = "ax_power";
            pmmodel.Axes.Add(ax_power);

            ls_speed = new OxyPlot.Series.LineSeries();
            ls_speed.CanTrackerInterpolatePoints = false;
            ls_speed.Color = OxyPlot.OxyColors.Blue;
            ls_speed.LineStyle = OxyPlot.LineStyle.Solid;
            ls_speed.StrokeThickness = 2.5;
            ls_speed.MarkerType = OxyPlot.MarkerType.None;
            ls_speed.Selectable = true;
            ls_speed.YAxisKey = "ax_speed";
            ls_speed.Selectable = false;
            pmmodel.Series.Add(ls_speed);

            ls_reference = new OxyPlot.Series.LineSeries();
            ls_reference.CanTrackerInterpolatePoints = false;
            ls_reference.Color = OxyPlot.OxyColors.DeepSkyBlue;
            ls_reference.LineStyle = OxyPlot.LineStyle.Dash;
            ls_reference.StrokeThickness = 2.5;
            ls_reference.MarkerType = OxyPlot.MarkerType.None;
            ls_reference.Selectable = true;
            ls_reference.YAxisKey = "ax_speed";
            ls_reference.Selectable = false;
            pmmodel.Series.Add(ls_reference);

            ls_power = new OxyPlot.Series.LineSeries();
            ls_power.CanTrackerInterpolatePoints = false;
            ls_power.Color = OxyPlot.OxyColors.Red;
            ls_power.LineStyle = OxyPlot.LineStyle.Solid;
            ls_power.StrokeThickness = 2.5;
            ls_power.MarkerType = OxyPlot.MarkerType.None;
            ls_power.Selectable = true;
            ls_power.YAxisKey = "ax_power";
            ls_power.CanTrackerInterpolatePoints = false;
            ls_power.Selectable = false;
            pmmodel.Series.Add(ls_power);

            plot.Model = pmmodel;
            plot.BackColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// Per-step plan, rebuilt by PlotRuninCurve and read by the worker and SaveRuninProfile.
        /// Each array has one slot more than the list has rows; that last slot is an added stop
        /// step (speed 0, CW, no dwell), so the worker ends by waiting for standstill. runinAccTime
        /// holds each step's planned ramp seconds, and runinStartCmdDelay the part of that time
        /// spent stopping before the step's own ramp.
        /// </summary>
        double[] runinSpeeds;
        bool[] runinCCW;
        double[] runinDuration;
        double[] runinAccTime;
        double[] runinStartCmdDelay;

        /// <summary>
        /// Simulates the profile from standstill. For each step it ramps the modelled speed,
        /// appends reference points in krpm (negative for CCW), adds the step's dwell, and
        /// accumulates ExpectedNrOfRotations as the area under the rpm curve divided by 60. Ramps
        /// use AccRatioBelowSync below the band between SyncSpeedLo and SyncSpeedHi and
        /// AccRatioAboveSync above it, and ramp time is the speed change divided by the rate.
        /// Finally it sets the axis ranges and enables Start and Save Profile only when the list
        /// has rows.
        /// </summary>
        void PlotRuninCurve()
        {
            double minspeed = double.PositiveInfinity;
            double maxspeed = double.NegativeInfinity;

            runinSpeeds = new double[lv_runinsteps.Items.Count + 1];
            runinCCW = new bool[lv_runinsteps.Items.Count + 1];
            runinDuration = new double[lv_runinsteps.Items.Count + 1];
            runinAccTime = new double[lv_runinsteps.Items.Count + 1];
            runinStartCmdDelay = new double[lv_runinsteps.Items.Count + 1];

            ls_reference.Points.Clear();
            double accBelowSync = _celDevice.Parameters.AccRatioBelowSync;
            double accAboveSync = _celDevice.Parameters.AccRatioAboveSync;
            double syncSpeedHigh = _celDevice.Parameters.SyncSpeedHi;
            double syncSpeedLow = _celDevice.Parameters.SyncSpeedLo;

            ls_reference.Points.Add(new OxyPlot.DataPoint(0, 0.0));
            double currentSpeed = 0;
            double currentTime = 0;
            
            // aboveSyncSpeed tracks which rate applies to the modelled speed; oldpol is the
            // previous step's direction, compared with the next step's to detect a reversal.
            bool aboveSyncSpeed = false;
            bool oldpol= false;
            ExpectedNrOfRotations = 0;

            bool loopagain = false;
            int stepnr = 0;
            
            foreach (ListViewItem lvi in lv_runinsteps.Items)
            {
                do
                {
                    double setSpeed = 0;
                    bool ccw = false;
                    double duration = 0;
                    double accTime = 0;
                    double startCmdDelay = 0;
                    if (!loopagain)
                    {
                        // If a field fails to parse, it and the fields after it keep their
                        // defaults, so an unreadable speed plans a zero-length CW stop.
                        try
                        {
                            setSpeed = Convert.ToDouble(lvi.SubItems[1].Text);
                            ccw = lvi.SubItems[2].Text == "CCW";
                            duration = Convert.ToDouble(lvi.SubItems[3].Text);
                        }
                        catch { }
                    }
                    // A stop or a direction change first brings the modelled speed to zero: down
                    // to SyncSpeedLo at the upper rate if above the band, then to 0 at the lower
                    // rate. Example: from 6000 rpm with SyncSpeedLo 2000, accAboveSync 1000 and
                    // accBelowSync 500, this takes 4 s plus 4 s, so startCmdDelay is 8 s, which
                    // the worker waits out before it checks the speed.
                    if (setSpeed == 0 || (oldpol != ccw))
                    {
                        if (aboveSyncSpeed)
                        {
                            double acctocontrol = (currentSpeed - syncSpeedLow) / accAboveSync;
                            ExpectedNrOfRotations += acctocontrol * 0.5 * ((currentSpeed) + syncSpeedLow) / 60;
                            accTime += acctocontrol;
                            currentTime += acctocontrol;
                            currentSpeed = syncSpeedLow;
                            aboveSyncSpeed = false;
                            ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol? -1:1)*currentSpeed * 0.001));
                        }
                        double acctostop = currentSpeed / accBelowSync;
                        ExpectedNrOfRotations += acctostop * 0.5 * ((currentSpeed) + 0) / 60;
                        accTime += acctostop;
                        currentTime += acctostop;
                        currentSpeed = 0;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                        startCmdDelay = accTime;
                    }
                    oldpol = ccw;
                    // When a step drops below the band, the part above SyncSpeedLo uses the upper
                    // rate, and the else branch below finishes the ramp at the lower rate.
                    if ((aboveSyncSpeed) && (setSpeed < syncSpeedLow))
                    {
                        double acctocontrol = (currentSpeed - syncSpeedLow) / accAboveSync;
                        ExpectedNrOfRotations += acctocontrol * 0.5 * ((currentSpeed) + syncSpeedLow) / 60;
                        accTime += acctocontrol;
                        currentTime += acctocontrol;
                        currentSpeed = syncSpeedLow;
                        aboveSyncSpeed = false;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                    }
                    // When a step rises above the band, the ramp to SyncSpeedHi uses the lower
                    // rate and the rest uses the upper rate. Example: from 0 to 10000 rpm with
                    // SyncSpeedHi 3000, accBelowSync 500 and accAboveSync 1000, this takes 6 s to
                    // reach 3000, then 7 s more to reach 10000.
                    if ((!aboveSyncSpeed) && (setSpeed > syncSpeedHigh))
                    {
                        double acctocontrol = (syncSpeedHigh - currentSpeed) / accBelowSync;
                        ExpectedNrOfRotations += acctocontrol * 0.5 * ((syncSpeedHigh)+currentSpeed) / 60;
                        accTime += acctocontrol;
                        currentTime += acctocontrol;
                        currentSpeed = syncSpeedHigh;
                        aboveSyncSpeed = true;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                    }
                    if (aboveSyncSpeed)
                    {
                        // This is negative when slowing down, so the ramp time is taken as
                        // absolute, for the time and for the revolutions alike.
                        double acctocontrol = (setSpeed - currentSpeed) / accAboveSync;
                        ExpectedNrOfRotations += Math.Abs(acctocontrol) * 0.5 * ((setSpeed) + currentSpeed) / 60;
                        accTime += Math.Abs(acctocontrol);
                        currentTime += Math.Abs(acctocontrol);
                        currentSpeed = setSpeed;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                        currentTime += duration;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                        // Dwell revolutions are duration times rpm over 60; for example, 10 s at
                        // 1000 rpm adds about 166.7.
                        ExpectedNrOfRotations += duration * setSpeed / 60;
                    }
                    else
                    {
                        double acctocontrol = (setSpeed - currentSpeed) / accBelowSync;
                        ExpectedNrOfRotations += Math.Abs(acctocontrol) * 0.5 * ((setSpeed) + currentSpeed) / 60;
                        accTime += Math.Abs(acctocontrol);
                        currentTime += Math.Abs(acctocontrol);
                        currentSpeed = setSpeed;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                        currentTime += duration;
                        ls_reference.Points.Add(new OxyPlot.DataPoint(currentTime, (oldpol ? -1 : 1) * currentSpeed * 0.001));
                        ExpectedNrOfRotations += duration * setSpeed / 60;
                    }
                    // The signed krpm extremes reached at each step's set speed; they size the
                    // speed axis.
                    if (((oldpol ? -1 : 1) * currentSpeed * 0.001) > maxspeed)
                    {
                        maxspeed = ((oldpol ? -1 : 1) * currentSpeed * 0.001);
                    }
                    if (((oldpol ? -1 : 1) * currentSpeed * 0.001) < minspeed)
                    {
                        minspeed = ((oldpol ? -1 : 1) * currentSpeed * 0.001);
                    }
                    runinSpeeds[stepnr] = setSpeed;
                    runinCCW[stepnr] = ccw;
                    runinDuration[stepnr] = duration;
                    runinAccTime[stepnr] = accTime;
                    runinStartCmdDelay[stepnr] = startCmdDelay;
                    stepnr++;
                    // After the last row, stepnr equals Count and loopagain becomes true, so the
                    // do-while runs that row once more. The repeat skips parsing, leaving speed,
                    // direction and duration at 0, CW and 0, which fills the extra stop slot.
                    // stepnr is then Count + 1, loopagain turns false and the loop ends. For any
                    // other row loopagain stays false, so each row runs once.
                    if (stepnr == lv_runinsteps.Items.Count)
                    {
                        if (!loopagain)
                        {
                            loopagain = true;
                        }
                        else
                        {
                            loopagain = false;
                        }
                    }
                    else
                    {
                        loopagain = false;
                    }
                } while (loopagain);
            }

            // The time axis ends at the planned total, and the speed axis is padded by 10% of its
            // span on each side; for example, extremes of 40 and -40 krpm give an axis from -48 to
            // 48.
            if (lv_runinsteps.Items.Count > 0)
            {
                ax_time.AbsoluteMaximum = currentTime;
                ax_time.Maximum = currentTime;
                ax_time.Zoom(0, currentTime);
                double diff = (maxspeed - minspeed);
                maxspeed += 0.1*Math.Abs(diff);
                minspeed -= 0.1*Math.Abs(diff);
                ax_speed.AbsoluteMaximum = maxspeed;
                ax_speed.AbsoluteMinimum = minspeed;
                ax_speed.Maximum = maxspeed;
                ax_speed.Minimum = minspeed;
                ax_speed.Zoom(minspeed,  maxspeed);
                b_startstop.Enabled = true;
                b_saveProfile.Enabled = true;
            }
            else
            {
                b_startstop.Enabled = false;
                b_saveProfile.Enabled = false;
            }
            plot_runin.InvalidatePlot(false);
            // The label shows measured over expected revolutions; the measured part is 0 until a
            // run reports progress.
            lab_nrOfRotations.Text = "0/" + ExpectedNrOfRotations.ToString("F0");
        }

        double ExpectedNrOfRotations = 0;
        double _minPwr;
        double _maxPwr;

        /// <summary>
        /// One sample handed from the worker to the UI thread: seconds since the run started, speed
        /// in krpm (negative for CCW), output power, and revolutions so far truncated to an
        /// integer.
        /// </summary>
        class RuninWorkProgress
        {
            public double time;
            public double speed;
            public double power;
            public int NrOfRotations;
        }

        /// <summary>
        /// Runs on a worker thread and steps through the planned arrays, including the final stop
        /// slot. For each step it commands the drive and then polls every 100 ms: first it waits
        /// out startCmdDelay, then waits until the actual speed is within 100 rpm of the target,
        /// failing after runinAccTime plus RUNIN_TIMEOUT seconds, then holds for the step's
        /// duration and fails if the speed strays more than 500 rpm. e.Result set to false marks a
        /// failure and e.Cancel marks a cancel; either one ends the loop.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RuninWorkProgress rwp;
            double nrOfRotations = 0;
            DateTime starttime = DateTime.Now;
            DateTime lastupdate = DateTime.Now;
            // DateTime.MinValue marks that no sample has been taken yet, so the first sample adds
            // no revolutions.
            DateTime lasttime = DateTime.MinValue;
            double lastSpeed = 0;
            bool speedReached;
            e.Result = true;
            // Starting from the first step's direction means step 0 never triggers the
            // direction-change stop wait.
            bool lastccw = runinCCW[0];
            bool negOrigin = _celDevice.Parameters.NegativeRotDirection;
            for(int stepnr =0; stepnr < runinSpeeds.Length;stepnr++)
            {
                lastupdate = DateTime.Now;
                speedReached = false;
                // On a direction change the drive is switched off and the worker waits for Status
                // 1 before the new direction is written. It keeps sampling during the wait, so the
                // plot and the revolution count keep running, and it fails after RUNIN_STOPTIMEOUT
                // seconds.
                if(lastccw != runinCCW[stepnr])
                {
                    _celDevice.Default.Start = false;
                    while (_celDevice.Default.Status != 1)
                    {
                        if (DateTime.Now.Subtract(lastupdate) > TimeSpan.FromSeconds(RUNIN_STOPTIMEOUT))
                        {
                            e.Result = false;
                            break;
                        }
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                        double speed = _celDevice.Default.ActualSpeed;
                        double power = _celDevice.VariableValueByID((uint)PriviDex.ValnedorIntLib.ValnedorIntVarList.VL_IDS.VL_OUTPUTPOWER);
                        DateTime time = DateTime.Now;
                        if(lasttime != DateTime.MinValue)
                        {
                            // Trapezoid integration of the measured speed; for example, 0.1 s
                            // between samples at 1000 and 1200 rpm adds 0.1 * 0.5 * 2200 / 60 ≈
                            // 1.83 revolutions.
                            nrOfRotations += ((time - lasttime).TotalSeconds) * 0.5 * (speed + lastSpeed) / 60;
                        }
                        lasttime = time;
                        lastSpeed = speed;
                        rwp = new RuninWorkProgress();
                        rwp.time = (DateTime.Now - starttime).TotalSeconds;
                        rwp.speed = (lastccw ? -1 : 1) * 0.001 * speed;
                        rwp.power = power;
                        rwp.NrOfRotations = (int)nrOfRotations;
                        
                        backgroundWorker.ReportProgress(0, rwp);
                    }                  
                                      
                }
                // Keeps a failed or cancelled stop wait from going on to command the next step.
                if (!(bool)e.Result || e.Cancel) break;
                // A zero step only switches the drive off. Otherwise the speed reference and the
                // direction are written before the speed-control startup is issued, and lastccw
                // follows the commanded direction.
                if (runinSpeeds[stepnr] == 0)
                {
                    _celDevice.Default.Start = false;
                }
                else
                {
                    _celDevice.Default.SpeedReference = (int)runinSpeeds[stepnr];
                    _celDevice.Parameters.NegativeRotDirection = runinCCW[stepnr];
                    _celDevice.Default.StartupState(PriviDex.ValnedorIntLib.ValnedorIntVarList.STARTUP_STATE_legacy.STRT_SPEEDCTRL, true);
                    lastccw = runinCCW[stepnr];
                }
                while (true)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    if(!_celDevice.Default.DeviceError.isEmpty)
                    {
                        e.Result = false;
                        break;
                    }
                    // speedReached false means the drive is still ramping. speedReached true means
                    // the dwell timer, restarted at lastupdate, is running for the step duration.
                    if(speedReached) // warte bis Duration erfüllt
                    {
                        if( Math.Abs(_celDevice.Default.ActualSpeed - runinSpeeds[stepnr] ) > 500)
                        {
                            e.Result = false;
                            break;
                        }
                        if (DateTime.Now.Subtract(lastupdate) >= TimeSpan.FromSeconds(runinDuration[stepnr]))
                        {
                            speedReached = false;
                            break;
                        }
                    }
                    else
                    {
                        // No speed check is made before startCmdDelay has passed, so a drive that
                        // is still stopping is not judged against the new target.
                        if (DateTime.Now.Subtract(lastupdate) >= TimeSpan.FromSeconds(runinStartCmdDelay[stepnr]))
                        {
                            if (Math.Abs(_celDevice.Default.ActualSpeed - runinSpeeds[stepnr]) < 100)
                            {
                                // lastupdate is reset here, so the dwell is timed from the moment
                                // the speed was reached rather than from when the step was
                                // commanded.
                                lastupdate = DateTime.Now;
                                speedReached = true;
                            }
                            else
                            {
                                // This timeout counts from when the step began, so it includes the
                                // startCmdDelay wait and any direction-change wait.
                                if (DateTime.Now.Subtract(lastupdate) > TimeSpan.FromSeconds(runinAccTime[stepnr] + RUNIN_TIMEOUT))
                                {
                                    e.Result = false;
                                    break;
                                }
                            }
                        }
                    }
                    System.Threading.Thread.Sleep(100);
                    double speed = _celDevice.Default.ActualSpeed;
                    double power = _celDevice.VariableValueByID((uint)PriviDex.ValnedorIntLib.ValnedorIntVarList.VL_IDS.VL_OUTPUTPOWER);
                    DateTime time = DateTime.Now;
                    if (lasttime != DateTime.MinValue)
                    {
                        nrOfRotations += ((time - lasttime).TotalSeconds) * 0.5 * (speed + lastSpeed) / 60;
                    }
                    lasttime = time;
                    lastSpeed = speed;
                    rwp = new RuninWorkProgress();
                    rwp.time = (DateTime.Now - starttime).TotalSeconds;
                    rwp.speed = (lastccw ? -1 : 1) * 0.001 * speed;
                    rwp.power = power;
                    rwp.NrOfRotations = (int)nrOfRotations;
                    backgroundWorker.ReportProgress(0, rwp);
                }
                if (!(bool)e.Result || e.Cancel) break;
            }
            // Once the loop ends, for success, failure or cancel alike, the drive is switched off
            // and the direction parameter read before the run is restored.
            _celDevice.Default.Start = false;
            _celDevice.Parameters.NegativeRotDirection = negOrigin;
        }

        /// <summary>
        /// Runs on the UI thread for each sample. It appends to the measured series, fits the power
        /// axis to the range seen so far with a 1 W margin (samples of 120 and 180 W give 119 to
        /// 181), and widens the time axis only once the run passes the planned end.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            RuninWorkProgress rwp = (RuninWorkProgress)e.UserState;
            ls_speed.Points.Add(new OxyPlot.DataPoint(rwp.time, rwp.speed));
            ls_power.Points.Add(new OxyPlot.DataPoint(rwp.time, rwp.power));

            if (rwp.power > _maxPwr)
            {
                _maxPwr = rwp.power;
            }
            if (rwp.power < _minPwr)
            {
                _minPwr = rwp.power;
            }
            ax_power.Maximum = _maxPwr + 1;
            ax_power.Minimum = _minPwr - 1;
            ax_power.AbsoluteMaximum = _maxPwr+1;
            ax_power.AbsoluteMinimum = _minPwr - 1;
            ax_power.Zoom(_minPwr - 1, _maxPwr + 1);

            if (rwp.time > ax_time.AbsoluteMaximum)
            {
                ax_time.Maximum = rwp.time;
                ax_time.AbsoluteMaximum = rwp.time;
                ax_time.Zoom(0,  rwp.time);
            }
            
            plot_runin.InvalidatePlot(false);
            lab_nrOfRotations.Text = rwp.NrOfRotations.ToString() +"/"+ ExpectedNrOfRotations.ToString("F0");
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any unsuccessful result that was not a cancel is reported as a speed deviation,
            // including timeouts, device errors and an exception in the worker (no Result then).
            if ((!e.Cancelled) && (e.Error != null || !((bool)e.Result)))
            {
                MessageBox.Show("Runin was aborted because speed deviation was too high.", "SolmeMex"
                    , MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            b_loadProfile.Enabled = true;
            b_saveProfile.Enabled = true;
            lv_runinsteps.Enabled = true;
            // Results can be saved only if at least one sample was plotted.
            b_saveResults.Enabled = ls_speed.Points.Count > 0;
            b_startstop.Text = "Start";
            b_startstop.Enabled = true;
        }

        /// <summary>
        /// Removes the selected row and renumbers the rows after it from its position onward;
        /// nothing happens without a selection.
        /// </summary>
        private void RemoveCurrentItemFromList()
        {
            if (lv_runinsteps.SelectedIndices.Count > 0)
            {
                int index = lv_runinsteps.SelectedIndices[0];
                lv_runinsteps.Items.RemoveAt(index);
                for (int i = index; i < lv_runinsteps.Items.Count; i++)
                {
                    lv_runinsteps.Items[i].Text = (i + 1).ToString();
                }
                PlotRuninCurve();
            }
        }
        
        /// <summary>
        /// Writes a tab-separated table with a header line, using the invariant culture. Time is
        /// shifted so the first sample is 0.0, and speed is converted from krpm back to signed rpm;
        /// for example, 12.3456 becomes "12346". ls_power is indexed in step with ls_speed because
        /// ProgressChanged adds to both together. Any exception returns false.
        /// </summary>
        private bool SaveResults(string path)
        {
            try
            {
                using System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
                sw.WriteLine("Time [s]\tSpeed [rpm]\tPower[W]");
                double starttime = ls_speed.Points[0].X;
                for (int i = 0; i < ls_speed.Points.Count; i++)
                {
                    string line = (ls_speed.Points[i].X - starttime).ToString("F1", System.Globalization.CultureInfo.InvariantCulture)
                        + "\t" + (ls_speed.Points[i].Y * 1000).ToString("F0", System.Globalization.CultureInfo.InvariantCulture)
                        + "\t" + ls_power.Points[i].Y.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
                    sw.WriteLine(line);
                }
                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one line per step, tab-separated as speed, CW or CCW, and duration, in the
        /// invariant culture. The last array slot, the added stop, is not written, so loading the
        /// file back rebuilds the same rows. Any exception returns false.
        /// </summary>
        private bool SaveRuninProfile(string path)
        {
            try
            {
                using System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
                for (int i = 0; i < runinSpeeds.Length - 1; i++)
                {
                    string line = runinSpeeds[i].ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + "\t" + (runinCCW[i] ? "CCW":"CW")
                        + "\t" + runinDuration[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                    sw.WriteLine(line);
                }
                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each line must split into exactly three tab-separated fields, and the direction is CCW
        /// only on an exact "CCW" match, anything else being CW. The list is replaced only when
        /// every line parses; one bad line, an empty line included, leaves the list unchanged and
        /// returns false. An empty file clears the list.
        /// </summary>
        private bool LoadRuninProfile(string path)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(path);
            List<double> speed = new List<double>();
            List<bool> ccw = new List<bool>();
            List<double> duration = new List<double>();

            bool success = true;
            while (!sr.EndOfStream)
            {
                string[] subStrings = sr.ReadLine().Split('\t');
                if (subStrings.Length == 3)
                {
                    try
                    {
                        speed.Add(Convert.ToDouble(subStrings[0], System.Globalization.CultureInfo.InvariantCulture));
                        ccw.Add(subStrings[1].CompareTo("CCW") == 0);
                        duration.Add(Convert.ToDouble(subStrings[2], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        success = false;
                        break;
                    }
                }
                else
                {
                    success = false;
                    break;
                }
            }
            if (success)
            {
                lv_runinsteps.Items.Clear();
                for (int i = 0; i < speed.Count; i++)
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = (i + 1).ToString();
                    // Rows get current-culture text, matching how the list is parsed everywhere
                    // else.
                    item.SubItems.AddRange(new string[] { speed[i].ToString(), (ccw[i] ? "CCW" : "CW"), duration[i].ToString() });
                    lv_runinsteps.Items.Add(item);
                }
                PlotRuninCurve();
            }
            sr.Close();
            return success;
        }


        #region Designer generated code
        /// <summary>
        /// Container that owns the context menu strip and is released by Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRunningIn));
            this.b_close = new System.Windows.Forms.Button();
            this.lab_nrOfRotations = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.b_startstop = new System.Windows.Forms.Button();
            this.b_saveProfile = new System.Windows.Forms.Button();
            this.b_loadProfile = new System.Windows.Forms.Button();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.b_saveResults = new System.Windows.Forms.Button();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runinContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.lv_runinsteps = new System.Windows.Forms.ListView();
            this.plot_runin = new OxyPlot.WindowsForms.PlotView();
            this.runinContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // b_close
            // 
            this.b_close.Location = new System.Drawing.Point(12, 446);
            this.b_close.Name = "b_close";
            this.b_close.Size = new System.Drawing.Size(75, 23);
            this.b_close.TabIndex = 82;
            this.b_close.Text = "Close";
            this.b_close.UseVisualStyleBackColor = true;
            this.b_close.Click += new System.EventHandler(this.b_close_Click);
            // 
            // lab_nrOfRotations
            // 
            this.lab_nrOfRotations.AutoSize = true;
            this.lab_nrOfRotations.Location = new System.Drawing.Point(139, 223);
            this.lab_nrOfRotations.Name = "lab_nrOfRotations";
            this.lab_nrOfRotations.Size = new System.Drawing.Size(16, 13);
            this.lab_nrOfRotations.TabIndex = 85;
            this.lab_nrOfRotations.Text = "---";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 223);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 13);
            this.label1.TabIndex = 84;
            this.label1.Text = "Approx. nr of rotations";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // b_startstop
            // 
            this.b_startstop.Location = new System.Drawing.Point(479, 446);
            this.b_startstop.Name = "b_startstop";
            this.b_startstop.Size = new System.Drawing.Size(75, 23);
            this.b_startstop.TabIndex = 80;
            this.b_startstop.Text = "Start";
            this.b_startstop.UseVisualStyleBackColor = true;
            this.b_startstop.Click += new System.EventHandler(this.b_startstop_Click);
            // 
            // b_saveProfile
            // 
            this.b_saveProfile.Location = new System.Drawing.Point(479, 412);
            this.b_saveProfile.Name = "b_saveProfile";
            this.b_saveProfile.Size = new System.Drawing.Size(75, 23);
            this.b_saveProfile.TabIndex = 79;
            this.b_saveProfile.Text = "Save Profile";
            this.b_saveProfile.UseVisualStyleBackColor = true;
            this.b_saveProfile.Click += new System.EventHandler(this.b_saveProfile_Click);
            // 
            // b_loadProfile
            // 
            this.b_loadProfile.Location = new System.Drawing.Point(398, 412);
            this.b_loadProfile.Name = "b_loadProfile";
            this.b_loadProfile.Size = new System.Drawing.Size(75, 23);
            this.b_loadProfile.TabIndex = 78;
            this.b_loadProfile.Text = "Load Profile";
            this.b_loadProfile.UseVisualStyleBackColor = true;
            this.b_loadProfile.Click += new System.EventHandler(this.b_loadProfile_Click);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.addToolStripMenuItem.Text = "Add";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // b_saveResults
            // 
            this.b_saveResults.Enabled = false;
            this.b_saveResults.Location = new System.Drawing.Point(467, 222);
            this.b_saveResults.Name = "b_saveResults";
            this.b_saveResults.Size = new System.Drawing.Size(87, 23);
            this.b_saveResults.TabIndex = 81;
            this.b_saveResults.Text = "Save Results";
            this.b_saveResults.UseVisualStyleBackColor = true;
            this.b_saveResults.Click += new System.EventHandler(this.b_saveResults_Click);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.removeToolStripMenuItem.Text = "Remove";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // moveUpToolStripMenuItem
            // 
            this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
            this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.moveUpToolStripMenuItem.Text = "Move Up";
            this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
            // 
            // runinContextMenu
            // 
            this.runinContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem,
            this.removeToolStripMenuItem,
            this.addToolStripMenuItem});
            this.runinContextMenu.Name = "runinContextMenu";
            this.runinContextMenu.Size = new System.Drawing.Size(139, 92);
            // 
            // moveDownToolStripMenuItem
            // 
            this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
            this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.moveDownToolStripMenuItem.Text = "Move Down";
            this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.moveDownToolStripMenuItem_Click);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Duration (s)";
            this.columnHeader4.Width = 81;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "direction of rotation";
            this.columnHeader3.Width = 120;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Speed (rpm)";
            this.columnHeader2.Width = 84;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Id";
            this.columnHeader1.Width = 40;
            // 
            // lv_runinsteps
            // 
            this.lv_runinsteps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lv_runinsteps.ContextMenuStrip = this.runinContextMenu;
            this.lv_runinsteps.FullRowSelect = true;
            this.lv_runinsteps.GridLines = true;
            this.lv_runinsteps.Location = new System.Drawing.Point(12, 272);
            this.lv_runinsteps.MultiSelect = false;
            this.lv_runinsteps.Name = "lv_runinsteps";
            this.lv_runinsteps.Size = new System.Drawing.Size(542, 134);
            this.lv_runinsteps.TabIndex = 77;
            this.lv_runinsteps.UseCompatibleStateImageBehavior = false;
            this.lv_runinsteps.View = System.Windows.Forms.View.Details;
            this.lv_runinsteps.ItemActivate += new System.EventHandler(this.lv_runinsteps_ItemActivate);
            this.lv_runinsteps.SelectedIndexChanged += new System.EventHandler(this.lv_runinsteps_SelectedIndexChanged);
            this.lv_runinsteps.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_runinsteps_KeyDown);
            // 
            // plot_runin
            // 
            this.plot_runin.BackColor = System.Drawing.SystemColors.Window;
            this.plot_runin.Location = new System.Drawing.Point(12, 11);
            this.plot_runin.Name = "plot_runin";
            this.plot_runin.PanCursor = System.Windows.Forms.Cursors.Hand;
            this.plot_runin.Size = new System.Drawing.Size(542, 205);
            this.plot_runin.TabIndex = 83;
            this.plot_runin.Text = "plot_runin";
            this.plot_runin.ZoomHorizontalCursor = System.Windows.Forms.Cursors.SizeWE;
            this.plot_runin.ZoomRectangleCursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.plot_runin.ZoomVerticalCursor = System.Windows.Forms.Cursors.SizeNS;
            // 
            // frmRunningIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 480);
            this.Controls.Add(this.b_close);
            this.Controls.Add(this.lab_nrOfRotations);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.b_startstop);
            this.Controls.Add(this.b_saveProfile);
            this.Controls.Add(this.b_loadProfile);
            this.Controls.Add(this.b_saveResults);
            this.Controls.Add(this.lv_runinsteps);
            this.Controls.Add(this.plot_runin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmRunningIn";
            this.Text = "Running-In Bearings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRunningIn_FormClosing);
            this.Load += new System.EventHandler(this.frmRunningIn_Load);
            this.runinContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }        
        #endregion
        #endregion

        /// <summary>
        /// These controls are created and wired in InitializeComponent. lv_runinsteps has the
        /// columns Id, speed, direction and duration; the code keeps the Id in Text and reads the
        /// other three as SubItems 1 to 3.
        /// </summary>
        private Button b_close;
        private Label lab_nrOfRotations;
        private Label label1;
        private BackgroundWorker backgroundWorker;
        private Button b_startstop;
        private Button b_saveProfile;
        private Button b_loadProfile;
        private ToolStripMenuItem addToolStripMenuItem;
        private Button b_saveResults;
        private ToolStripMenuItem removeToolStripMenuItem;
        private ToolStripMenuItem moveUpToolStripMenuItem;
        private ContextMenuStrip runinContextMenu;
        private ToolStripMenuItem moveDownToolStripMenuItem;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader1;
        private ListView lv_runinsteps;
        private OxyPlot.WindowsForms.PlotView plot_runin;       
    }
}
