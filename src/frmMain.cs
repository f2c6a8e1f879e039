/*
 * Runs the converter tool's main window around a single LanbezaDevice that lives as long as the
 * form. The constructor sets the expert mode and the logging plot before any open, then subscribes
 * to the device events; most of them reach the UI thread through onUiThread. Connecting,
 * disconnecting or the reconnect timer makes the device raise its connect event. The handler
 * clears the pages, decides between a full connection and an update-only one, and binds the page
 * controls to the device's new property objects. The pages and menus then call straight into those
 * objects, and _fullConnection and _updatingSpeedRef are the state the handlers share.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PriviDex.ValnedorIntLib;
using SolmeMex.Properties;

namespace SolmeMex
{
    /// <summary>
    /// The main window. It owns the LanbezaDevice, lists and connects the devices and, because the
    /// device builds its property objects anew on every connect, hands the pages' controls to them
    /// again each time. Device events come from other threads and are handled on the UI thread.
    /// </summary>
    internal partial class frmMain : Form
    {
        // Seconds of the most recent logging that go into a support export.
        const double SUPPORT_LOG_TIME_S = 600;

        /// <summary>
        /// Created once in the constructor and disposed when the form closes; every handler reads
        /// Parameters, Default and the other property objects through this field each time instead
        /// of keeping references to them.
        /// </summary>
        internal LanbezaDevice _celDev;
        /// <summary>
        /// Set from the constructor argument. It shows the expert panel and tab, is passed to the
        /// device as ExpertMode, and lets b_writeDescription_Click write the base description and
        /// both flags.
        /// </summary>
        private bool _advancedMode;
        /// <summary>
        /// True only for a connected firmware that is not a bootloader. It gates the page controls,
        /// the logging reset, firmware update permission and the runtime section of
        /// fillInformation.
        /// </summary>
        private bool _fullConnection;
        /// <summary>
        /// Re-entrancy guard for handleError. It is false while one of its message boxes is open,
        /// so an error arriving in that time is dropped rather than opening a second box.
        /// </summary>
        private bool _isFirstError = true;
        /// <summary>
        /// Set while the form itself changes nud_speedRef (its range or a value shown from the
        /// device), so that nud_speedRef_ValueChanged does not send that value back to the device.
        /// </summary>
        private bool _updatingSpeedRef;
        /// <summary>
        /// Runout evaluation bound to the three runout plots; it is fed in b_runoutRead_Click and
        /// lives as long as the form, not per connection.
        /// </summary>
        internal Runout _runout;

        /// <summary>
        /// Any nonzero advanced_mode turns expert mode on; 0 hides the expert panel and removes the
        /// expert tab.
        /// </summary>
        public frmMain(int advanced_mode)
        {
            InitializeComponent();
            _advancedMode = advanced_mode != 0;
            pnl_paramSetExpert.Visible = _advancedMode;
            // The keys "error" and "info" are the image keys that showDeviceError and
            // addHistoryItem pass when they add list items.
            il_errors.Images.Add("error", Resources.error);
            il_errors.Images.Add("info", Resources.info);
            // The expert page is for advanced mode only; its tree images are blank placeholders.
            if (!_advancedMode)
                tc_main.TabPages.Remove(tp_expert);
            foreach (string key in new[] { "collapsed.bmp", "expanded.bmp", "rightArrow.bmp" })
                il_debug.Images.Add(key, new Bitmap(16, 16));

            _celDev = new LanbezaDevice();
            // Both must be set before the first open: the parameter tree is built during the open,
            // and the open resets the logging into the plot and its control.
            _celDev.ExpertMode = _advancedMode;
            _celDev.Logging.setPlot(plotView, loggingControl);

            // The connect handler checks InvokeRequired itself; the other handlers are wrapped in
            // onUiThread right here.
            _celDev.evnt_DeviceConnected += evnthndl_DeviceConnected;
            // Subscribed with an empty handler; the device combo box is refilled each time it
            // drops down instead.
            _celDev.evnt_AuxilaryDeviceListChanged += (s, e) => { };
            _celDev.evnt_Error += (s, status) => onUiThread(() => handleError(status));
            _celDev.evnt_DeviceError += (s, error) => onUiThread(() => showDeviceError(error));
            // The text comes from Default.getStateDescription(), not from the state argument of
            // the event.
            _celDev.evnt_StateChanged += (s, state) => onUiThread(() => lab_state.Text = _celDev.Default.getStateDescription());
            _celDev.evnt_SpeedRefChanged += (s, value) => onUiThread(() => showSpeedReference(value));
            _celDev.evnt_ActualSpeedChanged += (s, value) => onUiThread(() => lab_actualSpeed.Text = value.ToString());
            // Only the firmware update flag is passed on. showPermissions reads control and
            // download permission from the device objects.
            _celDev.evnt_FwUpdateParamModAllowedChanged += (s, fw, paramMod) => onUiThread(() => showPermissions(fw));
            _celDev.evnt_ParametersModified += (s, e) => onUiThread(() => b_download.Enabled = _celDev.Parameters.DownloadEnabled);
            _celDev.evnt_ParameterTreeChanged += (s, e) => onUiThread(fillParameterTree);
            _celDev.evnt_DebugLoggingMessage += (s, msg) => onUiThread(() => tb_debugMessages.AppendText(msg.Sender + ": " + msg.Message.TrimEnd() + Environment.NewLine));

            _runout = new Runout(pv_runoutSpeed, pv_runoutLosses, pv_runoutLiftoff);
            // The handler updates the label directly, without going through onUiThread.
            _runout.plotModified += (s, e) => showRunoutResult();

            // Starts in the disconnected layout, with the pages disabled and connect enabled, then
            // lists the devices so the first one is preselected.
            showConnection(false, false);
            fillDeviceList();
        }

        /// <summary>
        /// BeginInvoke queues the action and returns without waiting, so device threads never block
        /// on the UI, and queued actions run in the order they were posted. Before the handle
        /// exists or after disposal the action is dropped, because BeginInvoke would throw then.
        /// </summary>
        private void onUiThread(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        #region Connection

        /// <summary>
        /// Counts and names the devices afresh on each call; the two out values of getDeviceName
        /// are discarded. With no device the list stays empty and SelectedIndex stays -1, so
        /// b_connect_Click does nothing.
        /// </summary>
        private void fillDeviceList()
        {
            cb_devices.Items.Clear();
            uint count = LanbezaDevice.getDeviceCount();
            // The list position is the device number that openDevice takes.
            for (uint i = 0; i < count; i++)
                cb_devices.Items.Add(LanbezaDevice.getDeviceName(i, out _, out _));
            if (count > 0)
                cb_devices.SelectedIndex = 0;
        }

        private void cb_devices_DropDown(object sender, EventArgs e)
        {
            fillDeviceList();
        }

        /// <summary>
        /// With nothing selected (index -1) the &amp;&amp; stops before openDevice, so the negative
        /// index is never cast to uint.
        /// </summary>
        private void b_connect_Click(object sender, EventArgs e)
        {
            // The other failures have already been shown by the device.
            if (cb_devices.SelectedIndex >= 0 && _celDev.openDevice((uint)cb_devices.SelectedIndex, this) == LanbezaDevice.CP_STATUS_VALUES.CP_COMM_ERROR)
                MessageBox.Show("The converter does not answer. Please, check the power supply and USB connection.", "Connect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The timer is stopped first, so a pending reconnect cannot reopen the device after the
        /// user disconnected.
        /// </summary>
        private void b_disconnect_Click(object sender, EventArgs e)
        {
            tmr_reconnect.Stop();
            _celDev.closeDevice(false, false);
        }

        /// <summary>
        /// Reopens the last device number the device itself holds, not the combo selection. Only
        /// CP_COMM_ERROR restarts the timer here; any other result leaves it to the connect event.
        /// </summary>
        private void tmr_reconnect_Tick(object sender, EventArgs e)
        {
            // A failed open that closes the device again restarts the timer through the event.
            tmr_reconnect.Stop();
            if (_celDev.openDevice(_celDev.DeviceNr, this) == LanbezaDevice.CP_STATUS_VALUES.CP_COMM_ERROR)
                tmr_reconnect.Start();
        }

        /// <summary>
        /// Called from any thread; off the UI thread it posts itself with the same arguments and
        /// returns. The pages are cleared on connect and on disconnect alike, so no control stays
        /// bound to an old property object.
        /// </summary>
        private void evnthndl_DeviceConnected(LanbezaDevice dev, bool connected, LanbezaDevice.CONNECTIONTYPES type)
        {
            if (InvokeRequired)
            {
                onUiThread(() => evnthndl_DeviceConnected(dev, connected, type));
                return;
            }

            clearPages();
            // Example: connected = false with CP_WILLRECONNECT gives reconnect = true and
            // _fullConnection = false. showConnection(false, true) then keeps disconnect and
            // firmware update enabled, and the timer is started.
            bool reconnect = !connected && type == LanbezaDevice.CONNECTIONTYPES.CP_WILLRECONNECT;
            // A version 3 bootloader is fully connected but reports CP_FIRMWARE as well.
            _fullConnection = connected && type == LanbezaDevice.CONNECTIONTYPES.CP_FIRMWARE && !dev.IsBootloader;
            _celDev.Logging.EnableReset = _fullConnection;
            showConnection(_fullConnection, connected || reconnect);
            // A bootloader that needs an update itself cannot take a firmware.
            mi_updateFirmware.Enabled &= dev.DevStatus != LanbezaDevice.DeviceStatus.UPDATE_REQUIRED_NOT_POSSIBLE;
            tmr_reconnect.Enabled = reconnect;
            Text = connected ? "SolmeMex - " + dev.getActualDeviceName() : "SolmeMex";
            // After a disconnect only the cleared pages, the menus and the title are updated.
            if (!connected)
                return;

            // Without a full connection the other pages are disabled, so the information page is
            // shown instead.
            if (_fullConnection)
                attachPages();
            else
                tc_main.SelectedTab = tp_info;
            // Runs in both cases; fillInformation itself adds the runtime part only on a full
            // connection.
            fillInformation();
        }

        /// <summary>
        /// A full connection offers everything; a bootloader or a firmware that needs an update
        /// offers the information page and the firmware update only.
        /// </summary>
        private void showConnection(bool full, bool connected)
        {
            // Each chained assignment gives all the listed controls the same value.
            tp_control.Enabled = tp_parameters.Enabled = tp_compressorMap.Enabled = tp_expert.Enabled = full;
            mi_loadParamSet.Enabled = mi_saveParamSet.Enabled = mi_resetEEPROM.Enabled = mi_restart.Enabled = mi_paramEst.Enabled = mi_runningIn.Enabled = full;
            // Firmware update is offered only while connected without a full connection; on a full
            // connection showPermissions may enable it later.
            mi_updateFirmware.Enabled = connected && !full;
            mi_reconnect.Enabled = b_disconnect.Enabled = connected;
            b_connect.Enabled = cb_devices.Enabled = !connected;
        }

        private void showPermissions(bool fwUpdateAllowed)
        {
            // Without a full connection this is always true. On a full one it follows the flag, so
            // fwUpdateAllowed = false disables the item.
            mi_updateFirmware.Enabled = fwUpdateAllowed || !_fullConnection;
            b_start.Enabled = b_stop.Enabled = nud_speedRef.Enabled = _celDev.Default.ControlAllowed;
            b_download.Enabled = _celDev.Parameters.DownloadEnabled;
        }

        /// <summary>
        /// Takes the controls off the pages; the property objects that made them are replaced on
        /// the next connect.
        /// </summary>
        private void clearPages()
        {
            // Both panels that attachPages fills with a basic panel are emptied, together with the
            // settings and monitor panels.
            foreach (Panel p in new[] { pnl_settings, pnl_basic, pnl_basicLogging, pnl_monitor })
                p.Controls.Clear();
            foreach (ListView lv in new[] { lv_faults, lv_info, lv_history, lv_errorCounts })
                lv.Items.Clear();
            tv_parameters.Nodes.Clear();
            cb_paramSet.Items.Clear();
            lab_paramTitle.Text = lab_state.Text = lab_actualSpeed.Text = lab_errors.Text = lab_compressorMapValues.Text = "";
            tb_bigView.Visible = b_ackFailure.Enabled = false;
            // The runout tab is added again in attachPages only if the newly connected device
            // supports it.
            tc_main.TabPages.Remove(tp_runout);
        }

        private void attachPages()
        {
            // The panel and its width are set before the tree is filled, because selecting a node
            // in the tree displays that header into this panel. The 20 matches the width offset in
            // pnl_settings_Resize.
            _celDev.Parameters.Panel = pnl_settings;
            _celDev.Parameters.DisplayWidth = pnl_settings.ClientSize.Width - 20;
            fillParameterTree();

            // The control page and the logging page each get a basic panel of their own.
            _celDev.Default.addBasicPanel(pnl_basic);
            _celDev.Default.addBasicPanel(pnl_basicLogging);
            _celDev.Monitor.CreateView(tb_bigView, pnl_monitor, lv_faults, lab_errors, b_ackFailure);

            (double min, double max) = _celDev.Default.SpeedReferenceMinMax();
            // Changing Minimum or Maximum can move Value into the new range and raise
            // ValueChanged; the flag keeps that clamped value from being written to the device.
            _updatingSpeedRef = true;
            nud_speedRef.Minimum = (decimal)min;
            nud_speedRef.Maximum = (decimal)max;
            _updatingSpeedRef = false;
            // The device value is clamped into the new range by showSpeedReference.
            showSpeedReference(_celDev.Default.SpeedReference);
            lab_actualSpeed.Text = _celDev.Default.ActualSpeed.ToString();

            if (_celDev.Default.RunoutSupported)
                tc_main.TabPages.Add(tp_runout);
            // The J field is prefilled from the AxInertia parameter and can be edited before
            // reading the runout.
            tb_runoutJ.Text = _celDev.Parameters.AxInertia.ToString();

            // These handlers are attached to this connection's Errors object; the Errors.Update
            // call in fillInformation makes it raise them.
            _celDev.Errors.evnt_NewErrorHistoryItem += (s, item) => onUiThread(() => addHistoryItem(item));
            _celDev.Errors.evnt_NewErrorCountItem += (s, bit, count) => onUiThread(() => addErrorCount(bit, count));

            // The compressor map is made anew on every connect; it raises its event on the UI thread.
            _celDev.CompressorMap.setPlot(pv_compressorMap, pv_compressorPower);
            _celDev.CompressorMap.evnt_ValuesChanged += (s, e) => showCompressorMapValues();
            // Setting Checked raises CheckedChanged when the value differs, which writes the same
            // value back to Default.OverwriteControl.
            chk_overwriteControl.Checked = _celDev.Default.OverwriteControl;
        }

        /// <summary>
        /// As the auxiliary device handler in LanbezaDevice: one message at a time; a communication
        /// failure closes the device, which the reconnect timer then opens again.
        /// </summary>
        private void handleError(ValnedorInt.CS_STATUS errorCode)
        {
            // MessageBox.Show runs a modal message loop that still dispatches BeginInvoke calls,
            // so a second error can reach this method while a box is open; the flag drops it.
            if (!_isFirstError)
                return;
            _isFirstError = false;

            if (ValnedorInt.CS_COMMERROR(errorCode))
            {
                // A communication error while disconnected shows nothing.
                if (_celDev.IsConnected)
                {
                    _celDev.closeDevice(true, false);
                    MessageBox.Show("A communication failure occured. Please, check the power supply and USB connection.", "Communication error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                string kind = ValnedorInt.CS_APPERROR(errorCode) ? "Unknown application error! " : "Unknown error! ";
                // The code is printed as four hex digits, so a status of 26 shows as "(0x001A)".
                MessageBox.Show(kind + string.Format("(0x{0:X4})", errorCode), "General error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reset only after the box closes, so the next error is shown again.
            _isFirstError = true;
        }

        #endregion Connection

        #region Control page

        private void b_start_Click(object sender, EventArgs e)
        {
            // Start and stop are enabled only while Default.ControlAllowed holds (see
            // showPermissions).
            _celDev.Default.Start = true;
        }

        private void b_stop_Click(object sender, EventArgs e)
        {
            _celDev.Default.Start = false;
        }

        private void showSpeedReference(int value)
        {
            _updatingSpeedRef = true;
            // Example: with a range of 0 to 1000, a device value of 1200 shows as 1000; the flag
            // keeps that 1000 from being sent back.
            nud_speedRef.Value = Math.Max(nud_speedRef.Minimum, Math.Min(nud_speedRef.Maximum, value));
            _updatingSpeedRef = false;
        }

        private void nud_speedRef_ValueChanged(object sender, EventArgs e)
        {
            // The decimal is cast to int, which drops any fraction toward zero before it is sent.
            if (!_updatingSpeedRef)
                _celDev.Default.SpeedReference = (int)nud_speedRef.Value;
        }

        private void showDeviceError(CError error)
        {
            propDefault d = _celDev.Default;
            // Checked in order: an empty error gives "No fault", otherwise a blocking error, then
            // a warning, else "Information". The argument only decides emptiness; class and text
            // come from Default's last error.
            lab_errors.Text = error.isEmpty ? "No fault" : d.isLastErrorBlocking() ? "Blocking error" : d.isLastErrorWarning() ? "Warning" : "Information";
            lv_faults.Items.Clear();
            if (!error.isEmpty)
                lv_faults.Items.Add(d.LastDeviceErrorDescription(), d.isLastErrorInfo() ? "info" : "error");
            b_ackFailure.Enabled = !error.isEmpty;
        }

        private void b_ackFailure_Click(object sender, EventArgs e)
        {
            // The acknowledge button is enabled only while a fault is shown.
            _celDev.Default.ackDeviceError();
        }

        #endregion Control page

        #region Runout page

        private void b_runoutRecord_Click(object sender, EventArgs e)
        {
            // The converter records the speed for this long after the next stop.
            _celDev.Default.RunoutDuration_s = (uint)nud_runoutDuration.Value;
        }

        private void b_runoutRead_Click(object sender, EventArgs e)
        {
            // !(j > 0) also rejects NaN, because NaN compares false. The number is parsed with the
            // current culture.
            if (!double.TryParse(tb_runoutJ.Text, out double j) || !(j > 0))
            {
                MessageBox.Show("The moment of inertia J must be a positive number.", "Read runout", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // All inputs are set before display(true). The interval arrives in milliseconds and is
            // used in seconds, so 10 ms gives 0.01.
            _runout.dT = _celDev.Default.RunoutSampleInterval_ms / 1000.0;
            _runout.arr_speed = _celDev.Default.RunoutBuffer;
            _runout.J = j;
            _runout.interPolOrder = (int)nud_runoutOrder.Value;
            _runout.display(true);
            // Runout leaves its plots disabled until there is data.
            pv_runoutSpeed.Enabled = pv_runoutLosses.Enabled = pv_runoutLiftoff.Enabled = b_runoutSave.Enabled = _runout.arr_speed?.Length > 0;
        }

        private void showRunoutResult()
        {
            // One term per order, with coefficient i multiplying n^(i+1). Order 2 with
            // coefficients 0.5 and 0.02 gives "0.5 n^1 + 0.02 n^2"; order 0 gives an empty text.
            string losses = string.Join(" + ", Enumerable.Range(0, _runout.interPolOrder).Select(i => _runout.InterpolCoeff(i).ToString("G3") + " n^" + (i + 1)));
            // A NaN lift-off shows as "none". The range is printed from the maximum down to the
            // minimum selected speed.
            lab_runoutResult.Text = "Lift-off: " + (double.IsNaN(_runout.Liftoff) ? "none" : _runout.Liftoff.ToString("F0") + " rpm")
                + "    Range: " + _runout.MaxSpeedSelected + " to " + _runout.MinSpeedSelected + " rpm in " + _runout.SpeedDurationSelected.ToString("F2") + " s"
                + "    Losses (W, n in krpm): " + losses;
        }

        private void b_runoutSave_Click(object sender, EventArgs e)
        {
            // The save runs only on OK; a false result from SaveSpeedArray shows the error.
            if (sfd_runout.ShowDialog() == DialogResult.OK && !_runout.SaveSpeedArray(sfd_runout.FileName))
                MessageBox.Show("The speed array could not be saved.", "Save runout", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion Runout page

        #region Parameters page

        /// <summary>
        /// Builds the tree from the visible headers and selects the header shown before, whose
        /// index counts the visible headers depth first, in the order the nodes are made.
        /// </summary>
        private void fillParameterTree()
        {
            propParameters p = _celDev.Parameters;
            // Taken first: clearing the tree moves the selection and selects another header.
            int index = p.getIndexOfPreviousSelection();
            var nodes = new List<TreeNode>();
            // BeginUpdate and EndUpdate suspend redrawing while the nodes are added.
            tv_parameters.BeginUpdate();
            tv_parameters.Nodes.Clear();
            for (int a = 0; p.Header(a) != null; a++)
            {
                TreeNode na = tv_parameters.Nodes.Add(p.Header(a));
                nodes.Add(na);
                for (int b = 0; p.Header(a, b) != null; b++)
                {
                    TreeNode nb = na.Nodes.Add(p.Header(a, b));
                    nodes.Add(nb);
                    for (int c = 0; p.Header(a, b, c) != null; c++)
                        nodes.Add(nb.Nodes.Add(p.Header(a, b, c)));
                }
            }
            tv_parameters.ExpandAll();
            tv_parameters.EndUpdate();
            // When the stored index is past the last node, or the tree is empty, nothing is
            // selected. Setting SelectedNode raises AfterSelect, which displays the header.
            if (index < nodes.Count)
                tv_parameters.SelectedNode = nodes[index];
            // The parameter sets are refreshed along with the tree.
            fillParameterSets();
        }

        private void tv_parameters_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Unused deeper levels stay -1. Selecting A01 gives {0, 0, 1}; selecting B gives {1,
            // -1, -1}.
            int[] idx = { -1, -1, -1 };
            for (TreeNode n = e.Node; n != null; n = n.Parent)
                idx[n.Level] = n.Index;
            // The Graphics of the settings panel is handed to the display call and disposed by the
            // using block.
            using (Graphics g = pnl_settings.CreateGraphics())
                lab_paramTitle.Text = _celDev.Parameters.SelectAndDisplayHeader(idx[0], idx[1], idx[2], g);
            b_download.Enabled = _celDev.Parameters.DownloadEnabled;
        }

        private void pnl_settings_Resize(object sender, EventArgs e)
        {
            // Resize can fire during InitializeComponent, before the constructor assigns _celDev,
            // so the null-conditional skips that call.
            if (_celDev?.Parameters != null)
                _celDev.Parameters.DisplayWidth = pnl_settings.ClientSize.Width - 20;
        }

        private void b_download_Click(object sender, EventArgs e)
        {
            _celDev.Parameters.DownloadCurrentSection();
            // The button state is read again, since the download changes DownloadEnabled.
            b_download.Enabled = _celDev.Parameters.DownloadEnabled;
        }

        private void b_reload_Click(object sender, EventArgs e)
        {
            _celDev.Parameters.ReloadValues();
        }

        private void fillParameterSets()
        {
            // Keeps the previous position, clamped to the new count. Example: position 5 with 3
            // sets gives 2; with no sets Min gives -1, which clears the selection.
            int selected = Math.Max(cb_paramSet.SelectedIndex, 0);
            cb_paramSet.Items.Clear();
            for (uint i = 0; i < _celDev.Parameters.NumberOfParameterSets; i++)
                cb_paramSet.Items.Add(i);
            // Setting SelectedIndex raises SelectedIndexChanged, which fills the description
            // fields.
            cb_paramSet.SelectedIndex = Math.Min(selected, cb_paramSet.Items.Count - 1);
        }

        private void cb_paramSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i = cb_paramSet.SelectedIndex;
            // Index -1 means an empty list, and nothing is read.
            if (i < 0)
                return;
            tb_description.Text = _celDev.Parameters.Descriptions[i];
            tb_baseDescription.Text = _celDev.Parameters.BaseDescriptions[i];
            chk_readonly.Checked = _celDev.Parameters.GetReadonly(i);
            chk_serialNrBind.Checked = _celDev.Parameters.GetSerialNrBind(i);
        }

        private void b_writeDescription_Click(object sender, EventArgs e)
        {
            propParameters p = _celDev.Parameters;
            int i = cb_paramSet.SelectedIndex;
            // Outside advanced mode only the description is written; the base description and both
            // flags are left as they are.
            if (_advancedMode)
            {
                // The base description goes first, since WriteDescriptionAndFlags reads all
                // descriptions back.
                p.BaseDescriptions[i] = tb_baseDescription.Text;
                p.WriteBasisDescription((uint)i);
                // Both flags are set before WriteDescriptionAndFlags is called.
                p.SetReadonly(i, chk_readonly.Checked);
                p.SetSerialNrBind(i, chk_serialNrBind.Checked);
            }
            p.Descriptions[i] = tb_description.Text;
            p.WriteDescriptionAndFlags((uint)i);
        }

        #endregion Parameters page

        #region Compressor map page

        private void showCompressorMapValues()
        {
            propCompressorMap m = _celDev.CompressorMap;
            // The values are put on separate lines with fixed decimals; when the map is not
            // Supported, a hint to choose the variables is appended.
            lab_compressorMapValues.Text = string.Format("Speed: {0:F0} rpm\nPressure ratio: {1:F3}\nInlet pressure: {2:F0} mbar\nOutlet pressure: {3:F0} mbar\n" +
                "Mass flow: {4:F1} g/s\nOutput power: {5:F1} W\nCompressor power: {6:F1} W\nMotor losses: {7:F1} W" + (m.Supported ? "" : "\n\nChoose the variables in the settings."),
                m.Speed, m.PressureRatio, m.InletPressure, m.OutletPressure, m.Massflow, m.OutputPower, m.CompPower, m.MotorLoss);
        }

        private void b_startRecording_Click(object sender, EventArgs e)
        {
            // The three recording buttons pass straight to this connection's CompressorMap.
            _celDev.CompressorMap.StartRecording();
        }

        private void b_stopRecording_Click(object sender, EventArgs e)
        {
            _celDev.CompressorMap.StopRecording();
        }

        private void b_resetRecording_Click(object sender, EventArgs e)
        {
            _celDev.CompressorMap.ResetRecording();
        }

        private void b_compressorMapSettings_Click(object sender, EventArgs e)
        {
            // The dialog is modal and disposed when it closes.
            using (frmCompressorMapSettings frm = new frmCompressorMapSettings(_celDev))
                frm.ShowDialog();
        }

        #endregion Compressor map page

        #region Expert page

        /// <summary>
        /// Null until a debug file loads; replaced on each load.
        /// </summary>
        private DebugVariableCollection _debugVars;

        private void b_loadDebugFile_Click(object sender, EventArgs e)
        {
            if (ofd_debugFile.ShowDialog() == DialogResult.OK)
                loadDebugFile(ofd_debugFile.FileName);
        }

        internal void loadDebugFile(string fileName)
        {
            // The previous variables are deactivated before the new file replaces them.
            _debugVars?.DeactivateAllVariable();
            cb_debugVariable.Items.Clear();
            ListView owner = lv_debug;
            try
            {
                _debugVars = DebugVariableCollection.loadFile(fileName, ref _celDev, ref owner);
            }
            catch (Exception)
            {
                // The parser throws on malformed content; that is a file it cannot read as well.
                _debugVars = null;
            }
            // The timer runs only with a loaded collection, which tmr_debug_Tick relies on when it
            // uses _debugVars.
            tmr_debug.Enabled = _debugVars != null;
            if (_debugVars == null)
            {
                MessageBox.Show("The file is no debug symbol file.", "Load debug file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The collection's items go into the combo box as objects; their ToString gives the
            // text shown.
            for (int i = 0; i < _debugVars.Count; i++)
                cb_debugVariable.Items.Add(_debugVars.Item(i));
        }

        private void b_activateDebugVariable_Click(object sender, EventArgs e)
        {
            // Activates by the combo box text, whether chosen or typed.
            _debugVars?.ActivateVarByName(cb_debugVariable.Text);
        }

        /// <summary>
        /// The rows are read from the device on the UI thread, from the top row for as many rows as
        /// the list shows.
        /// </summary>
        private void tmr_debug_Tick(object sender, EventArgs e)
        {
            if (_celDev.IsConnected && lv_debug.TopItem != null)
                _debugVars.Update(lv_debug.TopItem.Index, lv_debug.ClientSize.Height / lv_debug.TopItem.Bounds.Height + 1);
        }

        private DebugVariable selectedDebugVariable()
        {
            // Maps the first selected row through the collection; null when nothing is selected.
            return lv_debug.SelectedIndices.Count > 0 ? _debugVars.ItemByRowIndex(lv_debug.SelectedIndices[0]) : null;
        }

        private void lv_debug_DoubleClick(object sender, EventArgs e)
        {
            DebugVariable v = selectedDebugVariable();
            if (v != null && v.Expandable)
                v.NodeOpen = !v.NodeOpen;
        }

        private void b_writeDebugValue_Click(object sender, EventArgs e)
        {
            DebugVariable v = selectedDebugVariable();
            // The text is assigned as it stands; read-only variables are left unchanged.
            if (v != null && !v.Readonly)
                v.Value = tb_debugValue.Text;
        }

        private void b_addDebugVariableToLogging_Click(object sender, EventArgs e)
        {
            // Only a variable with a type can be logged; it reaches the logging with the next log object.
            DebugVariable v = selectedDebugVariable();
            if (v != null && v.Type != ValnedorInt.CS_Type.VL_NOTYPE)
            {
                // The variable is added before the logging object is reset.
                _celDev.addExpertVariable(v);
                _celDev.ResetLoggingObject();
            }
        }

        private void chk_overwriteControl_CheckedChanged(object sender, EventArgs e)
        {
            // The check skips the write while no Default object exists.
            if (_celDev.Default != null)
                _celDev.Default.OverwriteControl = chk_overwriteControl.Checked;
        }

        #endregion Expert page

        #region Information page

        private void tc_main_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runtime and error history change while connected, so they are read when shown.
            if (tc_main.SelectedTab == tp_info && _celDev.IsConnected)
                fillInformation();
        }

        private void fillInformation()
        {
            // The list is rebuilt from scratch. Extension boards 0 to 2 with no description are
            // skipped, and their firmware line is added only when a version exists.
            propDeviceInfo ci = _celDev.ConverterInfos;
            lv_info.Items.Clear();
            addInfo("Device", ci.DeviceDescription);
            addInfo("Firmware version", ci.FWVersion);
            addInfo("Bootloader version", ci.BLVersion);
            addInfo("Firmware ID", ci.FirmwareID);
            addInfo("Firmware status", ci.FirmwareStatus);
            addInfo("SVN revision", ci.SVNRevision);
            addInfo("Parameter set layout", ci.ParamSetLayoutID);
            addInfo("Assembly variant", ci.AssemblyVariant);
            addInfo("Converter serial / article / revision", ci.ConvSerialNumber + " / " + ci.ConvArticleNumber + " / " + ci.ConvProductRevision);
            addInfo("Motor serial / article / revision", ci.MotSerialNumber + " / " + ci.MotArticleNumber + " / " + ci.MotProductRevision);
            addInfo("System serial / article / revision", ci.SysSerialNumber + " / " + ci.SysArticleNumber + " / " + ci.SysProductRevision);
            addInfo("Security zone 1 / 2", ci.SecurityZone1 + " / " + ci.SecurityZone2);
            for (int i = 0; i < 3; i++)
            {
                if (ci.ExtBoardDescription(i) == null)
                    continue;
                addInfo("Extension board " + i, ci.ExtBoardDescription(i) + " (" + ci.ExtBoardAssemblyVariant(i) + ")");
                addInfo("  serial / article / revision", ci.ExtbrdSerialNumber(i) + " / " + ci.ExtbrdArticleNumber(i) + " / " + ci.ExtbrdProductRevision(i));
                if (ci.ExtBoardFWVersion(i) != null)
                    addInfo("  firmware / bootloader version", ci.ExtBoardFWVersion(i) + " / " + ci.ExtBoardBLVersion(i));
            }

            if (!_fullConnection)
                return;
            propRuntime rt = _celDev.RunTime;
            // Update reads the counters from the device before they are listed. Each speed step
            // gives a row such as "Runtime 0 - 10 krpm" with its hours.
            rt.Update();
            addInfo("Power cycles", rt.PowerCycles);
            addInfo("Total runtime", rt.TotalRuntime);
            addInfo("Total uptime", rt.TotalUptime);
            addInfo("Uptime", rt.Uptime);
            for (int i = 0; i < rt.SpeedStepCount; i++)
            {
                var step = rt.SpeedStep(i);
                addInfo("Runtime " + step.LowerSpeedKrpm + " - " + step.UpperSpeedKrpm + " krpm", step.Hours + " h");
            }
            // The history and the error counts come through the propError events.
            _celDev.Errors.Update();
        }

        private void addInfo(string name, object value)
        {
            // Convert.ToString turns a null value into an empty string, so every row has two text
            // columns.
            lv_info.Items.Add(new ListViewItem(new[] { name, Convert.ToString(value) }));
        }

        private void addHistoryItem(ErrorHistoryItem item)
        {
            // A null item starts a new list.
            if (item == null)
                lv_history.Items.Clear();
            else if (!item.IsEmpty)
                lv_history.Items.Add(new ListViewItem(new[] { item.TimeStamp.ToString(), item.RunTime.ToString(), item.EventDescription, item.ValueString }, item.IsError ? "error" : "info"));
        }

        private void addErrorCount(uint errorBit, uint count)
        {
            // Bit 0xFFFF starts a new list.
            if (errorBit == 0xFFFFu)
                lv_errorCounts.Items.Clear();
            else
                lv_errorCounts.Items.Add(new ListViewItem(new[] { _celDev.Errors.getErrorDescription(new CError((int)errorBit, -1, -1)), count.ToString() }));
        }

        #endregion Information page

        #region Menu

        private void mi_loadParamSet_Click(object sender, EventArgs e)
        {
            if (ofd_paramSet.ShowDialog() == DialogResult.OK)
                loadParameterSet(ofd_paramSet.FileName);
        }

        internal void loadParameterSet(string fileName)
        {
            // LoadFile raises the tree event, whose handler shows the page again with the loaded values.
            ValnedorInt.CS_STATUS status = _celDev.Parameters.LoadFile(fileName);
            // A failed status is shown by its enum name.
            if (status != ValnedorInt.CS_STATUS.CC_OK)
                MessageBox.Show("The parameter set could not be loaded (" + status + ").", "Load parameter set", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void mi_saveParamSet_Click(object sender, EventArgs e)
        {
            if (sfd_paramSet.ShowDialog() == DialogResult.OK)
                saveParameterSet(sfd_paramSet.FileName);
        }

        internal void saveParameterSet(string fileName)
        {
            if (!_celDev.Parameters.SaveToFile(fileName))
                MessageBox.Show("The parameter set could not be saved.", "Save parameter set", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void mi_reset_Click(object sender, EventArgs e)
        {
            // Shared by the reset menu items. The item text, such as "Parameters...", loses its
            // dots and is lowered into the question.
            if (MessageBox.Show("Reset the " + ((ToolStripItem)sender).Text.TrimEnd('.').ToLower() + " in the EEPROM of the converter?", "Reset EEPROM", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;
            // Only the flag matching the clicked item is true. The values and the information list
            // are refreshed even when the reset fails.
            if (!_celDev.Parameters.Reset(sender == mi_resetParameters, sender == mi_resetRuntime, sender == mi_resetErrorHistory))
                MessageBox.Show("The EEPROM could not be reset.", "Reset EEPROM", MessageBoxButtons.OK, MessageBoxIcon.Error);
            _celDev.Parameters.ReloadValues();
            fillInformation();
        }

        private void mi_updateFirmware_Click(object sender, EventArgs e)
        {
            if (ofd_firmware.ShowDialog() == DialogResult.OK)
                updateFirmware(ofd_firmware.FileName);
        }

        internal void updateFirmware(string fileName)
        {
            // programDevice closes the device and opens it again; the connect event re-attaches.
            Cursor = Cursors.WaitCursor;
            ValnedorInt.CS_STATUS status = _celDev.programDevice(fileName, this);
            Cursor = Cursors.Default;
            if (status == ValnedorInt.CS_STATUS.CC_OK)
                MessageBox.Show("The firmware has been updated.", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("The firmware update failed (" + status + ").", "Update firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void mi_restart_Click(object sender, EventArgs e)
        {
            _celDev.Restart();
        }

        private void mi_reconnect_Click(object sender, EventArgs e)
        {
            _celDev.Reconnect(this);
        }

        private void mi_paramEst_Click(object sender, EventArgs e)
        {
            // The motor constants before the tuning come back unless the estimated ones are accepted.
            propParameters p = _celDev.Parameters;
            // The four constants are saved before the dialog; they are written back only when the
            // dialog was not saved and the device is still fully connected.
            float flux = p.PMfluxLinkage, inertia = p.AxInertia, resistance = p.PhaseResistance, inductance = p.PhaseInductance;
            using (var f = new frmParamEst(_celDev))
            {
                f.ShowDialog(this);
                if (!f.doSave && _celDev.FullyConnected)
                {
                    p.PMfluxLinkage = flux;
                    p.AxInertia = inertia;
                    p.PhaseResistance = resistance;
                    p.PhaseInductance = inductance;
                }
            }
        }

        private void mi_runningIn_Click(object sender, EventArgs e)
        {
            // Shown modeless and owned by this form; it is not disposed here.
            new frmRunningIn(_celDev).Show(this);
        }

        /// <summary>
        /// Lists the earlier logs of the temp folder, newest first, one submenu per day.
        /// </summary>
        private void mi_file_DropDownOpening(object sender, EventArgs e)
        {
            mi_openLog.DropDownItems.Clear();
            var dir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "SolmeMex"));
            if (!dir.Exists)
                return;
            // Files are sorted by name, descending. Each day's submenu is keyed by its Name, so
            // files from the same day share one submenu, and each lambda captures its own log
            // variable.
            foreach (FileInfo file in dir.GetFiles("*.log").OrderByDescending(f => f.Name))
            {
                TempLogFile log = new TempLogFile(file.FullName);
                string day = log.CreationDate.ToString("yy/MM/dd");
                if (!mi_openLog.DropDownItems.ContainsKey(day))
                    mi_openLog.DropDownItems.Add(new ToolStripMenuItem(day) { Name = day });
                ((ToolStripMenuItem)mi_openLog.DropDownItems[day]).DropDownItems.Add(log.ToString(false), null, (s, a) => openLog(log.FilePath));
            }
        }

        private void openLog(string filePath)
        {
            // The page switches only when the file was set.
            if (_celDev.Logging.SetTempLogFile(filePath))
                tc_main.SelectedTab = tp_logging;
        }

        private void mi_exportLogs_Click(object sender, EventArgs e)
        {
            if (sfd_supportZip.ShowDialog() == DialogResult.OK)
                exportLogs(sfd_supportZip.FileName);
        }

        private void exportLogs(string zipFileName)
        {
            // A random folder under temp receives the last SUPPORT_LOG_TIME_S seconds of logs. It
            // is zipped into the chosen file and then deleted with its contents.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            _celDev.Logging.exportLogFiles(SUPPORT_LOG_TIME_S, dir);
            ZipFile zip = new ZipFile(zipFileName);
            zip.Open();
            zip.Zip(dir, "*.*");
            zip.Close();
            Directory.Delete(dir, true);
        }

        private void mi_exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer is stopped before closing, so no reconnect tick runs on a closed device,
            // and the device is closed before it is disposed.
            tmr_reconnect.Stop();
            _celDev.closeDevice(false, true);
            LanbezaDevice.DisposeObject(_celDev);
        }

        #endregion Menu
    }
}
