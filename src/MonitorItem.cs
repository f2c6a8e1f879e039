/*
 * Shows one variable as a row: a read-only value box between a name label and a unit label, kept
 * in step with the variable from any thread. The constructor builds the controls and subscribes to
 * the variable's value, visibility and destruction events. AddToView then places the controls in a
 * panel, and Top positions the row. Value events store the text in _valueText and redraw at most
 * every 200 ms. CheckManualUpdate, called from outside, redraws rows that have stood for 500 ms so
 * the last value is not lost. Double-clicking the box makes the row also write its value and unit
 * into a shared large text box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PriviDex.ValnedorIntLib;


namespace SolmeMex
{
    class MonitorItem : IDisposable
    {
        /// <summary>
        /// The variable shown. It is set to null when the variable announces its destruction, and
        /// after that Update, the value handler and the double-click do nothing.
        /// </summary>
        Variable var;

        /// <summary>
        /// Set by a double-click and cleared by Deactivate; while it is true, each redraw also
        /// writes to _tb_bigView.
        /// </summary>
        bool _bigActive;
        bool _visible;
        int _top;
        /// <summary>
        /// Time of the last redraw. Starting at MinValue lets the first value pass both the 200 ms
        /// and the 500 ms checks.
        /// </summary>
        DateTime _lastUpdate;

        Panel varPanel;
        TextBox monitorTB;
        Label monitorNL;
        Label monitorUL;
        TextBox _tb_bigView;

        /// <summary>
        /// Latest value text. It is written on whichever thread raises the value event and read on
        /// the UI thread in Update, and it is volatile so the UI thread sees the newest string.
        /// </summary>
        volatile string _valueText;

        public event BoolValueChangedFunc evnt_VisibleChanged;
        public event MonitorItemChanged evnt_Activated;

        public MonitorItem(Variable var)
        {
            _bigActive = false;
            this.var = var;
            _tb_bigView = null;
            _top = 0;
            _visible = true;

            //
            // monitorTB
            //
            this.monitorTB = new TextBox();
            this.monitorTB.BackColor = SystemColors.Control;
            this.monitorTB.BorderStyle = BorderStyle.Fixed3D;
            this.monitorTB.Location = new Point(128, 0);
            this.monitorTB.Name = var.Unit;
            this.monitorTB.ReadOnly = true;
            this.monitorTB.Size = new Size(100, 20);
            this.monitorTB.TabIndex = 1;
            this.monitorTB.Text = "- - - ";
            this.monitorTB.TextAlign = HorizontalAlignment.Right;
            this.monitorTB.DoubleClick += new EventHandler(this.tb_Val_DoubleClick);
            //
            // monitorNL
            //
            this.monitorNL = new Label();
            this.monitorNL.AutoSize = true;
            this.monitorNL.Location = new Point(0, 3);
            this.monitorNL.Name = "lab_mon";
            this.monitorNL.Size = new Size(69, 13);
            this.monitorNL.TabIndex = 2;
            this.monitorNL.Text = var.Name;
            //
            // monitorUL
            //
            this.monitorUL = new Label();
            this.monitorUL.AutoSize = true;
            this.monitorUL.Location = new Point(235, 2);
            this.monitorUL.Name = "lab_monUnit";
            this.monitorUL.Size = new Size(24, 13);
            this.monitorUL.TabIndex = 3;
            this.monitorUL.Text = var.Unit;
            varPanel = null;
            // The value box gets its handle on this thread now: value events from other threads
            // can come before it is placed in the panel, and without a handle InvokeRequired is
            // false, so they would write the box from their own thread.
            IntPtr tbHandle = this.monitorTB.Handle;

            _lastUpdate = DateTime.MinValue;
            _valueText = "- - - ";
            this.var.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_VariableChangedHandler);
            this.var.evnt_ConditionalVisibleChanged += new BoolValueChangedFunc(evnthndl_VisibilityChangedHandler);
            this.var.evnt_Destructing += new VoidFunction(evnthndl_VariableDestructioHandler);

            // Shows the cached value and current visibility at once, rather than waiting for the
            // first events.
            evnthndl_VariableChangedHandler(this.var, this.var.CacheValue);
            evnthndl_VisibilityChangedHandler(this.var, this.var.ConditionalVisible);
        }

        ~MonitorItem()
        {
            LanbezaDevice.Log("Destruct monitor item");
            LanbezaDevice.DisposeObject(this);
        }

        /// <summary>
        /// Runs DisposeFunc on the thread that owns the panel, because DisposeFunc removes controls
        /// from that panel.
        /// </summary>
        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose monitor item.");
            if (varPanel != null)
            {
                if (varPanel.InvokeRequired)
                {
                    MethodInvoker dlg = new MethodInvoker(DisposeFunc);
                    varPanel.Invoke(dlg);
                }
                else
                {
                    try
                    {
                        DisposeFunc();
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            else
            {
                // Never placed in a panel: only the variable's events are left.
                DisposeFunc();
            }
            LanbezaDevice.Log("Dispose monitor item done.");
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal by
        /// target and method. Setting the control fields to null makes later Update calls return
        /// without touching the controls.
        /// </summary>
        private void DisposeFunc()
        {
            if (var != null)
            {
                var.evnt_ValueChanged -= new VariableValueChangedFunc(evnthndl_VariableChangedHandler);
                var.evnt_ConditionalVisibleChanged -= new BoolValueChangedFunc(evnthndl_VisibilityChangedHandler);
                var.evnt_Destructing -= new VoidFunction(evnthndl_VariableDestructioHandler);
            }

            if (varPanel != null)
            {
                varPanel.Controls.Remove(this.monitorTB);
                varPanel.Controls.Remove(this.monitorNL);
                varPanel.Controls.Remove(this.monitorUL);
            }

            monitorTB = null;
            monitorNL = null;
            monitorUL = null;

        }

        /// <summary>
        /// Moves the row to y = value, with small offsets per control so the text lines up: Top =
        /// 20 puts the box at 21, the name label at 24 and the unit label at 23.
        /// </summary>
        public int Top
        {
            set
            {
                _top = value;
                this.monitorTB.Top = 1 + value;
                this.monitorNL.Location = new Point(0, 4 + value);
                this.monitorUL.Location = new Point(235, 3 + value);
            }
            get
            {
                return _top;
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
        }

        public void Deactivate()
        {
            _bigActive = false;
        }

        public void AddToView(Panel varPanel, TextBox _tb_bigView)
        {
            this._tb_bigView = _tb_bigView;
            this.varPanel = varPanel;
            this.varPanel.Controls.Add(this.monitorTB);
            this.varPanel.Controls.Add(this.monitorNL);
            this.varPanel.Controls.Add(this.monitorUL);
        }

        /// <summary>
        /// Redraws the box from _valueText on the UI thread. When called from another thread it
        /// re-invokes itself through the box, and any failure of that call, as during process exit,
        /// is dropped.
        /// </summary>
        private void Update(object sender, EventArgs e)
        {
            if ((var != null) && (monitorTB != null))
            {
                if (monitorTB.InvokeRequired)
                {
                    try
                    {
                        EventHandler _dlg = new EventHandler(this.Update);                        
                        // this can fail, when on process exit 
                        monitorTB.Invoke(_dlg, new object[] { sender, e });
                        
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else
                {
                    // Only this UI-thread branch stamps _lastUpdate, so a failed marshal leaves
                    // the row due at the next check.
                    _lastUpdate = DateTime.Now;
                    monitorTB.Text = _valueText;
                    if (_bigActive && (_tb_bigView != null))
                    {
                        // The large view shows the value and the unit label's text joined by a
                        // space, so 12.5 and V give "12.5 V".
                        _tb_bigView.Text = _valueText + " " + monitorUL.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Meant to be polled: redraws when 500 ms or more have passed since the last redraw, which
        /// shows values the 200 ms throttle skipped. With values at 0, 100 and 150 ms, only the
        /// first is drawn at once, and the 150 ms text appears at the first check from 500 ms on.
        /// </summary>
        public void CheckManualUpdate()
        {
            if (TimeSpan.Compare( DateTime.Now.Subtract(_lastUpdate), TimeSpan.FromMilliseconds(500)) >= 0 )
            {
                this.Update(this, EventArgs.Empty);
            }
        }

        private void evnthndl_VariableChangedHandler(Variable sender, ValnedorInt.CS_TypeUnion value)
        {
            if (var != null)
            {
                _valueText = var.ToString();
                // Redraws at most every 200 ms; values arriving faster only refresh _valueText.
                if (TimeSpan.Compare(DateTime.Now.Subtract(_lastUpdate), TimeSpan.FromMilliseconds(200)) >= 0)
                {
                    this.Update(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Drops the value and visibility subscriptions and clears var, so later handler calls,
        /// Update and the double-click are ignored.
        /// </summary>
        private void evnthndl_VariableDestructioHandler(object sender, EventArgs e)
        {
            if (var != null)
            {
                var.evnt_ValueChanged -= new VariableValueChangedFunc(evnthndl_VariableChangedHandler);
                var.evnt_ConditionalVisibleChanged -= new BoolValueChangedFunc(evnthndl_VisibilityChangedHandler);
            }
            var = null;
        }

        /// <summary>
        /// Marshals to the UI thread through the box, then shows or hides all three controls and
        /// reports the new state to evnt_VisibleChanged listeners, with this item as sender.
        /// </summary>
        private void evnthndl_VisibilityChangedHandler(object sender, bool visible)
        {
            if (this.monitorTB.InvokeRequired)
            {
                EventHandler<bool> _dlg = new EventHandler<bool>(this.evnthndl_VisibilityChangedHandler);
                this.monitorTB.Invoke(_dlg, new object[] { sender, visible});
            }
            else
            {
                _visible = visible;
                this.monitorTB.Visible = _visible;
                this.monitorNL.Visible = _visible;
                this.monitorUL.Visible = _visible;

                if (this.evnt_VisibleChanged != null)
                {
                    this.evnt_VisibleChanged.Invoke(this, _visible);
                }
            }
        }

        private void tb_Val_DoubleClick(object sender, EventArgs e)
        {
            if (var != null)
            {
                // The flag is set after evnt_Activated is raised, so a Deactivate call made by a
                // listener during the event does not clear it for this item. The handler call then
                // fills the large view with the current value, subject to the 200 ms throttle.
                this.evnt_Activated.Invoke(this, e);
                _bigActive = true;
                evnthndl_VariableChangedHandler(var, var.CacheValue);
            }
        }
    }
}
