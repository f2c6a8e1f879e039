/*
 * Lists the logging sets held by a FlashLogging object and lets the user read one or all of them,
 * pause or resume logging, and erase the flash, mirroring progress into a label, a progress bar
 * and the list's status column. Assigning the FlashLogging property subscribes the two progress
 * handlers and fills the list. A one-second timer polls the device and enables buttons from the
 * logging state. Button handlers disable every action at once and leave re-enabling to the next
 * tick. Progress callbacks arriving off the UI thread are marshalled back to it, and closing the
 * form unsubscribes and aborts any read.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolmeMex
{
    internal partial class frmFlashLogging : Form
    {
        /// <summary>
        /// Backing field for the FlashLogging property; its progress events are attached and
        /// detached only through that setter and on form close.
        /// </summary>
        private FlashLogging _flashlogging;
        /// <summary>
        /// Last dataset announced through DisplayFlashDataset, compared by reference so that a
        /// stream of progress reports for one dataset raises the event only once.
        /// </summary>
        private FlashLoggingData prev_requested_dataset = null;
        /// <summary>
        /// Set after pausing or erasing so that the first timer tick seeing the stopped state
        /// rebuilds the list; that tick clears it again.
        /// </summary>
        private bool _update_when_stopped = false;
        /// <summary>
        /// Raised with the dataset whenever a different dataset is requested by the user or starts
        /// reporting progress.
        /// </summary>
        public event EventHandler<FlashLoggingData>? DisplayFlashDataset;


        /// <summary>
        /// Hidden so the designer never serializes this runtime-only reference.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FlashLogging FlashLogging
        {
            get => _flashlogging;
            set
            {
                // Reassigning the same instance does nothing, which prevents the handlers being
                // subscribed twice.
                if (value != _flashlogging)
                {
                    // Detaches from the previous object first so it no longer calls into this
                    // form.
                    if (_flashlogging != null)
                    {
                        _flashlogging.DatasetProgressReport -= dataset_ProgressReport;
                        _flashlogging.OperationgProgressReport -= operation_ProgressReport;
                    }
                    _flashlogging = value;

                    if (_flashlogging != null)
                    {
                        _flashlogging.DatasetProgressReport += dataset_ProgressReport;
                        _flashlogging.OperationgProgressReport += operation_ProgressReport;
                        // The list is rebuilt only for a non-null object; assigning null leaves
                        // the old rows visible.
                        UpdateFlashLoggingDataSets();
                    }
                }
            }
        }
        public frmFlashLogging(FlashLogging flashlogging)
        {
            // Must run before the property is set, because the setter fills lv_flashLogging and
            // resizes colId.
            InitializeComponent();

            FlashLogging = flashlogging;
            update_flash_logging_status();
            periodic_update_timer.Enabled = true;
        }

        /// <summary>
        /// Updates the Status cell of the row whose Id matches the dataset, and announces the
        /// dataset if it differs from the last one. When called off the UI thread it re-invokes
        /// itself there, or drops the report if the label has no handle or is disposed. Any
        /// exception is swallowed.
        /// </summary>
        private void dataset_ProgressReport(FlashLoggingData fld, bool Busy, bool Error, string Status, uint Progress)
        {
            try
            {
                if (lbl_flashProgress.InvokeRequired)
                {
                    if (lbl_flashProgress.IsHandleCreated && !lbl_flashProgress.IsDisposed)
                    {
                        lbl_flashProgress.Invoke(() =>
                        {
                            dataset_ProgressReport(fld, Busy, Error, Status, Progress);
                        });
                    }
                    return;
                }
                
                if (prev_requested_dataset != fld)
                {
                    prev_requested_dataset = fld;
                    DisplayFlashDataset?.Invoke(this, fld);
                }

                // update lv
                foreach (ListViewItem lvi in lv_flashLogging.Items)
                {
                    // Rows are matched on the text of the Id column, and only the first match is
                    // updated.
                    if (lvi.Text == fld.Id.ToString())
                    {
                        if (Busy)
                        {
                            // SubItems[6] is the Status column, index 0 being Id; with Progress 45
                            // the cell shows the status followed by " 45%".
                            lvi.SubItems[6].Text = $"{fld.Status} {Progress}%";
                        }
                        else
                        {
                            lvi.SubItems[6].Text = fld.Status.ToString();
                        }
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the bar and "Status: N%" while an operation is busy and hides both when it ends.
        /// Progress should stay within the bar's range, 0 to 100 by default, because setting Value
        /// outside it throws.
        /// </summary>
        private void operation_ProgressReport(bool Busy, bool Error, string Status, uint Progress)
        {
            if (lbl_flashProgress.InvokeRequired)
            {
                lbl_flashProgress.Invoke(() =>
                {
                    operation_ProgressReport(Busy, Error, Status, Progress);
                });
                return;
            }
            if (Busy)
            {
                pb_flash.Visible = true;
                lbl_flashProgress.Text = Status + ": " + Progress.ToString() + "%";
                pb_flash.Value = (int)Progress;
            }
            else
            {
                lbl_flashProgress.Text = "";
                pb_flash.Visible = false;
            }
        }
  
        /// <summary>
        /// Re-queries the sets from the device and rebuilds the list. Sets are listed only while
        /// logging is stopped. Otherwise a single untagged placeholder row is shown, the Id column
        /// is widened to fit it and the list is disabled.
        /// </summary>
        private void UpdateFlashLoggingDataSets()
        {
            if (_flashlogging != null && _flashlogging.IsLoggingSupported)
            {
                _flashlogging.UpdateLoggingSets();

                lv_flashLogging.Items.Clear();
                if (_flashlogging.LoggingState != PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED)
                {
                    lv_flashLogging.Items.Add("pause logging first");
                    colId.Width = 200;
                    lv_flashLogging.Enabled = false;
                }
                else
                {
                    if (_flashlogging.LoggingSets.Count > 0)
                    {
                        colId.Width = 60;

                        for (int i = 0;  i < _flashlogging.LoggingSets.Count; i++)
                        {
                            FlashLoggingData fld = _flashlogging.LoggingSets[i];

                            ListViewItem lvi = new(fld.Id.ToString());
                            lvi.Tag = fld;
                            // The delta is shown only when the previous row's timestamp is larger,
                            // i.e. for sets ordered newest first; e.g. previous 7384 s and current
                            // 3600 s give 3784 s, shown as 01:03:04. Otherwise "?" is shown.
                            uint? tdelta_s = null;
                            if (i > 0)
                            {
                                if (_flashlogging.LoggingSets[i - 1].TimeStamp_s > fld.TimeStamp_s)
                                {
                                    tdelta_s = _flashlogging.LoggingSets[i - 1].TimeStamp_s - fld.TimeStamp_s;
                                }
                            }

                            // Hours do not wrap at 24: 90061 s is shown as 25:01:01.
                            lvi.SubItems.Add((fld.TimeStamp_s / 3600).ToString("D2") + ":" + ((fld.TimeStamp_s % 3600) / 60).ToString("D2") + ":" + (fld.TimeStamp_s % 60).ToString("D2"));
                            if (tdelta_s != null)
                            {
                                lvi.SubItems.Add((tdelta_s.Value / 3600).ToString("D2") + ":" + ((tdelta_s.Value % 3600) / 60).ToString("D2") + ":" + (tdelta_s.Value % 60).ToString("D2"));
                            }
                            else
                            {
                                lvi.SubItems.Add("?");
                            }
                            // Size in kilobytes to one decimal, e.g. 1536 bytes gives "1.5kB".
                            lvi.SubItems.Add((fld.LengthInBytes / 1024.0).ToString("F1") + "kB");
                            // Zero-padded to four digits, e.g. 42 gives "0042".
                            lvi.SubItems.Add(fld.FirmwareNr.ToString("D4"));
                            lvi.SubItems.Add(fld.FwVersion.MajMaj + "." + fld.FwVersion.MajMin + "." + fld.FwVersion.MinMaj + "." + fld.FwVersion.MinMin);
                            lvi.SubItems.Add(fld.Status.ToString());
                            lv_flashLogging.Items.Add(lvi);
                        }
                        lv_flashLogging.Enabled = true;
                    }
                    else
                    {
                        lv_flashLogging.Items.Add("no logging set found");
                        colId.Width = 200;
                        lv_flashLogging.Enabled = false;
                    }
                }
            }
            else
            {
                lv_flashLogging.Items.Clear();
                lv_flashLogging.Items.Add("not supported");
                colId.Width = 200;
                lv_flashLogging.Enabled = false;
            }
        }

        /// <summary>
        /// Returns the Tag of the first selected row when it is a FlashLoggingData. Placeholder
        /// rows carry no Tag, so selecting one yields null.
        /// </summary>
        private FlashLoggingData? selectedLogginData
        {
            get
            {
                if (lv_flashLogging.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = lv_flashLogging.SelectedItems[0];
                    if (lvi.Tag is FlashLoggingData fld)
                    {
                        return fld;
                    }
                }
                return null;
            }
        }

        private void lv_flashLogging_SelectedIndexChanged(object sender, EventArgs e)
        {
            // && binds tighter than ||, so the button is also enabled whenever a read is running,
            // in its Abort role, whatever is selected.
            b_loadFlashLoggingAndAbort.Enabled = selectedLogginData != null && _flashlogging.LoggingState == PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED && _flashlogging.IsBusy == false || _flashlogging.IsReading;
        }

        /// <summary>
        /// The button doubles as Abort: during a read it aborts, otherwise it starts reading the
        /// selected set. All four buttons are disabled first, and the timer restores them and the
        /// caption from the polled state.
        /// </summary>
        private void b_loadFlashLoggingClick(object sender, EventArgs e)
        {
           
            b_loadFlashLoggingAndAbort.Enabled = false;
            b_loadAll.Enabled = false;
            b_startLogging.Enabled = false;
            b_EraseFlash.Enabled = false;
            b_loadFlashLoggingAndAbort.Text = "Abort";

            if (_flashlogging.IsReading)
            {
                _flashlogging.Abort();
            }
            else
            {

                if (lv_flashLogging.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = lv_flashLogging.SelectedItems[0];
                    if (lvi.Tag is FlashLoggingData fld)
                    {
                        // Recorded before raising the event, so progress reports for this same
                        // dataset do not raise it a second time.
                        prev_requested_dataset = fld;
                        DisplayFlashDataset?.Invoke(this, fld);

                        
                        // A false return means the read never started; the buttons stay disabled
                        // until the next timer tick.
                        if (!FlashLogging.ReadDataset(fld))
                        {
                            MessageBox.Show("Loading could not be started.", "Flash error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                }
            }

             
        }

        /// <summary>
        /// Starts reading every set, locking the buttons the same way the single-set read does.
        /// </summary>
        private void b_loadAll_Click(object sender, EventArgs e)
        {
            b_loadFlashLoggingAndAbort.Enabled = false;
            b_loadAll.Enabled = false;
            b_startLogging.Enabled = false;
            b_EraseFlash.Enabled = false;
            b_loadFlashLoggingAndAbort.Text = "Abort";

            { 
                
                if (!FlashLogging.ReadAll())
                {
                    MessageBox.Show("Loading could not be started.", "Flash error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Toggles logging. Pausing defers the list refresh until a tick sees the stopped state,
        /// because sets are listed only while stopped. Resuming refreshes at once.
        /// </summary>
        private void b_startLogging_Click(object sender, EventArgs e)
        {
            b_startLogging.Enabled = false;
            b_EraseFlash.Enabled = false;
            b_loadFlashLoggingAndAbort.Enabled = false;
            b_loadAll.Enabled = false;

            if (_flashlogging.LoggingState == PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_RUNNING)
            {
                _flashlogging.Stop();
                _update_when_stopped = true;
            }
            else
            {
                _flashlogging.Start();
                UpdateFlashLoggingDataSets();
            }
        }

        /// <summary>
        /// Fires every 1000 ms once the constructor enables the timer.
        /// </summary>
        private void periodic_update_timer_tick(object sender, EventArgs e)
        {
            update_flash_logging_status();
        }


        /// <summary>
        /// Polls the device and maps LoggingState onto the button states, captions and label. It
        /// does nothing when no object is set or logging is unsupported.
        /// </summary>
        private void update_flash_logging_status()
        {
            if (_flashlogging != null)
            {
                if (_flashlogging.IsLoggingSupported)
                {
                    _flashlogging.UpdateStatus();
                    if (_flashlogging.IsReading)
                    {
                        b_loadFlashLoggingAndAbort.Text = "Abort";
                    }
                    else
                    {
                        b_loadFlashLoggingAndAbort.Text = "Display selected";
                    }
                    switch (_flashlogging.LoggingState)
                    {
                        case PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_RUNNING:
                            b_startLogging.Text = "Pause logging";
                            b_startLogging.Enabled = true;
                            b_EraseFlash.Enabled = false;
                            b_loadFlashLoggingAndAbort.Enabled = false;
                            b_loadAll.Enabled = false;
                            lbl_flashProgress.Text = "Running";
                            break;
                        case PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED:
                            b_startLogging.Text = "Resume logging";
                            // While stopped, actions are offered only when the object is not busy.
                            b_startLogging.Enabled = !_flashlogging.IsBusy;
                            b_EraseFlash.Enabled = !_flashlogging.IsBusy;
                            // Same precedence as the selection handler: a running read keeps the
                            // button enabled as Abort.
                            b_loadFlashLoggingAndAbort.Enabled = selectedLogginData != null && !_flashlogging.IsBusy || _flashlogging.IsReading;
                            b_loadAll.Enabled = !_flashlogging.IsBusy;
                            if (!_flashlogging.IsBusy)
                            {
                                lbl_flashProgress.Text = "Stopped";
                            }
                            // Performs the refresh deferred by pause or erase, once per request.
                            if (_update_when_stopped)
                            {
                                UpdateFlashLoggingDataSets();
                                _update_when_stopped = false;
                            }
                            break;
                        // During erasing every action is locked and the label is left as it was.
                        case PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_ERASING:
                            b_startLogging.Enabled = false;
                            b_EraseFlash.Enabled = false;
                            b_loadFlashLoggingAndAbort.Enabled = false;
                            b_loadAll.Enabled = false;
                            break;
                        // In the corrupted state, erasing is the only action offered.
                        case PriviDex.ValnedorIntLib.ValnedorInt.LOGGING_STATUS_t.CS_LOGGING_CORRUPTED:
                            lbl_flashProgress.Text = "Corrupted";
                            b_startLogging.Text = "Start";
                            b_startLogging.Enabled = false;
                            b_EraseFlash.Enabled = true;
                            b_loadFlashLoggingAndAbort.Enabled = false;
                            b_loadAll.Enabled = false;
                            break;
                        // Any other state is shown as preparing, with every action disabled.
                        default:
                            lbl_flashProgress.Text = "Preparing";
                            b_startLogging.Enabled = false;
                            b_EraseFlash.Enabled = false;
                            b_loadFlashLoggingAndAbort.Enabled = false;
                            b_loadAll.Enabled = false;
                            break;
                    }
                }
            }
        }

        private void bEraseFlash_click(object sender, EventArgs e)
        {
            if (_flashlogging != null)
            {
                // Erasing needs explicit confirmation. The list is refreshed by the first tick
                // that sees logging stopped afterwards.
                if (MessageBox.Show("Are you sure you want to permanently delete all logging data in the flash?", "Erase flash", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    _flashlogging.EraseEntireFlash();
                    _update_when_stopped = true;
                    b_EraseFlash.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Detaches both handlers and aborts any running operation, so no later report reaches this
        /// closed form's controls.
        /// </summary>
        private void frmFlashLogging_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_flashlogging != null)
            {
                _flashlogging.DatasetProgressReport -= dataset_ProgressReport;
                _flashlogging.OperationgProgressReport -= operation_ProgressReport;
                _flashlogging.Abort();
            }
        }

    }
}
