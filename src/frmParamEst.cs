/*
 * Runs a motor auto-tuning session on a LanbezaDevice from a dialog. The constructor fills the
 * text boxes from the device parameters. Tune parses them, writes them back, starts autotuning and
 * launches a BackgroundWorker that polls the device's progress once a second to drive the progress
 * bar. When the worker finishes, the completion handler unlocks the inputs, reads the estimated
 * motor values into public fields and turns the device's result code into a message, enabling
 * Accept only on success. Every close passes through FormClosing, which cancels polling, clears
 * Start and unhooks the connection event that closes the form on a disconnect.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;


namespace SolmeMex
{
    internal class frmParamEst : Form
    {


         /// <summary>
         /// Set true only by Accept; Close, the window frame, a disconnect and the failure path all
         /// leave it false, so it tells which way the dialog ended.
         /// </summary>
         public bool doSave;

        /// <summary>
        /// Filled from the device in RunWorkerCompleted after every run, whether it succeeded,
        /// failed or was aborted; this class does not read them again.
        /// </summary>
        public float pmFluxLinkage;
        public float axialInertia;
        public float phaseResistance;
        public float phaseInductance;
        /// <summary>
        /// Hold the values parsed from the text boxes at the last Tune click; they are written to
        /// the device right after parsing.
        /// </summary>
        public int polePairs;
        public int maxCurrent;
        public int syncCurrent;
        public int maxSpeed;
        /// <summary>
        /// Kept as typed, in the krpm/s unit shown beside its box; the device receives it
        /// multiplied by 1000.
        /// </summary>
        public float accRatio;

        #region private fields
        /// <summary>
        /// Set once by the constructor and used for every read and write; the form subscribes to
        /// its connection event and unhooks it in Destroy.
        /// </summary>
        private LanbezaDevice _celDevice;
        private System.ComponentModel.IContainer components;
        private Button b_accept;
        private BackgroundWorker backgroundWorker;
        private Label label2;
        private Label label12;
        private Label label4;
        private Label label11;
        private Label label5;
        private Label label10;
        private Label label6;
        private Label label9;
        private Label label7;
        private Label label8;
        private TextBox tb_maxPhaseCurrent;
        private TextBox tb_accRatio;
        private TextBox tb_maxRotSpeed;
        private TextBox tb_syncCurrent;
        private GroupBox gb_parameters;
        private TextBox tb_polePairs;
        private Label label1;
        private Button b_close;
        private ProgressBar pb_ProgressBar;
        private Label lab_info;
        private Button b_tune;
        #endregion

        #region construction
        /// <summary>
        /// Its Parameters are read at once to fill the boxes, so a null device throws here, before
        /// any subscription is made.
        /// </summary>
        public frmParamEst(LanbezaDevice celDevice)
        {
            InitializeComponent();
            _celDevice = celDevice;
            tb_maxPhaseCurrent.Text = _celDevice.Parameters.MaxPhaseCurrent.ToString();
            tb_maxRotSpeed.Text = _celDevice.Parameters.MaxRotSpeed.ToString();
            tb_syncCurrent.Text = _celDevice.Parameters.SyncCurrent.ToString();
            tb_polePairs.Text = _celDevice.Parameters.PolePairs.ToString();
            // The acceleration ratio is not read from the device; it starts at 1, which becomes
            // 1000 in AccRatioBelowSync when Tune is pressed.
            tb_accRatio.Text = "1";

            // The handler is removed in Destroy, which every close reaches through FormClosing.
            _celDevice.evnt_DeviceConnected += new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
            

            doSave = false;


        }


        #region destructor and event handler disconnection
        ~frmParamEst()
        {

        }


        /// <summary>
        /// Unhooks the connection event so the device no longer calls into this form after it has
        /// closed; FormClosing calls it on every close, the Close, Accept and disconnect paths too.
        /// </summary>
        private void Destroy()
        {
            if (_celDevice != null)
            {
                _celDevice.evnt_DeviceConnected -= new CelDeviceConnectedFunc(evnthndl_DeviceConnected);

            }
        }

        #endregion destructor and event handler disconnection

        #endregion construction

        #region event handlers

        private void b_tune_Click(object sender, EventArgs e)
        {
            // The button's caption holds the state: "Tune" means idle and "Stop" means a run is
            // being polled; RunWorkerCompleted sets it back to "Tune".
            if(b_tune.Text == "Tune")
            {
                try
                {
                    // Every field is parsed before anything is written to the device; a bad entry
                    // throws here, the device stays unchanged and the catch shows why.
                    polePairs = Convert.ToInt32(tb_polePairs.Text);
                    maxCurrent = Convert.ToInt32(tb_maxPhaseCurrent.Text);
                    maxSpeed = Convert.ToInt32(tb_maxRotSpeed.Text);
                    syncCurrent = Convert.ToInt32(tb_syncCurrent.Text);
                    accRatio = (float)Convert.ToDouble(tb_accRatio.Text);
                
                    _celDevice.Parameters.MaxPhaseCurrent = maxCurrent;
                    _celDevice.Parameters.MaxRotSpeed = maxSpeed;
                    _celDevice.Parameters.SyncCurrent = syncCurrent;
                    _celDevice.Parameters.PolePairs = polePairs;
                    // The ratio is scaled by 1000 on its way to the device, so an entry of 0.5 is
                    // sent as 500.
                    _celDevice.Parameters.AccRatioBelowSync = accRatio*1000.0f;

                    _celDevice.Default.StartAutotuning();
                
                    // The poller starts only after StartAutotuning has returned; if that call
                    // throws, the catch runs and no worker starts, although the parameters above
                    // are already on the device.
                    backgroundWorker.RunWorkerAsync();

                    b_tune.Text = "Stop";
                    b_accept.Enabled = false;
                    lab_info.Text = "Parameter estimation in progress ...";
                    b_close.Enabled = false;
                    // The inputs and Close stay locked while the run is polled; RunWorkerCompleted
                    // unlocks them.
                    gb_parameters.Enabled = false;
                
                }
                catch (Exception ex)
                {
                    lab_info.Text = "The tuning could not be started: " + ex.Message;
                }
            }
            else
            {
                // CancelAsync only flags the worker, which sees the flag at its next loop check,
                // up to about one second later.
                backgroundWorker.CancelAsync();
                _celDevice.Default.Start = false;
                // Tune stays disabled until RunWorkerCompleted runs and restores its "Tune"
                // caption.
                b_tune.Enabled = false;
                
            }
        }





        
        /// <summary>
        /// Runs on a worker thread and returns once the device reports 100 or more, or when
        /// cancellation is requested. It touches no controls; progress goes out through
        /// ReportProgress, which raises ProgressChanged on the UI thread.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            int progress;

            while ((progress = _celDevice.Default.ExtFuncProgress) < 100)
            {

                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // The second argument is user state that ProgressChanged does not read. The
                // one-second sleep sets the poll rate, so a run lasting 40 seconds gives about 40
                // reports.
                backgroundWorker.ReportProgress(progress, 1);
                Thread.Sleep(1000);

            }


            // to avoid reports of isErronous after cancel
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
            // RunWorkerCompleted does not read Result; it takes the outcome from the device
            // instead.
            e.Result = true;

        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // Values outside 0 to 100 are dropped because assigning them to ProgressBar.Value with
            // its default range would throw.
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
            {
                pb_ProgressBar.Value = e.ProgressPercentage;
            }

        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The controls are restored first, whatever the outcome, so the form is usable again
            // after success, failure or abort.
            b_tune.Text = "Tune";
            pb_ProgressBar.Value = 0;
            b_tune.Enabled = true;
            b_close.Enabled = true;
            gb_parameters.Enabled = true;

            // ExtFuncArgument is the device's result code for the run, which the switch below acts
            // on. The four motor values are read even after a failure or abort.
            int result = _celDevice.Default.ExtFuncArgument;
            pmFluxLinkage = _celDevice.Parameters.PMfluxLinkage;
            axialInertia = _celDevice.Parameters.AxInertia;
            phaseResistance = _celDevice.Parameters.PhaseResistance;
            phaseInductance = _celDevice.Parameters.PhaseInductance;

            // if the converter reported success but has an error pending
            if (result == 0 && _celDevice.Default.DeviceError.isErronous)
            {
                // Forcing -1 routes this case to default, which shows the warning box and closes
                // the form.
                result = -1;
            }
            
            // A cancelled run skips the result code entirely, so no error is acknowledged and
            // Accept stays disabled.
            if(e.Cancelled)
            {
                
                lab_info.Text = "User aborted.";

            }
            else
            {
                switch (result)
                {

                    case 0:
                        {

                            // Inductance is shown in microhenries, so 0.000045 H times 1e6 prints
                            // as 45.0 uH. E2 gives two decimals in exponent form, so 0.0123 prints
                            // as 1.23E-002.
                            lab_info.Text = "The following parameters were estimated:" + Environment.NewLine
                                          + "PM flux linkage: \t\t" + pmFluxLinkage.ToString("E2") + " Vs" + Environment.NewLine
                                          + "Axial moment of inertia: \t" + axialInertia.ToString("E2") + "kg m2" + Environment.NewLine
                                          + "Phase inductance: \t" + (phaseInductance*1e6).ToString("F1") + " uH" + Environment.NewLine
                                          + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm";
                            // Accept is enabled only here, so only a run ending with code 0 and no
                            // pending device error can be accepted.
                            b_accept.Enabled = true;
                            break;

                        }
                    case 1:
                        {

                            lab_info.Text = "Phase inductance: \t" + (phaseInductance * 1e6).ToString("F1") + " uH" + Environment.NewLine
                                          + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm" + Environment.NewLine
                                          + "The motor could not start up. Possible reasons are:" + Environment.NewLine
                                          + "- Synchronization current too low." + Environment.NewLine
                                          + "- Acceleration ratio too high.";
                            // Codes 1 and 2 leave the device error unacknowledged, unlike codes 3,
                            // 4, 5, 7 and 8.
                            break;

                        }
                    case 2:
                        {

                            lab_info.Text = "Phase inductance: \t" + (phaseInductance * 1e6).ToString("F1") + " uH" + Environment.NewLine
                                          + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm" + Environment.NewLine
                                          + "Maximum speed reached before estimation completed. Possible reasons are:" + Environment.NewLine
                                          + "- Maximum rotation speed too low." + Environment.NewLine
                                          + "- Motor did not start because of too low/high synchronization current." + Environment.NewLine
                                          + "- Acceleration ratio too high.";
                            break;

                        }
                    case 3:
                        {

                            lab_info.Text = "Phase inductance: \t" + (phaseInductance * 1e6).ToString("F1") + " uH" + Environment.NewLine
                                          + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm" + Environment.NewLine
                                          + "The motor could not synchronize. Possible reasons are:" + Environment.NewLine
                                          + "- Synchronization current too low." + Environment.NewLine
                                          + "- Acceleration ratio too high.";
                            _celDevice.Default.ackDeviceError();
                            break;

                        }
                    case 4:
                        {

                            lab_info.Text = "Phase inductance: \t" + (phaseInductance * 1e6).ToString("F1") + " uH" + Environment.NewLine
                                          + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm" + Environment.NewLine
                                          + "The motor could not synchronize. Possible reasons are:" + Environment.NewLine
                                          + "- Synchronization current too low." + Environment.NewLine
                                          + "- Acceleration ratio too high.";
                            _celDevice.Default.ackDeviceError();
                            break;

                        }
                    
                        case 5:
                        {
                            lab_info.Text = "Phase inductance: \t" + (phaseInductance * 1e6).ToString("F1") + " uH" + Environment.NewLine
                                            + "Phase resistance: \t" + phaseResistance.ToString("F1") + " Ohm" + Environment.NewLine
                                            + "The parameters could not be estimated.";
                            _celDevice.Default.ackDeviceError();
                            break;
                        }

                        case 7:
                        {
                            lab_info.Text = "No motor connected.";
                            _celDevice.Default.ackDeviceError();
                        break;
                        }
                        
                        case 8:
                        {
                            lab_info.Text = "Short circuit detected.";
                            _celDevice.Default.ackDeviceError();
                        break;
                        }

                    // Any code without its own case lands here, including the -1 set above and
                    // code 6.
                    default:
                        {
                            MessageBox.Show("The converter stopped unexpectedly. Please acknowledge all errors before proceeding.",
                                            "Auto tuning failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Closing runs FormClosing, which clears Start and unhooks the
                            // connection event.
                            this.Close();
                            break;
                        }
                }
            }

        }

        private void b_close_Click(object sender, EventArgs e)
        {
            // Destroy runs again from FormClosing; removing a delegate that is no longer
            // subscribed does nothing, so the second call has no effect.
            this.Destroy();
            this.Close();
        }



        /// <summary>
        /// Event handler to react on changes in device connection state.
        /// </summary>
        private void evnthndl_DeviceConnected(LanbezaDevice celDev, bool Connected, LanbezaDevice.CONNECTIONTYPES Type)
        {
            /* we need to do this, since we have no control over on which thread raises an event */
            if (this.InvokeRequired)
            {
                CelDeviceConnectedFunc d = new CelDeviceConnectedFunc(evnthndl_DeviceConnected);
                // Invoke re-enters this handler on the UI thread with the same arguments and
                // blocks the raising thread until it returns, so the form is closed only on the
                // thread that owns it.
                this.Invoke(d, new object[] { celDev, Connected, Type });
            }
            else
            {

                // if the device was disconnected, close the form
                if (Connected == false)
                {
                    // A reconnect, with Connected true, is ignored; only a disconnect closes the
                    // form.
                    this.Destroy();
                    this.Close();
                }
            }

        }

        private void b_accept_Click(object sender, EventArgs e)
        {
            
            // The flag is set before Close so it is already true while the form is closing.
            doSave = true;
            this.Destroy();
            this.Close();
        }


        

        /// <summary>
        /// Closing by any path, including the Cancel button or the window frame, stops the poller,
        /// clears Start on the drive and unhooks the connection event.
        /// </summary>
        private void frmParamEst_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling a worker that has finished or never started changes nothing, so this step
            // can run on every close path.
            backgroundWorker.CancelAsync();
            // Start is cleared on every close, even when no run was started.
            _celDevice.Default.Start = false;
            this.Destroy();
        }


        #endregion event handlers


        #region Windows Form Designer generated code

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

        /// <summary>
        /// WorkerReportsProgress and WorkerSupportsCancellation are set here because ReportProgress
        /// and CancelAsync throw without them. Accept starts disabled, and Close is the
        /// CancelButton, so pressing Esc goes through b_close_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.b_accept = new System.Windows.Forms.Button();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.label2 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tb_maxPhaseCurrent = new System.Windows.Forms.TextBox();
            this.tb_accRatio = new System.Windows.Forms.TextBox();
            this.tb_maxRotSpeed = new System.Windows.Forms.TextBox();
            this.tb_syncCurrent = new System.Windows.Forms.TextBox();
            this.gb_parameters = new System.Windows.Forms.GroupBox();
            this.tb_polePairs = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.b_close = new System.Windows.Forms.Button();
            this.pb_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.lab_info = new System.Windows.Forms.Label();
            this.b_tune = new System.Windows.Forms.Button();
            this.gb_parameters.SuspendLayout();
            this.SuspendLayout();
            // 
            // b_accept
            // 
            this.b_accept.Enabled = false;
            this.b_accept.Location = new System.Drawing.Point(314, 392);
            this.b_accept.Name = "b_accept";
            this.b_accept.Size = new System.Drawing.Size(75, 23);
            this.b_accept.TabIndex = 33;
            this.b_accept.Text = "Accept";
            this.b_accept.UseVisualStyleBackColor = true;
            this.b_accept.Click += new System.EventHandler(this.b_accept_Click);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(119, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Maximum phase current";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(320, 168);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(40, 13);
            this.label12.TabIndex = 24;
            this.label12.Text = "krpm/s";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 71);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(129, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Maximum rotational speed";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(320, 135);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(14, 13);
            this.label11.TabIndex = 23;
            this.label11.Text = "#";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 101);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(118, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Synchronization current";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(320, 101);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(38, 13);
            this.label10.TabIndex = 22;
            this.label10.Text = "mArms";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 135);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Pole pairs";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(320, 71);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(24, 13);
            this.label9.TabIndex = 21;
            this.label9.Text = "rpm";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(17, 168);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(89, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Acceleration ratio";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(320, 40);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(38, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "mArms";
            // 
            // tb_maxPhaseCurrent
            // 
            this.tb_maxPhaseCurrent.Location = new System.Drawing.Point(210, 37);
            this.tb_maxPhaseCurrent.Name = "tb_maxPhaseCurrent";
            this.tb_maxPhaseCurrent.Size = new System.Drawing.Size(104, 20);
            this.tb_maxPhaseCurrent.TabIndex = 15;
            this.tb_maxPhaseCurrent.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tb_accRatio
            // 
            this.tb_accRatio.Location = new System.Drawing.Point(210, 165);
            this.tb_accRatio.Name = "tb_accRatio";
            this.tb_accRatio.Size = new System.Drawing.Size(104, 20);
            this.tb_accRatio.TabIndex = 19;
            this.tb_accRatio.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tb_maxRotSpeed
            // 
            this.tb_maxRotSpeed.Location = new System.Drawing.Point(210, 68);
            this.tb_maxRotSpeed.Name = "tb_maxRotSpeed";
            this.tb_maxRotSpeed.Size = new System.Drawing.Size(104, 20);
            this.tb_maxRotSpeed.TabIndex = 16;
            this.tb_maxRotSpeed.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tb_syncCurrent
            // 
            this.tb_syncCurrent.Location = new System.Drawing.Point(210, 98);
            this.tb_syncCurrent.Name = "tb_syncCurrent";
            this.tb_syncCurrent.Size = new System.Drawing.Size(104, 20);
            this.tb_syncCurrent.TabIndex = 17;
            this.tb_syncCurrent.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gb_parameters
            // 
            this.gb_parameters.Controls.Add(this.label2);
            this.gb_parameters.Controls.Add(this.label12);
            this.gb_parameters.Controls.Add(this.label4);
            this.gb_parameters.Controls.Add(this.label11);
            this.gb_parameters.Controls.Add(this.label5);
            this.gb_parameters.Controls.Add(this.label10);
            this.gb_parameters.Controls.Add(this.label6);
            this.gb_parameters.Controls.Add(this.label9);
            this.gb_parameters.Controls.Add(this.label7);
            this.gb_parameters.Controls.Add(this.label8);
            this.gb_parameters.Controls.Add(this.tb_maxPhaseCurrent);
            this.gb_parameters.Controls.Add(this.tb_accRatio);
            this.gb_parameters.Controls.Add(this.tb_maxRotSpeed);
            this.gb_parameters.Controls.Add(this.tb_polePairs);
            this.gb_parameters.Controls.Add(this.tb_syncCurrent);
            this.gb_parameters.Location = new System.Drawing.Point(15, 56);
            this.gb_parameters.Name = "gb_parameters";
            this.gb_parameters.Size = new System.Drawing.Size(374, 196);
            this.gb_parameters.TabIndex = 32;
            this.gb_parameters.TabStop = false;
            this.gb_parameters.Text = "Parameters";
            // 
            // tb_polePairs
            // 
            this.tb_polePairs.Location = new System.Drawing.Point(210, 132);
            this.tb_polePairs.Name = "tb_polePairs";
            this.tb_polePairs.Size = new System.Drawing.Size(104, 20);
            this.tb_polePairs.TabIndex = 18;
            this.tb_polePairs.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(403, 44);
            this.label1.TabIndex = 31;
            this.label1.Text = "The following paramters will be used to estimate phase inductance and resistance, " +
    "the flux linkage and axial moment of inertia of the connected motor.";
            // 
            // b_close
            // 
            this.b_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_close.Location = new System.Drawing.Point(15, 363);
            this.b_close.Name = "b_close";
            this.b_close.Size = new System.Drawing.Size(75, 23);
            this.b_close.TabIndex = 30;
            this.b_close.Text = "Close";
            this.b_close.UseVisualStyleBackColor = true;
            this.b_close.Click += new System.EventHandler(this.b_close_Click);
            // 
            // pb_ProgressBar
            // 
            this.pb_ProgressBar.Location = new System.Drawing.Point(15, 343);
            this.pb_ProgressBar.Name = "pb_ProgressBar";
            this.pb_ProgressBar.Size = new System.Drawing.Size(374, 14);
            this.pb_ProgressBar.TabIndex = 29;
            // 
            // lab_info
            // 
            this.lab_info.Location = new System.Drawing.Point(12, 273);
            this.lab_info.Name = "lab_info";
            this.lab_info.Size = new System.Drawing.Size(374, 67);
            this.lab_info.TabIndex = 28;
            this.lab_info.Text = "CHECK THE ABOVE PARAMETERS BEFORE CONTINUING! WRONG PARAMETERS CAN DAMAGE YOUR MO" +
    "TOR!";
            // 
            // b_tune
            // 
            this.b_tune.Location = new System.Drawing.Point(314, 363);
            this.b_tune.Name = "b_tune";
            this.b_tune.Size = new System.Drawing.Size(75, 23);
            this.b_tune.TabIndex = 27;
            this.b_tune.Text = "Tune";
            this.b_tune.UseVisualStyleBackColor = true;
            this.b_tune.Click += new System.EventHandler(this.b_tune_Click);
            // 
            // frmParamEst
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.b_close;
            this.ClientSize = new System.Drawing.Size(410, 426);
            this.Controls.Add(this.b_accept);
            this.Controls.Add(this.gb_parameters);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.b_close);
            this.Controls.Add(this.pb_ProgressBar);
            this.Controls.Add(this.lab_info);
            this.Controls.Add(this.b_tune);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmParamEst";
            this.Text = "Auto Tuning";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmParamEst_FormClosing);
            this.gb_parameters.ResumeLayout(false);
            this.gb_parameters.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
