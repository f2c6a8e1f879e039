using System.Text;
using SolmeMex.Properties;
using PriviDex.ValnedorIntLib;

namespace SolmeMex
{
    // This class implements all properties from default parameter set along with interface control
    internal class propDefault : IDisposable
    {
        public event GenericErrorFunc? evnt_Error;
        public event IntValueChangedFunc? evnt_SpeedrefChanged;
        public event IntValueChangedFunc? evnt_ActualSpeedChanged;
        public event BoolBoolValueChangedFunc? evnt_FWUpdateParamModAllowedChanged;
        public event DeviceErrorFunc? evnt_DeviceError;
        public event UIntValueChangedFunc? evnt_StatusChanged;
        public event VoidFunction? evnt_BasicControlSizeChanged;

        public bool ControlAllowed { get; private set; }

        public bool FWUpdateAllowed { get; private set; }
        public bool ParamModificationAllowed { get; private set; }
        private List<List<DisplayControl>> _basicControlsList = new List<List<DisplayControl>>();
        private List<Panel> _basicControlPanels = new List<Panel>();
        const int MAX_BASICCNTRL_HEIGHT = 250;

        private LanbezaDevice celDev;

        public propDefault(nint csHandle, LanbezaDevice celDev, VariableCollection VarCollection)
        {
            this.celDev = celDev;
            this._csHandle = csHandle;
            this.FWUpdateAllowed = false;
            this.ParamModificationAllowed = false;
            this.ControlAllowed = false;
            _basicControlsList.Add(new List<DisplayControl>(0));

            // Basic control
            var basicCntrlVars = VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_BASICCONTROL);
            // Controls are stacked from a 10-pixel top margin; hidden controls add no height.
            int ypos = 10;
            for (int i = 0; i < basicCntrlVars.Count; i++)
            {
                DisplayControl dc = new DisplayControl(basicCntrlVars[i]);
                dc.Top = ypos;
                dc.setColumnWidth(160, 100, 40, 200);
                dc.ShowAccess = false;
                dc.VirtualChange = false;
                // Always false here, because ControlAllowed is only set after the first getStatus.
                dc.Enabled = ControlAllowed;
                this._basicControlsList[0].Add(dc);
                dc.evnt_EndModifying += this.evnthndl_BasicControlModified;
                dc.evnt_VisibleChanged += this.evnthndl_BasicControlVisibilityChanged;
                if (dc.Visible)
                {
                    ypos += dc.ControlHeight;
                }
                VarCollection.addVariableForUpdate(basicCntrlVars[i]);
            }

            // StartStop variable
            this._StartStop = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_STARTSTOP);
            if (this._StartStop != null)
            {
                VarCollection.addVariableForUpdate(this._StartStop);
            }

            // SpeedReference variable
            this._SpeedReference = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_SPEEDREF);
            if (this._SpeedReference != null)
            {
                VarCollection.addVariableForUpdate(this._SpeedReference);
                this._SpeedReference.evnt_ValueChanged += this.evnthndl_SpeedReferenceChanged;
            }

            // ActualSpeed variable
            this._ActualSpeed = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_ACTUALSPEED);
            if (this._ActualSpeed != null)
            {
                VarCollection.addVariableForUpdate(this._ActualSpeed);
                this._ActualSpeed.evnt_ValueChanged += this.evnthndl_ActualSpeedChanged;
            }

            // Runout variables
            this._RunoutLoggingDuration = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_RUNOUT_LOGGING_DUR);
            this._RunoutActSamplingTime = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_RUNOUT_SAMPLE_TIME);
            this._RunoutSpeedArray = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDS.VL_RUNOUT_SPEED_ARRAY);

            // Start-up state and extended function variables (auto-tuning)
            this._StateSelect = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDs_legacy.VL_GENERIC_STATESEL);
            this._ExtFuncArgument = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDs_legacy.VL_GENERIC_UI16ARG);
            this._ExtFuncProgress = VarCollection.TryItemById((uint)ValnedorIntVarList.VL_IDs_legacy.VL_GENERIC_PROGRESS);
            
            // set impossible default values in private variables to make sure the first time the status is read, the events are issued
            this._dwStatus_shadow = UInt32.MaxValue;
            this._error_shadow = new CError(true);
            this._fwCondFlags_shadow = (ValnedorInt.FW_CONDITION_FLAGS_t)0xffff;

            celDev.evnt_FwUpdateParamModAllowedChanged += evnthndl_fwUpdateParamModAllowed_changed;
        }
        ~propDefault()
        {
            LanbezaDevice.Log("Destruct default properties");
            LanbezaDevice.DisposeObject(this);
        }

        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose default properties.");

            if (_SpeedReference != null)
            {
                _SpeedReference.evnt_ValueChanged -= this.evnthndl_SpeedReferenceChanged;
            }

            if (_ActualSpeed != null)
            {
                _ActualSpeed.evnt_ValueChanged -= this.evnthndl_ActualSpeedChanged;
            }

            celDev.evnt_FwUpdateParamModAllowedChanged -= evnthndl_fwUpdateParamModAllowed_changed;

            // The controls are disposed even when still placed on panels; the lists are emptied
            // afterwards so later iterations find nothing.
            lock (this._basicControlsList)
            {
                // delete the controls, no matter if they are still assigned to panels
                foreach (var controlsList in _basicControlsList)
                {
                    foreach (var cntrl in controlsList)
                    {
                        cntrl.evnt_EndModifying -= this.evnthndl_BasicControlModified;
                        cntrl.evnt_VisibleChanged -= this.evnthndl_BasicControlVisibilityChanged;

                        LanbezaDevice.DisposeObject(cntrl);
                    }
                    controlsList.Clear();
                }
                _basicControlsList.Clear();
            }

            LanbezaDevice.Log("Dispose default properties done.");
        }


        private void evnthndl_BasicControlVisibilityChanged(Object sender, bool value)
        {
            int idx = 0;
            foreach (Panel p in this._basicControlPanels)
            {
                p.SuspendLayout();
                int ypos = 10;
                // Assumes _basicControlsList[idx] belongs to _basicControlPanels[idx];
                // addBasicPanel keeps the two lists in the same order.
                foreach (var c in _basicControlsList[idx])
                {
                    // Hidden controls keep a position but add no height, so visible controls close
                    // up the gap below them.
                    c.Top = ypos;
                    if (c.Visible)
                    {
                        ypos += c.ControlHeight;
                    }
                }

                // Uses the same 10-pixel top margin and 250-pixel cap as addBasicPanel.
                p.Height = Math.Min(ypos, MAX_BASICCNTRL_HEIGHT);
                p.ResumeLayout();
                idx++;
            }
            evnt_BasicControlSizeChanged?.Invoke(this, EventArgs.Empty);
        }
        private void evnthndl_BasicControlModified(DisplayControl dcontrol, bool act_mod)
        {
            if (act_mod)
            {
                // Writes to the device only when the edit really changed the value.
                dcontrol.Write();
            }
        }

        private void evnthndl_fwUpdateParamModAllowed_changed(LanbezaDevice dev, bool fwUpdateAllowed, bool ParamModAllowed)
        {
            foreach (var controlList in _basicControlsList)
            {
                foreach (var control in controlList)
                {
                    // ControlAllowed is set by getStatus from the service-interface flag; the two
                    // values passed by the device are not used here.
                    control.Enabled = this.ControlAllowed;
                }
            }
        }
        public bool Start
        {
            // The property returns True if start paramater is > 0
            get { return (this._StartStop != null) && (this._StartStop.IntValue != 0); }
            // Any true value is written as 1 and false as 0; the getter treats every non-zero
            // value as started.
            set { if (this._StartStop != null) { this._StartStop.UIntValue = (uint)(value ? 1 : 0); Boolean readBack = this.Start; } }
        }
        // Selects the start-up state (speed control, auto-tuning, ...) and starts the motor in it if start is set
        public void StartupState(ValnedorIntVarList.STARTUP_STATE_legacy state, bool start)
        {
            if (this._StateSelect != null) { this._StateSelect.UIntValue = (uint)state; }
            if (start) { this.Start = true; }
        }

        public void StartAutotuning()
        {
            StartupState(ValnedorIntVarList.STARTUP_STATE_legacy.STRT_AUTOTUNING, true);
        }

        public int ExtFuncProgress
        {
            // Progress of the running extended function (auto-tuning) in %, 0 when the variable is missing
            get { return (this._ExtFuncProgress != null) ? this._ExtFuncProgress.IntValue : 0; }
        }

        public int ExtFuncArgument
        {
            // Argument of the extended function; after the auto-tuning its result code
            get { return (this._ExtFuncArgument != null) ? this._ExtFuncArgument.IntValue : 0; }
        }

        public (double, double) SpeedReferenceMinMax()
        {
            // Returns (0, 0) when the speed reference variable is missing.
            return this._SpeedReference != null ? (this._SpeedReference.Minimum, this._SpeedReference.Maximum) : (0, 0);
        }

        public int SpeedReference
        {
            // int.MinValue marks the absence of a speed reference variable, so callers can tell
            // that case apart from a real value of zero.
            get { return (this._SpeedReference != null) ? this._SpeedReference.IntValue : int.MinValue; }
            set { if (this._SpeedReference != null) { this._SpeedReference.IntValue = value; } }
        }

        public int ActualSpeed
        {
            // Reads the cached value, so the value is as fresh as the last update cycle; 0 is
            // returned when the variable is missing.
            get { return (this._ActualSpeed != null) ? this._ActualSpeed.CacheIntValue : 0; }
        }
        public CError DeviceError
        {
            get { return this._error_shadow; }
        }

        public bool OverwriteControl
        {
            // Gets the current setting of Overwrite_control (default: false)
            // Writing the property also writes to device
            get { return this._overwrite_control; }
            set { this._overwrite_control = value; ValnedorInt.ControlOverwrite(_csHandle, value); }
        }


        //Automatically gets the status information from connected device (and calls the event)
        public void getStatus()
        {
            var CS_stat = ValnedorInt.GetStatus(_csHandle, out UInt32 status, out ValnedorInt.DSP_STATUS_t statusByte, out ValnedorInt.CS_Error CS_error, out ValnedorInt.FW_CONDITION_FLAGS_t fwCondition_flags);
            // Error while calling dll? Fire event
            if (CS_stat != ValnedorInt.CS_STATUS.CC_OK)
            {
                evnt_Error?.Invoke(this, CS_stat);
                return;
            }
            // bootloader check!!
            if (!this.celDev.IsBootloader && (statusByte == ValnedorInt.DSP_STATUS_t.DSP_STAT_BOOTLOADER))
            {
                // Should not happen anymore due to the global inactive interval checker in the app.
                // However, lets keep this as a safety.
                evnt_Error?.Invoke(this, ValnedorInt.CS_STATUS.CC_ERR_NOTRESPONDING);
                return;
            }

            // The timestamp is only refreshed after a successful read, so after a failed or
            // bootloader read the Status getter calls getStatus again on its next access.
            this._lastStatusUpdate = DateTime.Now;
            if (status != this._dwStatus_shadow)
            {
                this._dwStatus_shadow = status;
                evnt_StatusChanged?.Invoke(this, status);
            }
            CError newError = new CError(CS_error);
            // Compares against the shadow copy so that evnt_DeviceError fires only when the device
            // error actually changes, not on every poll.
            if (newError != this._error_shadow)
            {
                this._error_shadow = newError;
                evnt_DeviceError?.Invoke(this, newError);
            }
            // Enabling of the basic controls, the three Allowed properties and the changed event
            // are all driven only from here, when the condition flags differ from the last poll.
            if (fwCondition_flags != this._fwCondFlags_shadow)
            {
                this.FWUpdateAllowed = fwCondition_flags.HasFlag(ValnedorInt.FW_CONDITION_FLAGS_t.CC_STAT_FWUPDATE_ALLOWED);
                this.ParamModificationAllowed = fwCondition_flags.HasFlag(ValnedorInt.FW_CONDITION_FLAGS_t.CC_STAT_PARAMETER_MOD_ALLOWED);
                this.ControlAllowed = fwCondition_flags.HasFlag(ValnedorInt.FW_CONDITION_FLAGS_t.CC_STAT_SERVICEINTERFACE_ENABLED);
                // update basic controls
                foreach (var controlList in _basicControlsList)
                {
                    foreach (var control in controlList)
                    {
                        if (control.IsBasicControl)
                        {
                            control.Enabled = this.ControlAllowed;
                        }
                        if (control.IsBasicReference)
                        {
                            control.Enabled = this.ControlAllowed;
                        }
                    }
                }
                // The shadow is stored before the event is raised, so a handler that polls again
                // does not see a change and raise the event a second time.
                this._fwCondFlags_shadow = fwCondition_flags;
                evnt_FWUpdateParamModAllowedChanged?.Invoke(this, this.FWUpdateAllowed, this.ParamModificationAllowed);
            }
        }

        public string getStateDescription()
        {
            var description = new StringBuilder(100);
            if (ValnedorInt.GetStatusDescription(_csHandle, _dwStatus_shadow, description, 100) == ValnedorInt.CS_STATUS.CC_OK)
            {
                return description.ToString();
            }
            else
            {
                return "Unknown state";
            }
        }

        public bool RunoutSupported
        {
            get
            {
                // Runout logging needs all three variables; if any one of them is missing, the
                // feature is reported as unsupported.
                return (this._RunoutActSamplingTime != null) && (this._RunoutLoggingDuration != null) && (this._RunoutSpeedArray != null);
            }
        }
        public uint RunoutSampleInterval_ms
        {
            // Returns 0 when the sampling time variable is missing.
            get { return this._RunoutActSamplingTime != null ? this._RunoutActSamplingTime.UIntValue : 0; }
        }
        public uint RunoutDuration_s
        {
            // Write-only, and ignored when the device has no logging duration variable.
            set { if (this._RunoutLoggingDuration != null) { this._RunoutLoggingDuration.UIntValue = value; } }
        }

        public double[]? RunoutBuffer
        {
            get
            {
                // resetting SIZE is important! The function gets the number of values to read via // Variable size and returns the real read count in the variable
                uint size = 10000;
                double[]? retVal = null;
                ValnedorInt.CS_TypeUnion[] values = new ValnedorInt.CS_TypeUnion[size];
                if (ValnedorInt.CS_SUCCESS(ValnedorInt.CS_ReadArrayById(_csHandle, (uint)ValnedorIntVarList.VL_IDS.VL_RUNOUT_SPEED_ARRAY, values, ref size, out ValnedorInt.CS_Type varType)))
                {
                    retVal = new double[size];
                    for (int i = 0; i < (int)size; i++)
                    {
                        // The vector flag is masked off so that only the element type decides how
                        // each union entry is read; any type other than float or signed int is
                        // read as unsigned.
                        switch (varType & (~ValnedorInt.CS_Type.VL_ARRAY_FLAG))
                        {
                            case ValnedorInt.CS_Type.VL_FLOAT:
                                retVal[i] = values[i].FloatVal;
                                break;

                            case ValnedorInt.CS_Type.VL_INT32:
                            case ValnedorInt.CS_Type.VL_INT16:
                                retVal[i] = values[i].LInteger;
                                break;

                            default:
                                retVal[i] = values[i].ULInteger;
                                break;
                        }
                    }
                }
                // null means the read failed; a successful read of zero samples returns an empty
                // array.
                return retVal;
            }
        }

        public void addBasicPanel(Panel panel)
        {
            List<DisplayControl> controlList = this._basicControlsList[0];

            // if the second panel is assiged, a new set of controls is created because on control can not be assigned to two panels
            if (this._basicControlPanels.Count > 0)
            {
                lock (this._basicControlsList)
                {
                    // Copies are not given the current Enabled state here; they follow
                    // ControlAllowed from the next firmware-condition change or permission event.
                    controlList = new List<DisplayControl>();
                    foreach (var cntrl in this._basicControlsList[0])
                    {
                        DisplayControl dc = new DisplayControl(cntrl);
                        dc.Top = cntrl.Top;
                        dc.ShowAccess = false;
                        dc.setColumnWidth(160, 100, 40, 200);
                        dc.VirtualChange = false;
                        dc.evnt_EndModifying += this.evnthndl_BasicControlModified;
                        dc.evnt_VisibleChanged += this.evnthndl_BasicControlVisibilityChanged;
                        controlList.Add(dc);
                    }
                    this._basicControlsList.Add(controlList);
                }
            }
            _basicControlPanels.Add(panel);

            panel.SuspendLayout();
            int ypos = 10;
            var g = panel.CreateGraphics();

            // display all controls and check for the size of the panel
            foreach (var c in controlList)
            {
                c.Add(panel, g);
                if (c.Visible)
                {
                    ypos += c.ControlHeight;
                }
            }

            g.Dispose();

            // adjust panel heigth and resume
            panel.Height = Math.Min(ypos, MAX_BASICCNTRL_HEIGHT);
            panel.ResumeLayout();
            evnt_BasicControlSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RememberBasicControl()
        {
            lock (_basicControlsList)
            {
                foreach (var controls in _basicControlsList)
                {
                    foreach (var dc in controls)
                    {
                        dc.RememberValue();
                    }
                }
            }
        }

        public void RestoreBasicControl()
        {
            lock (_basicControlsList)
            {
                foreach (var controls in _basicControlsList)
                {
                    foreach (var dc in controls)
                    {
                        // Only controls that are currently enabled get their remembered value
                        // restored, so controls locked by the device are not written.
                        if (dc.Enabled)
                        {
                            dc.RestoreValue();
                        }
                    }
                }
            }
        }
        public string LastDeviceErrorDescription()
        {
            // An empty error is reported as "OK" without asking the library.
            if (this._error_shadow.isEmpty)
            {
                return "OK";
            }

            var description = new StringBuilder(100);
            var tmpError = this._error_shadow.CS_Error;
            var Stat = ValnedorInt.GetErrorDescription(this._csHandle, ref tmpError, description, 100);
            if (Stat == ValnedorInt.CS_STATUS.CC_OK)
            {
                return description.ToString();
            }
            else if (Stat == ValnedorInt.CS_STATUS.CC_ERR_OUTOFINDEX)
            {
                return "unknown error";
            }
            else
            {
                return "";
            }
        }

        public bool isLastErrorBlocking()
        {
            return this._error_shadow.isBlocking;
        }
        public bool isLastErrorWarning()
        {
            return this._error_shadow.isWarning;
        }
        public bool isLastErrorInfo()
        {
            return this._error_shadow.isInfo;
        }

        public void ackDeviceError()
        {
            ValnedorInt.CS_STATUS Stat = ValnedorInt.AcknowledgeError(this._csHandle);
            if (Stat != ValnedorInt.CS_STATUS.CC_OK)
            {
                evnt_Error?.Invoke(this, Stat);
            }
        }

        // This method is called if the speed reference variable has changed. The new value is transferred to main window
        private void evnthndl_SpeedReferenceChanged(Variable tmpVar, ValnedorInt.CS_TypeUnion value)
        {
            if (tmpVar.VarType == ValnedorInt.CS_Type.VL_FLOAT)
            {
                // A float speed is cut toward zero when converted to int for the event; for
                // example 1499.9 becomes 1499.
                evnt_SpeedrefChanged?.Invoke(tmpVar, (int)(value.FloatVal));
            }
            else
            {
                evnt_SpeedrefChanged?.Invoke(tmpVar, value.LInteger);
            }
        }

        // This method is called if the actual speed variable has changed. The new value is transferred to main window
        private void evnthndl_ActualSpeedChanged(Variable tmpVar, ValnedorInt.CS_TypeUnion value)
        {
            if (tmpVar.VarType == ValnedorInt.CS_Type.VL_FLOAT)
            {
                evnt_ActualSpeedChanged?.Invoke(tmpVar, (int)(value.FloatVal));
            }
            else
            {
                evnt_ActualSpeedChanged?.Invoke(tmpVar, value.LInteger);
            }
        }

        public UInt32 Status
        {
            // This property returns the current Status byte (stored in the field _dwStatus_shadow)
            // If the last call of getStatus is older than 200ms, getStatus is called automatically
            // The function can not be used to get an actual status, use getStatus() instead
            get
            {
                // Re-polls the device when the cached status is more than 200 ms old; otherwise it
                // returns the cached value without any device access.
                if (DateTime.Now.Subtract(this._lastStatusUpdate).TotalMilliseconds > 200)
                {
                    getStatus();
                }
                return this._dwStatus_shadow;
            }
        }

        // The LanbezaDevice's device handle. All functions to set up device status, parameter and
        // monitoring information are linked with the current LanbezaDevice, so no further actions are necessary
        // Never edit this field. Setting CsHandle to any other values leads to undefined behaviour.
        private IntPtr _csHandle;

        // The time of last status update (See Status-Property)
        private DateTime _lastStatusUpdate;

        // Status field (DEVSTATUS). Access to status information should made via Status Poperty as it does not
        // automatically update the status. This field is the value of the latest call of getStatus
        private UInt32 _dwStatus_shadow;

        // overwrite control signal flag
        private bool _overwrite_control;

        // _last Error
        private CError _error_shadow;

        private ValnedorInt.FW_CONDITION_FLAGS_t _fwCondFlags_shadow;

        // The following properties represent parameter and monitoring variables that are always present
        // In most cases, SpeedReference and ActualSpeed are present. If there is any device with different
        // default parameter and variable sets, these need to be adapted

        // Start/Stop parameter (always bool)
        private Variable? _StartStop;
        // SpeedReference (float or int)
        private Variable? _SpeedReference;
        // ActualSpeed (flat or int)
        private Variable? _ActualSpeed;

        // variables concerning the runout app
        private Variable? _RunoutLoggingDuration;
        private Variable? _RunoutActSamplingTime;
        private Variable? _RunoutSpeedArray;

        // variables of the start-up state and extended functions (auto-tuning)
        private Variable? _StateSelect;
        private Variable? _ExtFuncArgument;
        private Variable? _ExtFuncProgress;
    } // class propDefault
} // namespace SolmeMex
