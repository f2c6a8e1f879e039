/*
 * Lets the user pick one read-only variable from the main device, one of its connected auxiliary
 * devices or a device not yet connected, together with a scale factor and offset for mV readings.
 * cb_device is rebuilt by evnthndl_AuxilaryDeviceListChanged at construction, on the main device's
 * list-changed event, and from a one-second timer whenever the device count changes. Each rebuild
 * ends by selecting an entry, which fills cb_variable, and selecting a variable updates
 * selVariable and the scale fields. Picking a disconnected device connects it on the spot. After
 * the form closes, the caller reads selVariable, VarScaleFactor, VarOffset and Aborted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SolmeMex
{
    class frmSelectDeviceVariable : Form, IDisposable
    {
        /// <summary>
        /// The scale factor and offset stay editable only for mV variables; for any other unit
        /// cb_variable_SelectedIndexChanged resets them to 1 and 0.
        /// </summary>
        public double VarScaleFactor;
        public double VarOffset;
        public Variable selVariable;
        /// <summary>
        /// Stays true unless Select is pressed, so closing from the title bar also counts as an
        /// abort.
        /// </summary>
        public bool Aborted;
        private LanbezaDevice _mainCelDevice;
        private string _expUnit;

        /// <summary>
        /// True only while ConnectAuxDevice runs, so that a rebuild of the device list during that
        /// call selects the last auxiliary entry.
        /// </summary>
        private bool selectLast;

        /// <summary>
        /// The enumerated device count seen at the last rebuild; the timer compares it with the
        /// live count.
        /// </summary>
        private uint NrOfDevices;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox tb_offset;
        private System.Windows.Forms.TextBox tb_scaleFactor;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lbl_offsetUnit;
        private System.Windows.Forms.Label lbl_scaleUnit;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lbl_description;
        private System.Windows.Forms.Button b_cancel;
        private System.Windows.Forms.Button b_select;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cb_variable;
        private System.Windows.Forms.ComboBox cb_device;
        private System.Windows.Forms.Timer timer_checkDevices;

        /// <summary>
        /// Component's Dispose suppresses finalization, so this runs only for a form that was never
        /// disposed.
        /// </summary>
        ~frmSelectDeviceVariable()
        {
            LanbezaDevice.DisposeObject(this);
        }

        /// <summary>
        /// Because the class lists IDisposable again, a using block or an IDisposable cast runs
        /// this method in place of the inherited Dispose, so it hands on to it as well (which
        /// stops the device-list timer).
        /// </summary>
        void IDisposable.Dispose()
        {
            // unregister from device event
            _mainCelDevice.evnt_AuxilaryDeviceListChanged -= evnthndl_AuxilaryDeviceListChanged;
            Dispose();
        }

        public frmSelectDeviceVariable(string description, LanbezaDevice mainCelDevice, Variable selVariable, string expUnit, double ScaleFactor, double Offset)
        {
            InitializeComponent();
            UserConstructor(description, mainCelDevice, selVariable, expUnit, ScaleFactor, Offset);
        }

        /// <summary>
        /// Must run after InitializeComponent because it writes into the labels and boxes and fills
        /// cb_device.
        /// </summary>
        private void UserConstructor(string description, LanbezaDevice mainCelDevice, Variable selVariable, string expUnit, double ScaleFactor, double Offset)
        {
            // The fields are stored before the list is built because the builder and the selection
            // handlers it sets off read _mainCelDevice, selVariable and _expUnit.
            this._mainCelDevice = mainCelDevice;
            this.selVariable = selVariable;
            this._expUnit = expUnit;
            this.Aborted = true;
            this.selectLast = false;
            this.VarScaleFactor = ScaleFactor;
            this.VarOffset = Offset;
            lbl_description.Text = description;
            lbl_scaleUnit.Text = expUnit + "/V";
            lbl_offsetUnit.Text = expUnit;
            tb_scaleFactor.Text = VarScaleFactor.ToString();
            tb_offset.Text = VarOffset.ToString();

            // build device list
            evnthndl_AuxilaryDeviceListChanged(_mainCelDevice, EventArgs.Empty);

            // look for device list events
            _mainCelDevice.evnt_AuxilaryDeviceListChanged += evnthndl_AuxilaryDeviceListChanged;
        }

        /// <summary>
        /// Rebuilds cb_device in a fixed order: the main device, then each connected auxiliary
        /// device with its auxDevices index, then every enumerated device whose name matches none
        /// of those, marked disconnected. The entry holding selVariable's device is preselected,
        /// otherwise the first entry. Calls from other threads are handed to the UI thread through
        /// Invoke, which waits for the rebuild to finish.
        /// </summary>
        private void evnthndl_AuxilaryDeviceListChanged(LanbezaDevice celDev, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                CelDeviceVoidFunction cdf = new CelDeviceVoidFunction(evnthndl_AuxilaryDeviceListChanged);
                Invoke(cdf, new object[] { celDev, e });
                return;
            }

            int selIndex = 0;

            cb_device.Items.Clear();

            // add main dev name
            cb_device.Items.Add(new DevEntry(_mainCelDevice.getActualDeviceName(), " (connected)", true, -1, -1));
            // Matching by Handle rather than by name ties the preselection to the variable's own
            // device object.
            if ((selVariable != null) && (_mainCelDevice.Handle == selVariable.CelDevice.Handle))
            {
                selIndex = cb_device.Items.Count - 1;
            }

            // add all connected devices
            for (int i = 0; i < _mainCelDevice.auxDevices.Count; i++)
            {
                cb_device.Items.Add(new DevEntry(_mainCelDevice.auxDevices[i].getActualDeviceName(), " (connected)", false, i, -1));
                if ((selVariable != null) && (_mainCelDevice.auxDevices[i].Handle == selVariable.CelDevice.Handle))
                {
                    selIndex = cb_device.Items.Count - 1;
                }
            }

            // select last entry if necessary
            if (selectLast)
            {
                // This is taken before the disconnected entries are added, so it is the last
                // connected auxiliary device.
                selIndex = cb_device.Items.Count - 1;
            }

            // sync device list
            NrOfDevices = LanbezaDevice.getDeviceCount();
            for (uint i = 0; i < NrOfDevices; i++)
            {
                bool lopen, lused;

                string devName = LanbezaDevice.getDeviceName(i, out lopen, out lused);
                // Enumerated devices are matched to connected ones by name only, so a device
                // counts as connected when its name equals the main device's or an auxiliary
                // device's name.
                if (devName.CompareTo(_mainCelDevice.getActualDeviceName()) != 0) // if not main device
                {
                    bool found = false;
                    // check for all added devices
                    for (int j = 0; j < _mainCelDevice.auxDevices.Count; j++)
                    {
                        if (devName.CompareTo(_mainCelDevice.auxDevices[j].getActualDeviceName()) == 0)
                        {
                            found = true;
                            break; // aux dev found
                        }
                    }
                    if (!found) // if not found
                    {
                        // The enumeration index i is stored so that selecting this entry can
                        // connect the device.
                        cb_device.Items.Add(new DevEntry(LanbezaDevice.getDeviceName(i, out lopen, out lused), " (disconnected)", false, -1, (int)i)); // put ftd index
                    }
                }
            }

            // Clear left no selection, so this assignment raises cb_device_SelectedIndexChanged,
            // which refills the variable list.
            cb_device.SelectedIndex = selIndex;
        }

        /// <summary>
        /// Resolves the chosen entry to a device, checking main first, then auxListEntry, then
        /// ftdiIndex. It then lists that device's read-only variables in the expected unit or in
        /// mV, preselecting selVariable if it belongs to that device. With no device or no matching
        /// variable, a single disabled text placeholder is shown instead.
        /// </summary>
        private void cb_device_SelectedIndexChanged(object sender, EventArgs e)
        {
            LanbezaDevice selDev = null;
            int selIndex = 0;

            if (cb_device.SelectedIndex >= 0) // process selected item if valid
            {
                DevEntry ent = (DevEntry)cb_device.SelectedItem;
                if (ent.main)
                {
                    selDev = _mainCelDevice;
                }
                else
                {
                    if (ent.auxListEntry >= 0)
                    {
                        selDev = _mainCelDevice.auxDevices[ent.auxListEntry]; // connected dev
                    }
                    else if (ent.ftdiIndex >= 0)
                    {
                        // While disabled, cb_variable_SelectedIndexChanged takes any selection as
                        // no variable and does not cast the item to VarEntry, which would fail on
                        // a text placeholder.
                        cb_variable.Enabled = false; // prevent crash

                        // connect new dev and add to aux list and entry list
                        System.Threading.Thread.Sleep(1);
                        // Any list rebuild that happens during the connection selects the newly
                        // added device instead of the current one.
                        selectLast = true;
                        selDev = _mainCelDevice.ConnectAuxDevice((uint)ent.ftdiIndex, this);
                        selectLast = false;
                        cb_variable.Enabled = true; // retreieve operation

                        if (selDev != null)
                        {
                            // The new device is taken to be the last item of auxDevices. The entry
                            // is updated in place, so its auxListEntry is now checked before its
                            // ftdiIndex and it resolves as connected.
                            ent.auxListEntry = _mainCelDevice.auxDevices.Count - 1;
                            ent.addition = "(connected)";
                        }
                    }
                }
            }

            // generate list from device variables
            cb_variable.Items.Clear();

            if (selDev == null)
            {
                cb_variable.Items.Add("Select Device");
                cb_variable.Enabled = false; // prevent crash
            }
            else
            {
                cb_variable.Enabled = true; // retreieve operation

                // collect all variables in drop down

                for (uint i = 0; i < selDev.VarCollection.Count; i++)
                {
                    if (selDev.VarCollection.Item(i).ReadOnly)
                    {
                        // For example, with expUnit "mbar" a read-only variable in mbar or in mV
                        // is offered, while one in any other unit is not.
                        if ((selDev.VarCollection.Item(i).Unit.CompareTo(_expUnit) == 0) || (selDev.VarCollection.Item(i).Unit.CompareTo("mV") == 0))
                        {
                            cb_variable.Items.Add(new VarEntry(selDev.VarCollection.Item(i)));
                            if (selVariable != null)
                            {
                                if ((selDev.Handle == selVariable.CelDevice.Handle) && (selDev.VarCollection.Item(i).Id == selVariable.Id))
                                {
                                    selIndex = cb_variable.Items.Count - 1;
                                }
                            }
                        }
                    }
                }
            }

            if (cb_variable.Items.Count == 0)
            {
                cb_variable.Items.Add("No variables");
                cb_variable.Enabled = false; // prevent crash
            }

            // selIndex stays 0 unless selVariable was found, and the assignment raises
            // cb_variable_SelectedIndexChanged.
            cb_variable.SelectedIndex = selIndex;

        }

        /// <summary>
        /// Enabled marks whether the items are VarEntry objects or a text placeholder. The text
        /// boxes are always rewritten from the fields afterwards, so they show exactly what the
        /// caller will read.
        /// </summary>
        private void cb_variable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_variable.Enabled)
            {
                selVariable = ((VarEntry)cb_variable.SelectedItem).var;
                if (selVariable.Unit.CompareTo("mV") == 0)
                {
                    tb_scaleFactor.Enabled = true;
                    tb_offset.Enabled = true;
                }
                else
                {
                    VarScaleFactor = 1;
                    VarOffset = 0;
                    tb_scaleFactor.Enabled = false;
                    tb_offset.Enabled = false;
                }
            }
            else
            {
                selVariable = null;
                tb_scaleFactor.Enabled = false;
                tb_offset.Enabled = false;
            }

            tb_scaleFactor.Text = VarScaleFactor.ToString();
            tb_offset.Text = VarOffset.ToString();
        }

        /// <summary>
        /// The device combo item: main marks the main device, auxListEntry gives the position in
        /// auxDevices, and ftdiIndex gives the enumeration index of a device not yet connected.
        /// ToString supplies the text shown in the combo.
        /// </summary>
        public class DevEntry
        {
            public string name;
            public string addition;
            public bool main;
            public int auxListEntry; // shows position in auxlist in main device
            public int ftdiIndex; // shows position in ftdi list (when not connected, else -1)

            public DevEntry(string name, string addition, bool main, int auxListEntry, int ftdiIndex)
            {
                this.name = name;
                this.addition = addition;
                this.main = main;
                this.auxListEntry = auxListEntry;
                this.ftdiIndex = ftdiIndex;
            }

            public override string ToString()
            {
                return name + addition;
            }
        }


        /// <summary>
        /// Wraps a Variable so that the combo shows its Name.
        /// </summary>
        public class VarEntry
        {
            public Variable var;
            public VarEntry(Variable var)
            {
                this.var = var;
            }
            public override string ToString()
            {
                return var.Name;
            }

        }

        private void b_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void b_select_Click(object sender, EventArgs e)
        {
            // This is the only place that clears Aborted.
            Aborted = false;
            Close();
        }

        /// <summary>
        /// Text that cannot be parsed is ignored: the field keeps its last value and the box is
        /// rewritten with it, so "abc" reverts to the previous number. Parsing follows the current
        /// culture.
        /// </summary>
        private void tb_scaleFactor_Leave(object sender, EventArgs e)
        {
            try
            {
                VarScaleFactor = Convert.ToDouble(tb_scaleFactor.Text);
            }
            catch
            {
            }
            tb_scaleFactor.Text = VarScaleFactor.ToString();
        }

        /// <summary>
        /// Follows the same keep-last-value rule as the scale factor.
        /// </summary>
        private void tb_offset_Leave(object sender, EventArgs e)
        {
            try
            {
                VarOffset = Convert.ToDouble(tb_offset.Text);
            }
            catch
            {
            }
            tb_offset.Text = VarOffset.ToString();
        }

        /// <summary>
        /// Runs every second from timer_checkDevices. Only a change in the device count is noticed
        /// here; a swap that keeps the count the same is not.
        /// </summary>
        private void timer_checkDevices_Tick(object sender, EventArgs e)
        {
            // rebuild device list when the number of devices changed
            if (NrOfDevices != LanbezaDevice.getDeviceCount())
            {
                evnthndl_AuxilaryDeviceListChanged(_mainCelDevice, e);
            }
        }

        /// <summary>
        /// components owns timer_checkDevices, so disposing it stops the polling, and dropping the
        /// event handler keeps the main device from calling into a disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // also when disposed through the Form's own Dispose
            if (disposing)
                _mainCelDevice.evnt_AuxilaryDeviceListChanged -= evnthndl_AuxilaryDeviceListChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// timer_checkDevices is created already enabled with a 1000 ms interval and registered in
        /// components.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tb_offset = new System.Windows.Forms.TextBox();
            this.tb_scaleFactor = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lbl_offsetUnit = new System.Windows.Forms.Label();
            this.lbl_scaleUnit = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lbl_description = new System.Windows.Forms.Label();
            this.b_cancel = new System.Windows.Forms.Button();
            this.b_select = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_variable = new System.Windows.Forms.ComboBox();
            this.cb_device = new System.Windows.Forms.ComboBox();
            this.timer_checkDevices = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tb_offset
            // 
            this.tb_offset.Location = new System.Drawing.Point(153, 161);
            this.tb_offset.Name = "tb_offset";
            this.tb_offset.Size = new System.Drawing.Size(100, 20);
            this.tb_offset.TabIndex = 25;
            this.tb_offset.Leave += new System.EventHandler(this.tb_offset_Leave);
            // 
            // tb_scaleFactor
            // 
            this.tb_scaleFactor.Location = new System.Drawing.Point(153, 136);
            this.tb_scaleFactor.Name = "tb_scaleFactor";
            this.tb_scaleFactor.Size = new System.Drawing.Size(100, 20);
            this.tb_scaleFactor.TabIndex = 24;
            this.tb_scaleFactor.Leave += new System.EventHandler(this.tb_scaleFactor_Leave);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(70, 164);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "Offset";
            // 
            // lbl_offsetUnit
            // 
            this.lbl_offsetUnit.AutoSize = true;
            this.lbl_offsetUnit.Location = new System.Drawing.Point(259, 164);
            this.lbl_offsetUnit.Name = "lbl_offsetUnit";
            this.lbl_offsetUnit.Size = new System.Drawing.Size(30, 13);
            this.lbl_offsetUnit.TabIndex = 22;
            this.lbl_offsetUnit.Text = "mbar";
            // 
            // lbl_scaleUnit
            // 
            this.lbl_scaleUnit.AutoSize = true;
            this.lbl_scaleUnit.Location = new System.Drawing.Point(259, 139);
            this.lbl_scaleUnit.Name = "lbl_scaleUnit";
            this.lbl_scaleUnit.Size = new System.Drawing.Size(42, 13);
            this.lbl_scaleUnit.TabIndex = 21;
            this.lbl_scaleUnit.Text = "mbar/V";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(70, 139);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 13);
            this.label4.TabIndex = 20;
            this.label4.Text = "Scale factor";
            // 
            // lbl_description
            // 
            this.lbl_description.AutoSize = true;
            this.lbl_description.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_description.Location = new System.Drawing.Point(18, 18);
            this.lbl_description.Name = "lbl_description";
            this.lbl_description.Size = new System.Drawing.Size(170, 13);
            this.lbl_description.TabIndex = 19;
            this.lbl_description.Text = "Select variable for massflow:";
            // 
            // b_cancel
            // 
            this.b_cancel.Location = new System.Drawing.Point(145, 201);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(75, 23);
            this.b_cancel.TabIndex = 18;
            this.b_cancel.Text = "Cancel";
            this.b_cancel.UseVisualStyleBackColor = true;
            this.b_cancel.Click += new System.EventHandler(this.b_cancel_Click);
            // 
            // b_select
            // 
            this.b_select.Location = new System.Drawing.Point(226, 201);
            this.b_select.Name = "b_select";
            this.b_select.Size = new System.Drawing.Size(75, 23);
            this.b_select.TabIndex = 17;
            this.b_select.Text = "Select";
            this.b_select.UseVisualStyleBackColor = true;
            this.b_select.Click += new System.EventHandler(this.b_select_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 93);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Variable";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Device";
            // 
            // cb_variable
            // 
            this.cb_variable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_variable.FormattingEnabled = true;
            this.cb_variable.Location = new System.Drawing.Point(73, 90);
            this.cb_variable.Name = "cb_variable";
            this.cb_variable.Size = new System.Drawing.Size(233, 21);
            this.cb_variable.TabIndex = 14;
            this.cb_variable.SelectedIndexChanged += new System.EventHandler(this.cb_variable_SelectedIndexChanged);
            // 
            // cb_device
            // 
            this.cb_device.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_device.FormattingEnabled = true;
            this.cb_device.Location = new System.Drawing.Point(73, 52);
            this.cb_device.Name = "cb_device";
            this.cb_device.Size = new System.Drawing.Size(233, 21);
            this.cb_device.TabIndex = 13;
            this.cb_device.SelectedIndexChanged += new System.EventHandler(this.cb_device_SelectedIndexChanged);
            // 
            // timer_checkDevices
            // 
            this.timer_checkDevices.Enabled = true;
            this.timer_checkDevices.Interval = 1000;
            this.timer_checkDevices.Tick += new System.EventHandler(this.timer_checkDevices_Tick);
            // 
            // frmSelectDeviceVariable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 242);
            this.Controls.Add(this.tb_offset);
            this.Controls.Add(this.tb_scaleFactor);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lbl_offsetUnit);
            this.Controls.Add(this.lbl_scaleUnit);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lbl_description);
            this.Controls.Add(this.b_cancel);
            this.Controls.Add(this.b_select);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cb_variable);
            this.Controls.Add(this.cb_device);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelectDeviceVariable";
            this.Text = "Select variable";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
