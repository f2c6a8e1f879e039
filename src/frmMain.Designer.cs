namespace SolmeMex
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ms_main = new System.Windows.Forms.MenuStrip();
            mi_file = new System.Windows.Forms.ToolStripMenuItem();
            mi_loadParamSet = new System.Windows.Forms.ToolStripMenuItem();
            mi_saveParamSet = new System.Windows.Forms.ToolStripMenuItem();
            tss_file1 = new System.Windows.Forms.ToolStripSeparator();
            mi_openLog = new System.Windows.Forms.ToolStripMenuItem();
            mi_exportLogs = new System.Windows.Forms.ToolStripMenuItem();
            tss_file2 = new System.Windows.Forms.ToolStripSeparator();
            mi_exit = new System.Windows.Forms.ToolStripMenuItem();
            mi_device = new System.Windows.Forms.ToolStripMenuItem();
            mi_resetEEPROM = new System.Windows.Forms.ToolStripMenuItem();
            mi_resetParameters = new System.Windows.Forms.ToolStripMenuItem();
            mi_resetRuntime = new System.Windows.Forms.ToolStripMenuItem();
            mi_resetErrorHistory = new System.Windows.Forms.ToolStripMenuItem();
            mi_updateFirmware = new System.Windows.Forms.ToolStripMenuItem();
            mi_restart = new System.Windows.Forms.ToolStripMenuItem();
            mi_reconnect = new System.Windows.Forms.ToolStripMenuItem();
            mi_paramEst = new System.Windows.Forms.ToolStripMenuItem();
            mi_runningIn = new System.Windows.Forms.ToolStripMenuItem();
            pnl_device = new System.Windows.Forms.Panel();
            lab_device = new System.Windows.Forms.Label();
            cb_devices = new System.Windows.Forms.ComboBox();
            b_connect = new System.Windows.Forms.Button();
            b_disconnect = new System.Windows.Forms.Button();
            tc_main = new System.Windows.Forms.TabControl();
            tp_control = new System.Windows.Forms.TabPage();
            pnl_monitor = new System.Windows.Forms.Panel();
            tb_bigView = new System.Windows.Forms.TextBox();
            pnl_controlLeft = new System.Windows.Forms.Panel();
            pnl_basic = new System.Windows.Forms.Panel();
            gb_fault = new System.Windows.Forms.GroupBox();
            lab_errors = new System.Windows.Forms.Label();
            lv_faults = new System.Windows.Forms.ListView();
            b_ackFailure = new System.Windows.Forms.Button();
            pnl_motor = new System.Windows.Forms.Panel();
            b_start = new System.Windows.Forms.Button();
            b_stop = new System.Windows.Forms.Button();
            lab_speedRefCaption = new System.Windows.Forms.Label();
            nud_speedRef = new System.Windows.Forms.NumericUpDown();
            lab_actualSpeedCaption = new System.Windows.Forms.Label();
            lab_actualSpeed = new System.Windows.Forms.Label();
            lab_stateCaption = new System.Windows.Forms.Label();
            lab_state = new System.Windows.Forms.Label();
            tp_parameters = new System.Windows.Forms.TabPage();
            pnl_settings = new System.Windows.Forms.Panel();
            lab_paramTitle = new System.Windows.Forms.Label();
            pnl_paramButtons = new System.Windows.Forms.Panel();
            b_download = new System.Windows.Forms.Button();
            b_reload = new System.Windows.Forms.Button();
            gb_paramSets = new System.Windows.Forms.GroupBox();
            cb_paramSet = new System.Windows.Forms.ComboBox();
            tb_description = new System.Windows.Forms.TextBox();
            b_writeDescription = new System.Windows.Forms.Button();
            pnl_paramSetExpert = new System.Windows.Forms.Panel();
            tb_baseDescription = new System.Windows.Forms.TextBox();
            chk_readonly = new System.Windows.Forms.CheckBox();
            chk_serialNrBind = new System.Windows.Forms.CheckBox();
            tv_parameters = new System.Windows.Forms.TreeView();
            tp_logging = new System.Windows.Forms.TabPage();
            plotView = new OxyPlot.WindowsForms.PlotView();
            pnl_loggingSide = new System.Windows.Forms.Panel();
            loggingControl = new LoggingControl();
            pnl_basicLogging = new System.Windows.Forms.Panel();
            tp_info = new System.Windows.Forms.TabPage();
            lv_history = new System.Windows.Forms.ListView();
            colTime = new System.Windows.Forms.ColumnHeader();
            colRunTime = new System.Windows.Forms.ColumnHeader();
            colEvent = new System.Windows.Forms.ColumnHeader();
            colValue = new System.Windows.Forms.ColumnHeader();
            lv_errorCounts = new System.Windows.Forms.ListView();
            colError = new System.Windows.Forms.ColumnHeader();
            colCount = new System.Windows.Forms.ColumnHeader();
            lv_info = new System.Windows.Forms.ListView();
            colProperty = new System.Windows.Forms.ColumnHeader();
            colInfoValue = new System.Windows.Forms.ColumnHeader();
            tp_compressorMap = new System.Windows.Forms.TabPage();
            pv_compressorMap = new OxyPlot.WindowsForms.PlotView();
            pv_compressorPower = new OxyPlot.WindowsForms.PlotView();
            pnl_compressorMapSide = new System.Windows.Forms.Panel();
            b_startRecording = new System.Windows.Forms.Button();
            b_stopRecording = new System.Windows.Forms.Button();
            b_resetRecording = new System.Windows.Forms.Button();
            b_compressorMapSettings = new System.Windows.Forms.Button();
            lab_compressorMapValues = new System.Windows.Forms.Label();
            tp_expert = new System.Windows.Forms.TabPage();
            lv_debug = new System.Windows.Forms.ListView();
            colDebugName = new System.Windows.Forms.ColumnHeader();
            colDebugValue = new System.Windows.Forms.ColumnHeader();
            colDebugType = new System.Windows.Forms.ColumnHeader();
            colDebugAddress = new System.Windows.Forms.ColumnHeader();
            il_debug = new System.Windows.Forms.ImageList(components);
            pnl_expertTop = new System.Windows.Forms.Panel();
            b_loadDebugFile = new System.Windows.Forms.Button();
            cb_debugVariable = new System.Windows.Forms.ComboBox();
            b_activateDebugVariable = new System.Windows.Forms.Button();
            tb_debugValue = new System.Windows.Forms.TextBox();
            b_writeDebugValue = new System.Windows.Forms.Button();
            b_addDebugVariableToLogging = new System.Windows.Forms.Button();
            chk_overwriteControl = new System.Windows.Forms.CheckBox();
            tb_debugMessages = new System.Windows.Forms.TextBox();
            tmr_debug = new System.Windows.Forms.Timer(components);
            ofd_debugFile = new System.Windows.Forms.OpenFileDialog();
            tp_runout = new System.Windows.Forms.TabPage();
            pnl_runout = new System.Windows.Forms.Panel();
            lab_runoutDuration = new System.Windows.Forms.Label();
            nud_runoutDuration = new System.Windows.Forms.NumericUpDown();
            b_runoutRecord = new System.Windows.Forms.Button();
            lab_runoutJ = new System.Windows.Forms.Label();
            tb_runoutJ = new System.Windows.Forms.TextBox();
            lab_runoutOrder = new System.Windows.Forms.Label();
            nud_runoutOrder = new System.Windows.Forms.NumericUpDown();
            b_runoutRead = new System.Windows.Forms.Button();
            b_runoutSave = new System.Windows.Forms.Button();
            lab_runoutResult = new System.Windows.Forms.Label();
            pv_runoutSpeed = new OxyPlot.WindowsForms.PlotView();
            pv_runoutLosses = new OxyPlot.WindowsForms.PlotView();
            pv_runoutLiftoff = new OxyPlot.WindowsForms.PlotView();
            sfd_runout = new System.Windows.Forms.SaveFileDialog();
            il_errors = new System.Windows.Forms.ImageList(components);
            tmr_reconnect = new System.Windows.Forms.Timer(components);
            ofd_paramSet = new System.Windows.Forms.OpenFileDialog();
            sfd_paramSet = new System.Windows.Forms.SaveFileDialog();
            ofd_firmware = new System.Windows.Forms.OpenFileDialog();
            sfd_supportZip = new System.Windows.Forms.SaveFileDialog();
            ms_main.SuspendLayout();
            pnl_device.SuspendLayout();
            tc_main.SuspendLayout();
            tp_control.SuspendLayout();
            pnl_controlLeft.SuspendLayout();
            gb_fault.SuspendLayout();
            pnl_motor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nud_speedRef).BeginInit();
            tp_parameters.SuspendLayout();
            pnl_paramButtons.SuspendLayout();
            gb_paramSets.SuspendLayout();
            pnl_paramSetExpert.SuspendLayout();
            tp_logging.SuspendLayout();
            pnl_loggingSide.SuspendLayout();
            tp_info.SuspendLayout();
            tp_compressorMap.SuspendLayout();
            pnl_compressorMapSide.SuspendLayout();
            tp_expert.SuspendLayout();
            pnl_expertTop.SuspendLayout();
            tp_runout.SuspendLayout();
            pnl_runout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nud_runoutDuration).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nud_runoutOrder).BeginInit();
            SuspendLayout();
            // 
            // ms_main
            // 
            ms_main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { mi_file, mi_device });
            ms_main.Name = "ms_main";
            ms_main.Text = "Menu";
            // 
            // mi_file
            // 
            mi_file.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mi_loadParamSet, mi_saveParamSet, tss_file1, mi_openLog, mi_exportLogs, tss_file2, mi_exit });
            mi_file.Name = "mi_file";
            mi_file.Text = "&File";
            mi_file.DropDownOpening += mi_file_DropDownOpening;
            // 
            // mi_loadParamSet
            // 
            mi_loadParamSet.Name = "mi_loadParamSet";
            mi_loadParamSet.Text = "Load parameter set...";
            mi_loadParamSet.Click += mi_loadParamSet_Click;
            // 
            // mi_saveParamSet
            // 
            mi_saveParamSet.Name = "mi_saveParamSet";
            mi_saveParamSet.Text = "Save parameter set...";
            mi_saveParamSet.Click += mi_saveParamSet_Click;
            // 
            // mi_openLog
            // 
            mi_openLog.Name = "mi_openLog";
            mi_openLog.Text = "Open earlier log";
            // 
            // mi_exportLogs
            // 
            mi_exportLogs.Name = "mi_exportLogs";
            mi_exportLogs.Text = "Export logs for support...";
            mi_exportLogs.Click += mi_exportLogs_Click;
            // 
            // mi_exit
            // 
            mi_exit.Name = "mi_exit";
            mi_exit.Text = "Exit";
            mi_exit.Click += mi_exit_Click;
            // 
            // mi_device
            // 
            mi_device.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mi_resetEEPROM, mi_updateFirmware, mi_restart, mi_reconnect, mi_paramEst, mi_runningIn });
            mi_device.Name = "mi_device";
            mi_device.Text = "&Device";
            // 
            // mi_resetEEPROM
            // 
            mi_resetEEPROM.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mi_resetParameters, mi_resetRuntime, mi_resetErrorHistory });
            mi_resetEEPROM.Name = "mi_resetEEPROM";
            mi_resetEEPROM.Text = "Reset EEPROM";
            // 
            // mi_resetParameters
            // 
            mi_resetParameters.Name = "mi_resetParameters";
            mi_resetParameters.Text = "Parameters...";
            mi_resetParameters.Click += mi_reset_Click;
            // 
            // mi_resetRuntime
            // 
            mi_resetRuntime.Name = "mi_resetRuntime";
            mi_resetRuntime.Text = "Runtime...";
            mi_resetRuntime.Click += mi_reset_Click;
            // 
            // mi_resetErrorHistory
            // 
            mi_resetErrorHistory.Name = "mi_resetErrorHistory";
            mi_resetErrorHistory.Text = "Error history...";
            mi_resetErrorHistory.Click += mi_reset_Click;
            // 
            // mi_updateFirmware
            // 
            mi_updateFirmware.Name = "mi_updateFirmware";
            mi_updateFirmware.Text = "Update firmware...";
            mi_updateFirmware.Click += mi_updateFirmware_Click;
            // 
            // mi_restart
            // 
            mi_restart.Name = "mi_restart";
            mi_restart.Text = "Restart";
            mi_restart.Click += mi_restart_Click;
            // 
            // mi_reconnect
            // 
            mi_reconnect.Name = "mi_reconnect";
            mi_reconnect.Text = "Reconnect";
            mi_reconnect.Click += mi_reconnect_Click;
            // 
            // mi_paramEst
            // 
            mi_paramEst.Name = "mi_paramEst";
            mi_paramEst.Text = "Auto tuning...";
            mi_paramEst.Click += mi_paramEst_Click;
            // 
            // mi_runningIn
            // 
            mi_runningIn.Name = "mi_runningIn";
            mi_runningIn.Text = "Running-in bearings...";
            mi_runningIn.Click += mi_runningIn_Click;
            // 
            // pnl_device
            // 
            pnl_device.Controls.Add(lab_device);
            pnl_device.Controls.Add(cb_devices);
            pnl_device.Controls.Add(b_connect);
            pnl_device.Controls.Add(b_disconnect);
            pnl_device.Dock = System.Windows.Forms.DockStyle.Top;
            pnl_device.Name = "pnl_device";
            pnl_device.Size = new System.Drawing.Size(1000, 36);
            // 
            // lab_device
            // 
            lab_device.AutoSize = true;
            lab_device.Location = new System.Drawing.Point(8, 10);
            lab_device.Name = "lab_device";
            lab_device.Text = "Device";
            // 
            // cb_devices
            // 
            cb_devices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cb_devices.Location = new System.Drawing.Point(64, 6);
            cb_devices.Name = "cb_devices";
            cb_devices.Size = new System.Drawing.Size(300, 23);
            cb_devices.DropDown += cb_devices_DropDown;
            // 
            // b_connect
            // 
            b_connect.Location = new System.Drawing.Point(372, 4);
            b_connect.Name = "b_connect";
            b_connect.Size = new System.Drawing.Size(96, 27);
            b_connect.Text = "Connect";
            b_connect.UseVisualStyleBackColor = true;
            b_connect.Click += b_connect_Click;
            // 
            // b_disconnect
            // 
            b_disconnect.Location = new System.Drawing.Point(474, 4);
            b_disconnect.Name = "b_disconnect";
            b_disconnect.Size = new System.Drawing.Size(96, 27);
            b_disconnect.Text = "Disconnect";
            b_disconnect.UseVisualStyleBackColor = true;
            b_disconnect.Click += b_disconnect_Click;
            // 
            // tc_main
            // 
            tc_main.Controls.Add(tp_control);
            tc_main.Controls.Add(tp_parameters);
            tc_main.Controls.Add(tp_logging);
            tc_main.Controls.Add(tp_info);
            tc_main.Controls.Add(tp_compressorMap);
            tc_main.Controls.Add(tp_expert);
            tc_main.Dock = System.Windows.Forms.DockStyle.Fill;
            tc_main.Name = "tc_main";
            tc_main.SelectedIndexChanged += tc_main_SelectedIndexChanged;
            // 
            // tp_control
            // 
            tp_control.Controls.Add(pnl_monitor);
            tp_control.Controls.Add(tb_bigView);
            tp_control.Controls.Add(pnl_controlLeft);
            tp_control.Name = "tp_control";
            tp_control.Text = "Control";
            tp_control.UseVisualStyleBackColor = true;
            // 
            // pnl_monitor
            // 
            pnl_monitor.AutoScroll = true;
            pnl_monitor.Dock = System.Windows.Forms.DockStyle.Fill;
            pnl_monitor.Name = "pnl_monitor";
            pnl_monitor.Padding = new System.Windows.Forms.Padding(8);
            // 
            // tb_bigView
            // 
            tb_bigView.Dock = System.Windows.Forms.DockStyle.Top;
            tb_bigView.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F);
            tb_bigView.Name = "tb_bigView";
            tb_bigView.ReadOnly = true;
            tb_bigView.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            tb_bigView.Visible = false;
            // 
            // pnl_controlLeft
            // 
            pnl_controlLeft.Controls.Add(pnl_basic);
            pnl_controlLeft.Controls.Add(gb_fault);
            pnl_controlLeft.Controls.Add(pnl_motor);
            pnl_controlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            pnl_controlLeft.Name = "pnl_controlLeft";
            pnl_controlLeft.Size = new System.Drawing.Size(560, 600);
            // 
            // pnl_basic
            // 
            pnl_basic.AutoScroll = true;
            pnl_basic.Dock = System.Windows.Forms.DockStyle.Top;
            pnl_basic.Name = "pnl_basic";
            pnl_basic.Size = new System.Drawing.Size(560, 10);
            // 
            // gb_fault
            // 
            gb_fault.Controls.Add(lab_errors);
            gb_fault.Controls.Add(lv_faults);
            gb_fault.Controls.Add(b_ackFailure);
            gb_fault.Dock = System.Windows.Forms.DockStyle.Bottom;
            gb_fault.Name = "gb_fault";
            gb_fault.Size = new System.Drawing.Size(560, 150);
            gb_fault.Text = "Fault";
            // 
            // lab_errors
            // 
            lab_errors.AutoSize = true;
            lab_errors.Location = new System.Drawing.Point(8, 20);
            lab_errors.Name = "lab_errors";
            lab_errors.Text = "-";
            // 
            // lv_faults
            // 
            lv_faults.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lv_faults.Location = new System.Drawing.Point(8, 40);
            lv_faults.Name = "lv_faults";
            lv_faults.Size = new System.Drawing.Size(544, 70);
            lv_faults.SmallImageList = il_errors;
            lv_faults.View = System.Windows.Forms.View.List;
            // 
            // b_ackFailure
            // 
            b_ackFailure.Enabled = false;
            b_ackFailure.Location = new System.Drawing.Point(8, 116);
            b_ackFailure.Name = "b_ackFailure";
            b_ackFailure.Size = new System.Drawing.Size(110, 27);
            b_ackFailure.Text = "Acknowledge";
            b_ackFailure.UseVisualStyleBackColor = true;
            b_ackFailure.Click += b_ackFailure_Click;
            // 
            // pnl_motor
            // 
            pnl_motor.Controls.Add(b_start);
            pnl_motor.Controls.Add(b_stop);
            pnl_motor.Controls.Add(lab_speedRefCaption);
            pnl_motor.Controls.Add(nud_speedRef);
            pnl_motor.Controls.Add(lab_actualSpeedCaption);
            pnl_motor.Controls.Add(lab_actualSpeed);
            pnl_motor.Controls.Add(lab_stateCaption);
            pnl_motor.Controls.Add(lab_state);
            pnl_motor.Dock = System.Windows.Forms.DockStyle.Top;
            pnl_motor.Name = "pnl_motor";
            pnl_motor.Size = new System.Drawing.Size(560, 80);
            // 
            // b_start
            // 
            b_start.Enabled = false;
            b_start.Location = new System.Drawing.Point(8, 8);
            b_start.Name = "b_start";
            b_start.Size = new System.Drawing.Size(88, 27);
            b_start.Text = "Start";
            b_start.UseVisualStyleBackColor = true;
            b_start.Click += b_start_Click;
            // 
            // b_stop
            // 
            b_stop.Enabled = false;
            b_stop.Location = new System.Drawing.Point(102, 8);
            b_stop.Name = "b_stop";
            b_stop.Size = new System.Drawing.Size(88, 27);
            b_stop.Text = "Stop";
            b_stop.UseVisualStyleBackColor = true;
            b_stop.Click += b_stop_Click;
            // 
            // lab_speedRefCaption
            // 
            lab_speedRefCaption.AutoSize = true;
            lab_speedRefCaption.Location = new System.Drawing.Point(210, 14);
            lab_speedRefCaption.Name = "lab_speedRefCaption";
            lab_speedRefCaption.Text = "Speed reference (rpm)";
            // 
            // nud_speedRef
            // 
            nud_speedRef.Enabled = false;
            nud_speedRef.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            nud_speedRef.Location = new System.Drawing.Point(360, 10);
            nud_speedRef.Name = "nud_speedRef";
            nud_speedRef.Size = new System.Drawing.Size(120, 23);
            nud_speedRef.ValueChanged += nud_speedRef_ValueChanged;
            // 
            // lab_actualSpeedCaption
            // 
            lab_actualSpeedCaption.AutoSize = true;
            lab_actualSpeedCaption.Location = new System.Drawing.Point(8, 50);
            lab_actualSpeedCaption.Name = "lab_actualSpeedCaption";
            lab_actualSpeedCaption.Text = "Actual speed (rpm)";
            // 
            // lab_actualSpeed
            // 
            lab_actualSpeed.AutoSize = true;
            lab_actualSpeed.Location = new System.Drawing.Point(130, 50);
            lab_actualSpeed.Name = "lab_actualSpeed";
            // 
            // lab_stateCaption
            // 
            lab_stateCaption.AutoSize = true;
            lab_stateCaption.Location = new System.Drawing.Point(210, 50);
            lab_stateCaption.Name = "lab_stateCaption";
            lab_stateCaption.Text = "State";
            // 
            // lab_state
            // 
            lab_state.AutoSize = true;
            lab_state.Location = new System.Drawing.Point(260, 50);
            lab_state.Name = "lab_state";
            // 
            // tp_parameters
            // 
            tp_parameters.Controls.Add(pnl_settings);
            tp_parameters.Controls.Add(lab_paramTitle);
            tp_parameters.Controls.Add(pnl_paramButtons);
            tp_parameters.Controls.Add(gb_paramSets);
            tp_parameters.Controls.Add(tv_parameters);
            tp_parameters.Name = "tp_parameters";
            tp_parameters.Text = "Parameters";
            tp_parameters.UseVisualStyleBackColor = true;
            // 
            // pnl_settings
            // 
            pnl_settings.AutoScroll = true;
            pnl_settings.Dock = System.Windows.Forms.DockStyle.Fill;
            pnl_settings.Name = "pnl_settings";
            pnl_settings.Resize += pnl_settings_Resize;
            // 
            // lab_paramTitle
            // 
            lab_paramTitle.Dock = System.Windows.Forms.DockStyle.Top;
            lab_paramTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lab_paramTitle.Name = "lab_paramTitle";
            lab_paramTitle.Padding = new System.Windows.Forms.Padding(8, 6, 0, 0);
            lab_paramTitle.Size = new System.Drawing.Size(700, 28);
            // 
            // pnl_paramButtons
            // 
            pnl_paramButtons.Controls.Add(b_download);
            pnl_paramButtons.Controls.Add(b_reload);
            pnl_paramButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnl_paramButtons.Name = "pnl_paramButtons";
            pnl_paramButtons.Size = new System.Drawing.Size(700, 36);
            // 
            // b_download
            // 
            b_download.Enabled = false;
            b_download.Location = new System.Drawing.Point(8, 4);
            b_download.Name = "b_download";
            b_download.Size = new System.Drawing.Size(96, 27);
            b_download.Text = "Download";
            b_download.UseVisualStyleBackColor = true;
            b_download.Click += b_download_Click;
            // 
            // b_reload
            // 
            b_reload.Location = new System.Drawing.Point(110, 4);
            b_reload.Name = "b_reload";
            b_reload.Size = new System.Drawing.Size(96, 27);
            b_reload.Text = "Reload";
            b_reload.UseVisualStyleBackColor = true;
            b_reload.Click += b_reload_Click;
            // 
            // gb_paramSets
            // 
            gb_paramSets.Controls.Add(cb_paramSet);
            gb_paramSets.Controls.Add(tb_description);
            gb_paramSets.Controls.Add(b_writeDescription);
            gb_paramSets.Controls.Add(pnl_paramSetExpert);
            gb_paramSets.Dock = System.Windows.Forms.DockStyle.Bottom;
            gb_paramSets.Name = "gb_paramSets";
            gb_paramSets.Size = new System.Drawing.Size(700, 110);
            gb_paramSets.Text = "Parameter set and description";
            // 
            // cb_paramSet
            // 
            cb_paramSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cb_paramSet.Location = new System.Drawing.Point(8, 22);
            cb_paramSet.Name = "cb_paramSet";
            cb_paramSet.Size = new System.Drawing.Size(60, 23);
            cb_paramSet.SelectedIndexChanged += cb_paramSet_SelectedIndexChanged;
            // 
            // tb_description
            // 
            tb_description.Location = new System.Drawing.Point(76, 22);
            tb_description.MaxLength = 59;
            tb_description.Name = "tb_description";
            tb_description.Size = new System.Drawing.Size(360, 23);
            // 
            // b_writeDescription
            // 
            b_writeDescription.Location = new System.Drawing.Point(444, 20);
            b_writeDescription.Name = "b_writeDescription";
            b_writeDescription.Size = new System.Drawing.Size(96, 27);
            b_writeDescription.Text = "Write";
            b_writeDescription.UseVisualStyleBackColor = true;
            b_writeDescription.Click += b_writeDescription_Click;
            // 
            // pnl_paramSetExpert
            // 
            pnl_paramSetExpert.Controls.Add(tb_baseDescription);
            pnl_paramSetExpert.Controls.Add(chk_readonly);
            pnl_paramSetExpert.Controls.Add(chk_serialNrBind);
            pnl_paramSetExpert.Location = new System.Drawing.Point(70, 50);
            pnl_paramSetExpert.Name = "pnl_paramSetExpert";
            pnl_paramSetExpert.Size = new System.Drawing.Size(560, 56);
            // 
            // tb_baseDescription
            // 
            tb_baseDescription.Location = new System.Drawing.Point(6, 2);
            tb_baseDescription.MaxLength = 59;
            tb_baseDescription.Name = "tb_baseDescription";
            tb_baseDescription.Size = new System.Drawing.Size(360, 23);
            // 
            // chk_readonly
            // 
            chk_readonly.AutoSize = true;
            chk_readonly.Location = new System.Drawing.Point(6, 30);
            chk_readonly.Name = "chk_readonly";
            chk_readonly.Text = "Read-only";
            chk_readonly.UseVisualStyleBackColor = true;
            // 
            // chk_serialNrBind
            // 
            chk_serialNrBind.AutoSize = true;
            chk_serialNrBind.Location = new System.Drawing.Point(120, 30);
            chk_serialNrBind.Name = "chk_serialNrBind";
            chk_serialNrBind.Text = "Bound to serial number";
            chk_serialNrBind.UseVisualStyleBackColor = true;
            // 
            // tv_parameters
            // 
            tv_parameters.Dock = System.Windows.Forms.DockStyle.Left;
            tv_parameters.HideSelection = false;
            tv_parameters.Name = "tv_parameters";
            tv_parameters.Size = new System.Drawing.Size(260, 600);
            tv_parameters.AfterSelect += tv_parameters_AfterSelect;
            // 
            // tp_logging
            // 
            tp_logging.Controls.Add(plotView);
            tp_logging.Controls.Add(pnl_loggingSide);
            tp_logging.Name = "tp_logging";
            tp_logging.Text = "Logging";
            tp_logging.UseVisualStyleBackColor = true;
            // 
            // plotView
            // 
            plotView.Dock = System.Windows.Forms.DockStyle.Fill;
            plotView.Name = "plotView";
            // 
            // pnl_loggingSide
            // 
            pnl_loggingSide.Controls.Add(loggingControl);
            pnl_loggingSide.Controls.Add(pnl_basicLogging);
            pnl_loggingSide.Dock = System.Windows.Forms.DockStyle.Right;
            pnl_loggingSide.Name = "pnl_loggingSide";
            pnl_loggingSide.Size = new System.Drawing.Size(340, 600);
            // 
            // loggingControl
            // 
            loggingControl.Dock = System.Windows.Forms.DockStyle.Fill;
            loggingControl.Name = "loggingControl";
            // 
            // pnl_basicLogging
            // 
            pnl_basicLogging.AutoScroll = true;
            pnl_basicLogging.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnl_basicLogging.Name = "pnl_basicLogging";
            pnl_basicLogging.Size = new System.Drawing.Size(340, 10);
            // 
            // tp_info
            // 
            tp_info.Controls.Add(lv_history);
            tp_info.Controls.Add(lv_errorCounts);
            tp_info.Controls.Add(lv_info);
            tp_info.Name = "tp_info";
            tp_info.Text = "Information";
            tp_info.UseVisualStyleBackColor = true;
            // 
            // lv_history
            // 
            lv_history.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colTime, colRunTime, colEvent, colValue });
            lv_history.Dock = System.Windows.Forms.DockStyle.Fill;
            lv_history.FullRowSelect = true;
            lv_history.Name = "lv_history";
            lv_history.SmallImageList = il_errors;
            lv_history.View = System.Windows.Forms.View.Details;
            // 
            // colTime
            // 
            colTime.Text = "Time stamp";
            colTime.Width = 90;
            // 
            // colRunTime
            // 
            colRunTime.Text = "Runtime";
            colRunTime.Width = 90;
            // 
            // colEvent
            // 
            colEvent.Text = "Event";
            colEvent.Width = 320;
            // 
            // colValue
            // 
            colValue.Text = "Value";
            colValue.Width = 80;
            // 
            // lv_errorCounts
            // 
            lv_errorCounts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colError, colCount });
            lv_errorCounts.Dock = System.Windows.Forms.DockStyle.Bottom;
            lv_errorCounts.FullRowSelect = true;
            lv_errorCounts.Name = "lv_errorCounts";
            lv_errorCounts.Size = new System.Drawing.Size(560, 180);
            lv_errorCounts.View = System.Windows.Forms.View.Details;
            // 
            // colError
            // 
            colError.Text = "Error";
            colError.Width = 400;
            // 
            // colCount
            // 
            colCount.Text = "Count";
            colCount.Width = 80;
            // 
            // lv_info
            // 
            lv_info.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colProperty, colInfoValue });
            lv_info.Dock = System.Windows.Forms.DockStyle.Left;
            lv_info.FullRowSelect = true;
            lv_info.Name = "lv_info";
            lv_info.Size = new System.Drawing.Size(480, 600);
            lv_info.View = System.Windows.Forms.View.Details;
            // 
            // colProperty
            // 
            colProperty.Text = "Property";
            colProperty.Width = 220;
            // 
            // colInfoValue
            // 
            colInfoValue.Text = "Value";
            colInfoValue.Width = 240;
            // 
            // tp_compressorMap
            // 
            tp_compressorMap.Controls.Add(pv_compressorMap);
            tp_compressorMap.Controls.Add(pv_compressorPower);
            tp_compressorMap.Controls.Add(pnl_compressorMapSide);
            tp_compressorMap.Name = "tp_compressorMap";
            tp_compressorMap.Text = "Compressor map";
            tp_compressorMap.UseVisualStyleBackColor = true;
            // 
            // pv_compressorMap
            // 
            pv_compressorMap.Dock = System.Windows.Forms.DockStyle.Fill;
            pv_compressorMap.Name = "pv_compressorMap";
            // 
            // pv_compressorPower
            // 
            pv_compressorPower.Dock = System.Windows.Forms.DockStyle.Bottom;
            pv_compressorPower.Name = "pv_compressorPower";
            pv_compressorPower.Size = new System.Drawing.Size(760, 300);
            // 
            // pnl_compressorMapSide
            // 
            pnl_compressorMapSide.Controls.Add(b_startRecording);
            pnl_compressorMapSide.Controls.Add(b_stopRecording);
            pnl_compressorMapSide.Controls.Add(b_resetRecording);
            pnl_compressorMapSide.Controls.Add(b_compressorMapSettings);
            pnl_compressorMapSide.Controls.Add(lab_compressorMapValues);
            pnl_compressorMapSide.Dock = System.Windows.Forms.DockStyle.Right;
            pnl_compressorMapSide.Name = "pnl_compressorMapSide";
            pnl_compressorMapSide.Size = new System.Drawing.Size(230, 600);
            // 
            // b_startRecording
            // 
            b_startRecording.Location = new System.Drawing.Point(8, 8);
            b_startRecording.Name = "b_startRecording";
            b_startRecording.Size = new System.Drawing.Size(210, 27);
            b_startRecording.Text = "Start recording";
            b_startRecording.UseVisualStyleBackColor = true;
            b_startRecording.Click += b_startRecording_Click;
            // 
            // b_stopRecording
            // 
            b_stopRecording.Location = new System.Drawing.Point(8, 40);
            b_stopRecording.Name = "b_stopRecording";
            b_stopRecording.Size = new System.Drawing.Size(210, 27);
            b_stopRecording.Text = "Stop recording";
            b_stopRecording.UseVisualStyleBackColor = true;
            b_stopRecording.Click += b_stopRecording_Click;
            // 
            // b_resetRecording
            // 
            b_resetRecording.Location = new System.Drawing.Point(8, 72);
            b_resetRecording.Name = "b_resetRecording";
            b_resetRecording.Size = new System.Drawing.Size(210, 27);
            b_resetRecording.Text = "Reset recording";
            b_resetRecording.UseVisualStyleBackColor = true;
            b_resetRecording.Click += b_resetRecording_Click;
            // 
            // b_compressorMapSettings
            // 
            b_compressorMapSettings.Location = new System.Drawing.Point(8, 116);
            b_compressorMapSettings.Name = "b_compressorMapSettings";
            b_compressorMapSettings.Size = new System.Drawing.Size(210, 27);
            b_compressorMapSettings.Text = "Settings...";
            b_compressorMapSettings.UseVisualStyleBackColor = true;
            b_compressorMapSettings.Click += b_compressorMapSettings_Click;
            // 
            // lab_compressorMapValues
            // 
            lab_compressorMapValues.Location = new System.Drawing.Point(8, 160);
            lab_compressorMapValues.Name = "lab_compressorMapValues";
            lab_compressorMapValues.Size = new System.Drawing.Size(215, 180);
            // 
            // tp_expert
            // 
            tp_expert.Controls.Add(lv_debug);
            tp_expert.Controls.Add(tb_debugMessages);
            tp_expert.Controls.Add(pnl_expertTop);
            tp_expert.Name = "tp_expert";
            tp_expert.Text = "Expert";
            tp_expert.UseVisualStyleBackColor = true;
            // 
            // lv_debug
            // 
            lv_debug.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colDebugName, colDebugValue, colDebugType, colDebugAddress });
            lv_debug.Dock = System.Windows.Forms.DockStyle.Fill;
            lv_debug.FullRowSelect = true;
            lv_debug.HideSelection = false;
            lv_debug.MultiSelect = false;
            lv_debug.Name = "lv_debug";
            lv_debug.SmallImageList = il_debug;
            lv_debug.View = System.Windows.Forms.View.Details;
            lv_debug.DoubleClick += lv_debug_DoubleClick;
            // 
            // colDebugName
            // 
            colDebugName.Text = "Name";
            colDebugName.Width = 260;
            // 
            // colDebugValue
            // 
            colDebugValue.Text = "Value";
            colDebugValue.Width = 200;
            // 
            // colDebugType
            // 
            colDebugType.Text = "Type";
            colDebugType.Width = 200;
            // 
            // colDebugAddress
            // 
            colDebugAddress.Text = "Address";
            colDebugAddress.Width = 160;
            // 
            // pnl_expertTop
            // 
            pnl_expertTop.Controls.Add(b_loadDebugFile);
            pnl_expertTop.Controls.Add(cb_debugVariable);
            pnl_expertTop.Controls.Add(b_activateDebugVariable);
            pnl_expertTop.Controls.Add(tb_debugValue);
            pnl_expertTop.Controls.Add(b_writeDebugValue);
            pnl_expertTop.Controls.Add(b_addDebugVariableToLogging);
            pnl_expertTop.Controls.Add(chk_overwriteControl);
            pnl_expertTop.Dock = System.Windows.Forms.DockStyle.Top;
            pnl_expertTop.Name = "pnl_expertTop";
            pnl_expertTop.Size = new System.Drawing.Size(1000, 70);
            // 
            // b_loadDebugFile
            // 
            b_loadDebugFile.Location = new System.Drawing.Point(8, 4);
            b_loadDebugFile.Name = "b_loadDebugFile";
            b_loadDebugFile.Size = new System.Drawing.Size(130, 27);
            b_loadDebugFile.Text = "Load debug file...";
            b_loadDebugFile.UseVisualStyleBackColor = true;
            b_loadDebugFile.Click += b_loadDebugFile_Click;
            // 
            // cb_debugVariable
            // 
            cb_debugVariable.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            cb_debugVariable.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            cb_debugVariable.Location = new System.Drawing.Point(146, 6);
            cb_debugVariable.Name = "cb_debugVariable";
            cb_debugVariable.Size = new System.Drawing.Size(260, 23);
            // 
            // b_activateDebugVariable
            // 
            b_activateDebugVariable.Location = new System.Drawing.Point(412, 4);
            b_activateDebugVariable.Name = "b_activateDebugVariable";
            b_activateDebugVariable.Size = new System.Drawing.Size(96, 27);
            b_activateDebugVariable.Text = "Activate";
            b_activateDebugVariable.UseVisualStyleBackColor = true;
            b_activateDebugVariable.Click += b_activateDebugVariable_Click;
            // 
            // tb_debugValue
            // 
            tb_debugValue.Location = new System.Drawing.Point(146, 38);
            tb_debugValue.Name = "tb_debugValue";
            tb_debugValue.Size = new System.Drawing.Size(260, 23);
            // 
            // b_writeDebugValue
            // 
            b_writeDebugValue.Location = new System.Drawing.Point(412, 36);
            b_writeDebugValue.Name = "b_writeDebugValue";
            b_writeDebugValue.Size = new System.Drawing.Size(96, 27);
            b_writeDebugValue.Text = "Write";
            b_writeDebugValue.UseVisualStyleBackColor = true;
            b_writeDebugValue.Click += b_writeDebugValue_Click;
            // 
            // b_addDebugVariableToLogging
            // 
            b_addDebugVariableToLogging.Location = new System.Drawing.Point(516, 36);
            b_addDebugVariableToLogging.Name = "b_addDebugVariableToLogging";
            b_addDebugVariableToLogging.Size = new System.Drawing.Size(130, 27);
            b_addDebugVariableToLogging.Text = "Add to logging";
            b_addDebugVariableToLogging.UseVisualStyleBackColor = true;
            b_addDebugVariableToLogging.Click += b_addDebugVariableToLogging_Click;
            // 
            // chk_overwriteControl
            // 
            chk_overwriteControl.AutoSize = true;
            chk_overwriteControl.Location = new System.Drawing.Point(670, 8);
            chk_overwriteControl.Name = "chk_overwriteControl";
            chk_overwriteControl.Text = "Overwrite control";
            chk_overwriteControl.UseVisualStyleBackColor = true;
            chk_overwriteControl.CheckedChanged += chk_overwriteControl_CheckedChanged;
            // 
            // tb_debugMessages
            // 
            tb_debugMessages.Dock = System.Windows.Forms.DockStyle.Bottom;
            tb_debugMessages.Multiline = true;
            tb_debugMessages.Name = "tb_debugMessages";
            tb_debugMessages.ReadOnly = true;
            tb_debugMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            tb_debugMessages.Size = new System.Drawing.Size(1000, 140);
            // 
            // tmr_debug
            // 
            tmr_debug.Interval = 500;
            tmr_debug.Tick += tmr_debug_Tick;
            // 
            // ofd_debugFile
            // 
            ofd_debugFile.Filter = "Debug symbol file|*.xml;*.cfw|All files|*.*";
            // tp_runout
            // 
            tp_runout.Controls.Add(pv_runoutLiftoff);
            tp_runout.Controls.Add(pv_runoutLosses);
            tp_runout.Controls.Add(pv_runoutSpeed);
            tp_runout.Controls.Add(lab_runoutResult);
            tp_runout.Controls.Add(pnl_runout);
            tp_runout.Name = "tp_runout";
            tp_runout.Text = "Runout";
            tp_runout.UseVisualStyleBackColor = true;
            // 
            // pnl_runout
            // 
            pnl_runout.Controls.Add(lab_runoutDuration);
            pnl_runout.Controls.Add(nud_runoutDuration);
            pnl_runout.Controls.Add(b_runoutRecord);
            pnl_runout.Controls.Add(lab_runoutJ);
            pnl_runout.Controls.Add(tb_runoutJ);
            pnl_runout.Controls.Add(lab_runoutOrder);
            pnl_runout.Controls.Add(nud_runoutOrder);
            pnl_runout.Controls.Add(b_runoutRead);
            pnl_runout.Controls.Add(b_runoutSave);
            pnl_runout.Dock = System.Windows.Forms.DockStyle.Top;
            pnl_runout.Name = "pnl_runout";
            pnl_runout.Size = new System.Drawing.Size(990, 40);
            // 
            // lab_runoutDuration
            // 
            lab_runoutDuration.AutoSize = true;
            lab_runoutDuration.Location = new System.Drawing.Point(8, 12);
            lab_runoutDuration.Name = "lab_runoutDuration";
            lab_runoutDuration.Text = "Duration (s)";
            // 
            // nud_runoutDuration
            // 
            nud_runoutDuration.Location = new System.Drawing.Point(90, 8);
            nud_runoutDuration.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            nud_runoutDuration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nud_runoutDuration.Name = "nud_runoutDuration";
            nud_runoutDuration.Size = new System.Drawing.Size(70, 23);
            nud_runoutDuration.Value = new decimal(new int[] { 60, 0, 0, 0 });
            // 
            // b_runoutRecord
            // 
            b_runoutRecord.Location = new System.Drawing.Point(168, 6);
            b_runoutRecord.Name = "b_runoutRecord";
            b_runoutRecord.Size = new System.Drawing.Size(150, 27);
            b_runoutRecord.Text = "Record at next stop";
            b_runoutRecord.UseVisualStyleBackColor = true;
            b_runoutRecord.Click += b_runoutRecord_Click;
            // 
            // lab_runoutJ
            // 
            lab_runoutJ.AutoSize = true;
            lab_runoutJ.Location = new System.Drawing.Point(340, 12);
            lab_runoutJ.Name = "lab_runoutJ";
            lab_runoutJ.Text = "Inertia J (kg m²)";
            // 
            // tb_runoutJ
            // 
            tb_runoutJ.Location = new System.Drawing.Point(450, 8);
            tb_runoutJ.Name = "tb_runoutJ";
            tb_runoutJ.Size = new System.Drawing.Size(90, 23);
            tb_runoutJ.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lab_runoutOrder
            // 
            lab_runoutOrder.AutoSize = true;
            lab_runoutOrder.Location = new System.Drawing.Point(556, 12);
            lab_runoutOrder.Name = "lab_runoutOrder";
            lab_runoutOrder.Text = "Interpolation order";
            // 
            // nud_runoutOrder
            // 
            nud_runoutOrder.Location = new System.Drawing.Point(668, 8);
            nud_runoutOrder.Maximum = new decimal(new int[] { 5, 0, 0, 0 });
            nud_runoutOrder.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nud_runoutOrder.Name = "nud_runoutOrder";
            nud_runoutOrder.Size = new System.Drawing.Size(45, 23);
            nud_runoutOrder.Value = new decimal(new int[] { 3, 0, 0, 0 });
            // 
            // b_runoutRead
            // 
            b_runoutRead.Location = new System.Drawing.Point(730, 6);
            b_runoutRead.Name = "b_runoutRead";
            b_runoutRead.Size = new System.Drawing.Size(110, 27);
            b_runoutRead.Text = "Read runout";
            b_runoutRead.UseVisualStyleBackColor = true;
            b_runoutRead.Click += b_runoutRead_Click;
            // 
            // b_runoutSave
            // 
            b_runoutSave.Enabled = false;
            b_runoutSave.Location = new System.Drawing.Point(846, 6);
            b_runoutSave.Name = "b_runoutSave";
            b_runoutSave.Size = new System.Drawing.Size(110, 27);
            b_runoutSave.Text = "Save speed...";
            b_runoutSave.UseVisualStyleBackColor = true;
            b_runoutSave.Click += b_runoutSave_Click;
            // 
            // lab_runoutResult
            // 
            lab_runoutResult.Dock = System.Windows.Forms.DockStyle.Top;
            lab_runoutResult.Name = "lab_runoutResult";
            lab_runoutResult.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            lab_runoutResult.Size = new System.Drawing.Size(990, 24);
            // 
            // pv_runoutSpeed
            // 
            pv_runoutSpeed.Dock = System.Windows.Forms.DockStyle.Top;
            pv_runoutSpeed.Name = "pv_runoutSpeed";
            pv_runoutSpeed.Size = new System.Drawing.Size(990, 280);
            // 
            // pv_runoutLosses
            // 
            pv_runoutLosses.Dock = System.Windows.Forms.DockStyle.Left;
            pv_runoutLosses.Name = "pv_runoutLosses";
            pv_runoutLosses.Size = new System.Drawing.Size(495, 300);
            // 
            // pv_runoutLiftoff
            // 
            pv_runoutLiftoff.Dock = System.Windows.Forms.DockStyle.Fill;
            pv_runoutLiftoff.Name = "pv_runoutLiftoff";
            // 
            // sfd_runout
            // 
            sfd_runout.Filter = "Text file|*.txt|All files|*.*";
            // 
            // tmr_reconnect
            // 
            tmr_reconnect.Interval = 1000;
            tmr_reconnect.Tick += tmr_reconnect_Tick;
            // 
            // sfd_supportZip
            // 
            sfd_supportZip.Filter = "Zip file|*.zip";
            // 
            // frmMain
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1000, 700);
            Controls.Add(tc_main);
            Controls.Add(pnl_device);
            Controls.Add(ms_main);
            MainMenuStrip = ms_main;
            Name = "frmMain";
            Text = "SolmeMex";
            FormClosing += frmMain_FormClosing;
            ms_main.ResumeLayout(false);
            ms_main.PerformLayout();
            pnl_device.ResumeLayout(false);
            pnl_device.PerformLayout();
            tc_main.ResumeLayout(false);
            tp_control.ResumeLayout(false);
            tp_control.PerformLayout();
            pnl_controlLeft.ResumeLayout(false);
            gb_fault.ResumeLayout(false);
            gb_fault.PerformLayout();
            pnl_motor.ResumeLayout(false);
            pnl_motor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nud_speedRef).EndInit();
            tp_parameters.ResumeLayout(false);
            pnl_paramButtons.ResumeLayout(false);
            gb_paramSets.ResumeLayout(false);
            gb_paramSets.PerformLayout();
            pnl_paramSetExpert.ResumeLayout(false);
            pnl_paramSetExpert.PerformLayout();
            tp_logging.ResumeLayout(false);
            pnl_loggingSide.ResumeLayout(false);
            tp_info.ResumeLayout(false);
            tp_compressorMap.ResumeLayout(false);
            pnl_compressorMapSide.ResumeLayout(false);
            tp_expert.ResumeLayout(false);
            tp_expert.PerformLayout();
            pnl_expertTop.ResumeLayout(false);
            pnl_expertTop.PerformLayout();
            tp_runout.ResumeLayout(false);
            pnl_runout.ResumeLayout(false);
            pnl_runout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nud_runoutDuration).EndInit();
            ((System.ComponentModel.ISupportInitialize)nud_runoutOrder).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.MenuStrip ms_main;
        private System.Windows.Forms.ToolStripMenuItem mi_file;
        internal System.Windows.Forms.ToolStripMenuItem mi_loadParamSet;
        private System.Windows.Forms.ToolStripMenuItem mi_saveParamSet;
        private System.Windows.Forms.ToolStripSeparator tss_file1;
        private System.Windows.Forms.ToolStripMenuItem mi_openLog;
        private System.Windows.Forms.ToolStripMenuItem mi_exportLogs;
        private System.Windows.Forms.ToolStripSeparator tss_file2;
        private System.Windows.Forms.ToolStripMenuItem mi_exit;
        private System.Windows.Forms.ToolStripMenuItem mi_device;
        private System.Windows.Forms.ToolStripMenuItem mi_resetEEPROM;
        internal System.Windows.Forms.ToolStripMenuItem mi_resetParameters;
        internal System.Windows.Forms.ToolStripMenuItem mi_resetRuntime;
        internal System.Windows.Forms.ToolStripMenuItem mi_resetErrorHistory;
        internal System.Windows.Forms.ToolStripMenuItem mi_updateFirmware;
        internal System.Windows.Forms.ToolStripMenuItem mi_restart;
        internal System.Windows.Forms.ToolStripMenuItem mi_reconnect;
        internal System.Windows.Forms.ToolStripMenuItem mi_paramEst;
        internal System.Windows.Forms.ToolStripMenuItem mi_runningIn;
        private System.Windows.Forms.Panel pnl_device;
        private System.Windows.Forms.Label lab_device;
        internal System.Windows.Forms.ComboBox cb_devices;
        internal System.Windows.Forms.Button b_connect;
        internal System.Windows.Forms.Button b_disconnect;
        internal System.Windows.Forms.TabControl tc_main;
        internal System.Windows.Forms.TabPage tp_control;
        internal System.Windows.Forms.Panel pnl_monitor;
        internal System.Windows.Forms.TextBox tb_bigView;
        private System.Windows.Forms.Panel pnl_controlLeft;
        internal System.Windows.Forms.Panel pnl_basic;
        private System.Windows.Forms.GroupBox gb_fault;
        internal System.Windows.Forms.Label lab_errors;
        internal System.Windows.Forms.ListView lv_faults;
        internal System.Windows.Forms.Button b_ackFailure;
        private System.Windows.Forms.Panel pnl_motor;
        internal System.Windows.Forms.Button b_start;
        internal System.Windows.Forms.Button b_stop;
        private System.Windows.Forms.Label lab_speedRefCaption;
        internal System.Windows.Forms.NumericUpDown nud_speedRef;
        private System.Windows.Forms.Label lab_actualSpeedCaption;
        internal System.Windows.Forms.Label lab_actualSpeed;
        private System.Windows.Forms.Label lab_stateCaption;
        internal System.Windows.Forms.Label lab_state;
        internal System.Windows.Forms.TabPage tp_parameters;
        internal System.Windows.Forms.Panel pnl_settings;
        internal System.Windows.Forms.Label lab_paramTitle;
        private System.Windows.Forms.Panel pnl_paramButtons;
        internal System.Windows.Forms.Button b_download;
        private System.Windows.Forms.Button b_reload;
        private System.Windows.Forms.GroupBox gb_paramSets;
        internal System.Windows.Forms.ComboBox cb_paramSet;
        internal System.Windows.Forms.TextBox tb_description;
        internal System.Windows.Forms.Button b_writeDescription;
        private System.Windows.Forms.Panel pnl_paramSetExpert;
        internal System.Windows.Forms.TextBox tb_baseDescription;
        internal System.Windows.Forms.CheckBox chk_readonly;
        internal System.Windows.Forms.CheckBox chk_serialNrBind;
        internal System.Windows.Forms.TreeView tv_parameters;
        private System.Windows.Forms.TabPage tp_logging;
        private OxyPlot.WindowsForms.PlotView plotView;
        private System.Windows.Forms.Panel pnl_loggingSide;
        private LoggingControl loggingControl;
        internal System.Windows.Forms.Panel pnl_basicLogging;
        internal System.Windows.Forms.TabPage tp_info;
        internal System.Windows.Forms.ListView lv_history;
        private System.Windows.Forms.ColumnHeader colTime;
        private System.Windows.Forms.ColumnHeader colRunTime;
        private System.Windows.Forms.ColumnHeader colEvent;
        private System.Windows.Forms.ColumnHeader colValue;
        internal System.Windows.Forms.ListView lv_errorCounts;
        private System.Windows.Forms.ColumnHeader colError;
        private System.Windows.Forms.ColumnHeader colCount;
        internal System.Windows.Forms.ListView lv_info;
        private System.Windows.Forms.ColumnHeader colProperty;
        private System.Windows.Forms.ColumnHeader colInfoValue;
        internal System.Windows.Forms.TabPage tp_compressorMap;
        internal OxyPlot.WindowsForms.PlotView pv_compressorMap;
        internal OxyPlot.WindowsForms.PlotView pv_compressorPower;
        private System.Windows.Forms.Panel pnl_compressorMapSide;
        internal System.Windows.Forms.Button b_startRecording;
        internal System.Windows.Forms.Button b_stopRecording;
        internal System.Windows.Forms.Button b_resetRecording;
        internal System.Windows.Forms.Button b_compressorMapSettings;
        internal System.Windows.Forms.Label lab_compressorMapValues;
        internal System.Windows.Forms.TabPage tp_expert;
        internal System.Windows.Forms.ListView lv_debug;
        private System.Windows.Forms.ColumnHeader colDebugName;
        private System.Windows.Forms.ColumnHeader colDebugValue;
        private System.Windows.Forms.ColumnHeader colDebugType;
        private System.Windows.Forms.ColumnHeader colDebugAddress;
        private System.Windows.Forms.ImageList il_debug;
        private System.Windows.Forms.Panel pnl_expertTop;
        private System.Windows.Forms.Button b_loadDebugFile;
        internal System.Windows.Forms.ComboBox cb_debugVariable;
        internal System.Windows.Forms.Button b_activateDebugVariable;
        internal System.Windows.Forms.TextBox tb_debugValue;
        internal System.Windows.Forms.Button b_writeDebugValue;
        internal System.Windows.Forms.Button b_addDebugVariableToLogging;
        internal System.Windows.Forms.CheckBox chk_overwriteControl;
        internal System.Windows.Forms.TextBox tb_debugMessages;
        private System.Windows.Forms.Timer tmr_debug;
        private System.Windows.Forms.OpenFileDialog ofd_debugFile;
        private System.Windows.Forms.ImageList il_errors;
        private System.Windows.Forms.Timer tmr_reconnect;
        private System.Windows.Forms.OpenFileDialog ofd_paramSet;
        private System.Windows.Forms.SaveFileDialog sfd_paramSet;
        private System.Windows.Forms.OpenFileDialog ofd_firmware;
        private System.Windows.Forms.SaveFileDialog sfd_supportZip;
        internal System.Windows.Forms.TabPage tp_runout;
        private System.Windows.Forms.Panel pnl_runout;
        private System.Windows.Forms.Label lab_runoutDuration;
        internal System.Windows.Forms.NumericUpDown nud_runoutDuration;
        internal System.Windows.Forms.Button b_runoutRecord;
        private System.Windows.Forms.Label lab_runoutJ;
        internal System.Windows.Forms.TextBox tb_runoutJ;
        private System.Windows.Forms.Label lab_runoutOrder;
        internal System.Windows.Forms.NumericUpDown nud_runoutOrder;
        internal System.Windows.Forms.Button b_runoutRead;
        private System.Windows.Forms.Button b_runoutSave;
        internal System.Windows.Forms.Label lab_runoutResult;
        private OxyPlot.WindowsForms.PlotView pv_runoutSpeed;
        private OxyPlot.WindowsForms.PlotView pv_runoutLosses;
        private OxyPlot.WindowsForms.PlotView pv_runoutLiftoff;
        private System.Windows.Forms.SaveFileDialog sfd_runout;
    }
}
