using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using PriviDex.ValnedorIntLib;


namespace SolmeMex
{
    /// <summary>
    /// One row of the parameters page or of a basic-control panel showing and editing a Variable:
    /// name, input (a combo box for enum and bool variables, else a text box), unit and, in expert
    /// mode, the user access level. A committed edit is kept until Write; Variable events and
    /// setters called from the polling thread are marshalled to the UI thread.
    /// </summary>
    class DisplayControl : IDisposable
    {
        static readonly string[] AccessNames = { "Hidden", "Read only", "Read/Write" };

        Variable var;
        Thread _uiThread;
        SynchronizationContext _uiContext;

        bool _isEnum;
        bool _visible;
        bool _enabled;
        bool _modificationAllowed;
        bool _showAccess;
        bool _validateOnLeave;
        bool _virtualChange;
        bool _virtualPublished;
        bool _editing;
        // Set while the controls are filled from code, so that only user input starts an edit.
        bool _updating;
        int _top;
        int _widthDesc, _widthInput, _widthUnit, _widthAccess;

        // The value last read from the device and the value the row holds (the same unless an
        // edit is pending), in the variable's own type.
        double _deviceValue;
        double _newValue;
        double _rememberedValue;

        Panel varPanel;
        Label nameL;
        Control inputC;
        Label unitL;
        ComboBox accessCB;

        public event VoidFunction evnt_StartModifiying;
        public event DisplayControlModified evnt_EndModifying;
        public event BoolValueChangedFunc evnt_VisibleChanged;

        public DisplayControl(Variable var)
        {
            this.var = var;
            _modificationAllowed = true;
            _uiThread = Thread.CurrentThread;
            _isEnum = ((var.VarType == ValnedorInt.CS_Type.VL_ENUM) || (var.VarType == ValnedorInt.CS_Type.VL_BOOL)) && (var.EnumArray.Length > 0);

            this.nameL = new Label();
            this.nameL.AutoEllipsis = true;
            this.nameL.Text = var.Name;
            if (_isEnum)
            {
                ComboBox cb = new ComboBox();
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Items.AddRange(var.EnumArray);
                // A choice is committed whether made with the mouse or the keyboard (Mono raises
                // SelectionChangeCommitted for the mouse only).
                cb.SelectedIndexChanged += new EventHandler(this.cb_Value_SelectedIndexChanged);
                this.inputC = cb;
            }
            else
            {
                TextBox tb = new TextBox();
                tb.TextAlign = HorizontalAlignment.Right;
                tb.TextChanged += new EventHandler(this.tb_Value_TextChanged);
                tb.KeyDown += new KeyEventHandler(this.tb_Value_KeyDown);
                tb.Leave += new EventHandler(this.tb_Value_Leave);
                this.inputC = tb;
            }
            // The input can be found in its panel by the variable's name.
            this.inputC.Name = var.Name;
            this.unitL = new Label();
            this.unitL.Text = var.Unit;
            this.accessCB = new ComboBox();
            this.accessCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.accessCB.Items.AddRange(AccessNames);
            this.accessCB.SelectedIndex = (int)var.UserAccessLevel;
            this.accessCB.SelectionChangeCommitted += new EventHandler(this.cb_Access_SelectionChangeCommitted);
            // Making the first control installs the UI thread's context.
            _uiContext = SynchronizationContext.Current;

            // The widths the row needs are known before it is added, so the caller can size the
            // columns of all rows first.
            ColumnlWidthInput = 100;
            foreach (string s in var.EnumArray)
                ColumnlWidthInput = Math.Max(ColumnlWidthInput, TextRenderer.MeasureText(s ?? "", inputC.Font).Width + 30);
            ColumnlWidthUnit = TextRenderer.MeasureText(var.Unit, unitL.Font).Width + 10;
            foreach (string s in AccessNames)
                ColumnlWidthAccess = Math.Max(ColumnlWidthAccess, TextRenderer.MeasureText(s, accessCB.Font).Width + 30);
            setColumnWidth(160, ColumnlWidthInput, ColumnlWidthUnit, 0);

            this.var.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_VariableChangedHandler);
            this.var.evnt_ConditionalVisibleChanged += new BoolValueChangedFunc(evnthndl_VisibilityChangedHandler);
            this.var.evnt_ConditionalEnabledChanged += new BoolValueChangedFunc(evnthndl_EnabledChangedHandler);

            _visible = var.ConditionalVisible;
            _deviceValue = _newValue = ValueOf(var.CacheValue);
            ShowValue();
            ApplyVisibility();
            ApplyEnabled();
        }

        /// <summary>
        /// A second row bound to the same Variable, for a second panel: one set of controls can
        /// only be placed in one panel.
        /// </summary>
        public DisplayControl(DisplayControl source) : this(source.var)
        {
        }

        void IDisposable.Dispose()
        {
            // Controls are removed on the thread that owns the panel.
            if ((varPanel != null) && varPanel.InvokeRequired)
                varPanel.Invoke(new MethodInvoker(DisposeFunc));
            else
                DisposeFunc();
        }

        private void DisposeFunc()
        {
            if (var != null)
            {
                var.evnt_ValueChanged -= new VariableValueChangedFunc(evnthndl_VariableChangedHandler);
                var.evnt_ConditionalVisibleChanged -= new BoolValueChangedFunc(evnthndl_VisibilityChangedHandler);
                var.evnt_ConditionalEnabledChanged -= new BoolValueChangedFunc(evnthndl_EnabledChangedHandler);
            }
            Remove(varPanel);
            var = null;
        }

        public bool ValidateOnLeave { set { _validateOnLeave = value; } }

        /// <summary>
        /// When set, the variable follows virtual (not yet written) values of its condition
        /// variable, and a committed edit of this row is published as such a value, so dependent
        /// rows show or hide before download.
        /// </summary>
        public bool VirtualChange { set { _virtualChange = value; var.VirtualChange = value; } }

        public bool ShowAccess { set { _showAccess = value; ApplyVisibility(); } }

        /// <summary>
        /// The device's permission to change parameters; without it only rows flagged
        /// VL_FLG_WRITE_ALWAYS stay editable. May be set from the polling thread.
        /// </summary>
        public bool ModificationAllowed { set { _modificationAllowed = value; OnUiThread(ApplyEnabled); } }

        /// <summary>
        /// The caller's permission to edit and write this row. May be set from the polling thread.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnUiThread(ApplyEnabled); }
        }

        public bool Visible { get { return _visible; } }

        public int Top
        {
            get { return _top; }
            set { _top = value; Layout(); }
        }

        public Color ForeColor { set { this.nameL.ForeColor = value; } }

        // The parameters page stacks its rows 30 pixels apart.
        public int ControlHeight { get { return 30; } }

        public int ColumnlWidthInput { get; private set; }
        public int ColumnlWidthUnit { get; private set; }
        public int ColumnlWidthAccess { get; private set; }
        public int ColumnlWidthDesc { set { _widthDesc = value; Layout(); } }

        public void setColumnWidth(int desc, int input, int unit, int access)
        {
            _widthDesc = desc;
            _widthInput = input;
            _widthUnit = unit;
            _widthAccess = access;
            Layout();
        }

        private void Layout()
        {
            // Columns left to right: name, input, unit, access; the offsets line up the labels
            // with the text in the input boxes.
            this.nameL.SetBounds(0, _top + 4, Math.Max(_widthDesc - 5, 0), 20);
            this.inputC.SetBounds(_widthDesc, _top + 1, Math.Max(_widthInput - 5, 0), 21);
            this.unitL.SetBounds(_widthDesc + _widthInput, _top + 4, _widthUnit, 20);
            this.accessCB.SetBounds(_widthDesc + _widthInput + _widthUnit, _top + 1, Math.Max(_widthAccess - 5, 0), 21);
        }

        /// <summary>
        /// Places the row's controls in the panel; g is not needed, as the widths are measured
        /// when the row is made.
        /// </summary>
        public void Add(Panel panel, Graphics g)
        {
            this.varPanel = panel;
            panel.Controls.AddRange(new Control[] { this.nameL, this.inputC, this.unitL, this.accessCB });
        }

        public void Remove(Panel panel)
        {
            if (panel != null)
            {
                panel.Controls.Remove(this.nameL);
                panel.Controls.Remove(this.inputC);
                panel.Controls.Remove(this.unitL);
                panel.Controls.Remove(this.accessCB);
            }
            if (panel == varPanel)
                varPanel = null;
        }

        /// <summary>
        /// True while the row holds a committed value or access level the device does not have.
        /// </summary>
        public bool ValueModified
        {
            get { return (_newValue != _deviceValue) || (_showAccess && (this.accessCB.SelectedIndex != (int)var.UserAccessLevel)); }
        }

        public bool RestartRequired { get { return (var.Flags & ValnedorInt.VL_FLAGS.VL_FLG_NEEDS_RESET) != 0; } }

        public bool IsBasicControl { get { return (var.Flags & ValnedorInt.VL_FLAGS.VL_FLG_BASICCONTROL) != 0; } }

        public bool IsBasicReference { get { return var.Id == (uint)ValnedorIntVarList.VL_IDS.VL_SPEEDREF; } }

        /// <summary>
        /// Writes the row's value to the device, with the chosen access level when the access
        /// column is shown.
        /// </summary>
        public void Write()
        {
            ValnedorInt.PL_USER_DISP? access = null;
            if (_showAccess)
                access = (ValnedorInt.PL_USER_DISP)this.accessCB.SelectedIndex;
            var.WriteParameterValue(_newValue, access);
            if (access.HasValue)
                var.RefreshUserAccessibility();
            _virtualPublished = false;
            // The cache holds what the device took; after a failed write it keeps the old value.
            _deviceValue = _newValue = ValueOf(var.CacheValue);
            this.accessCB.SelectedIndex = (int)var.UserAccessLevel;
            ShowValue();
        }

        /// <summary>
        /// Reads the value from the device again and drops any pending edit.
        /// </summary>
        public void Refresh()
        {
            _editing = false;
            _deviceValue = _newValue = ReadDevice();
            if (_virtualPublished)
            {
                // Rows depending on this one go back to the device value; the read then clears the
                // virtual value again.
                var.VirtualUIntValue = RawValue(_deviceValue);
                _virtualPublished = false;
                ReadDevice();
            }
            this.accessCB.SelectedIndex = (int)var.UserAccessLevel;
            ShowValue();
            ApplyEnabled();
        }

        public void RememberValue()
        {
            _rememberedValue = _deviceValue;
        }

        public void RestoreValue()
        {
            _newValue = _rememberedValue;
            Write();
        }

        private double ReadDevice()
        {
            // The getter reads the device into the variable's cache and drops a virtual value.
            _ = var.UIntValue;
            return ValueOf(var.CacheValue);
        }

        private double ValueOf(ValnedorInt.CS_TypeUnion value)
        {
            switch (var.VarType)
            {
                case ValnedorInt.CS_Type.VL_FLOAT:
                    return value.FloatVal;
                case ValnedorInt.CS_Type.VL_INT16:
                case ValnedorInt.CS_Type.VL_INT32:
                    return value.LInteger;
                default:
                    return value.ULInteger;
            }
        }

        private uint RawValue(double value)
        {
            ValnedorInt.CS_TypeUnion u = new ValnedorInt.CS_TypeUnion();
            if (var.VarType == ValnedorInt.CS_Type.VL_FLOAT)
                u.FloatVal = (float)value;
            else if ((var.VarType == ValnedorInt.CS_Type.VL_INT16) || (var.VarType == ValnedorInt.CS_Type.VL_INT32))
                u.LInteger = (int)value;
            else
                u.ULInteger = (uint)value;
            return u.ULInteger;
        }

        /// <summary>
        /// Parses the typed text in the variable's type; false when it is not such a number or
        /// lies outside Minimum..Maximum.
        /// </summary>
        private bool TryParse(string text, out double value)
        {
            bool ok;
            if (var.VarType == ValnedorInt.CS_Type.VL_FLOAT)
            {
                ok = float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out float f);
                value = f;
            }
            else
            {
                ok = long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out long l);
                value = l;
            }
            return ok && (value >= var.Minimum) && (value <= var.Maximum);
        }

        private void ShowValue()
        {
            _updating = true;
            if (_isEnum)
                ((ComboBox)this.inputC).SelectedIndex = var.getIndexForVal((uint)_newValue);
            else if (var.VarType == ValnedorInt.CS_Type.VL_FLOAT)
                this.inputC.Text = ((float)_newValue).ToString(CultureInfo.CurrentCulture);
            else
                this.inputC.Text = _newValue.ToString(CultureInfo.CurrentCulture);
            _updating = false;
        }

        private void ApplyVisibility()
        {
            this.nameL.Visible = _visible;
            this.inputC.Visible = _visible;
            this.unitL.Visible = _visible;
            this.accessCB.Visible = _visible && _showAccess;
        }

        private void ApplyEnabled()
        {
            if (var == null)
                return;
            bool writable = _modificationAllowed || ((var.Flags & ValnedorInt.VL_FLAGS.VL_FLG_WRITE_ALWAYS) != 0);
            this.inputC.Enabled = _enabled && var.ConditionalEnabled && !var.ReadOnly && writable;
            this.accessCB.Enabled = _enabled;
        }

        private void OnUiThread(MethodInvoker action)
        {
            // From the polling or a pool thread the work is queued to the UI thread the row was
            // made on, so that thread never waits for the UI. The row's own controls can't be used
            // for this: they get a handle only once they are placed in a shown panel.
            if ((_uiContext == null) || (Thread.CurrentThread == _uiThread))
            {
                action();
            }
            else
            {
                try
                {
                    _uiContext.Post(delegate { action(); }, null);
                }
                catch (Exception ex)
                {
                    // The UI thread is gone when the program closes.
                }
            }
        }

        private void StartModifying()
        {
            if (!_editing)
            {
                _editing = true;
                evnt_StartModifiying?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ends an edit: a valid value becomes the row's value (published as virtual value when
        /// VirtualChange is set); without one the previous value is shown again.
        /// </summary>
        private void Commit(double? value)
        {
            _editing = false;
            if (value.HasValue)
            {
                _newValue = value.Value;
                if (_virtualChange)
                {
                    var.VirtualUIntValue = RawValue(_newValue);
                    _virtualPublished = true;
                }
            }
            ShowValue();
            evnt_EndModifying?.Invoke(this, ValueModified);
        }

        private void tb_Value_TextChanged(object sender, EventArgs e)
        {
            if (!_updating)
                StartModifying();
        }

        private void tb_Value_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits a valid value, Escape drops the typed text.
            if (_editing && ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Escape)))
            {
                e.SuppressKeyPress = true;
                bool valid = TryParse(this.inputC.Text, out double v);
                Commit(((e.KeyCode == Keys.Enter) && valid) ? v : (double?)null);
            }
        }

        private void tb_Value_Leave(object sender, EventArgs e)
        {
            // Leaving the field commits only where ValidateOnLeave is set; elsewhere the typed
            // text is dropped.
            if (_editing)
            {
                bool valid = TryParse(this.inputC.Text, out double v);
                Commit((_validateOnLeave && valid) ? v : (double?)null);
            }
        }

        private void cb_Value_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updating)
                return;
            StartModifying();
            Commit(var.getValForIndex(((ComboBox)this.inputC).SelectedIndex));
        }

        private void cb_Access_SelectionChangeCommitted(object sender, EventArgs e)
        {
            StartModifying();
            Commit(null);
        }

        private void evnthndl_VariableChangedHandler(Variable sender, ValnedorInt.CS_TypeUnion value)
        {
            OnUiThread(delegate
            {
                if (var == null)
                    return;
                // A pending edit is kept; otherwise the row follows the device.
                bool modified = (_newValue != _deviceValue);
                _deviceValue = ValueOf(value);
                if (!modified)
                    _newValue = _deviceValue;
                if (!_editing)
                    ShowValue();
            });
        }

        private void evnthndl_VisibilityChangedHandler(object sender, bool visible)
        {
            OnUiThread(delegate
            {
                _visible = visible;
                ApplyVisibility();
                evnt_VisibleChanged?.Invoke(this, _visible);
            });
        }

        private void evnthndl_EnabledChangedHandler(object sender, bool enabled)
        {
            OnUiThread(ApplyEnabled);
        }
    }
}
