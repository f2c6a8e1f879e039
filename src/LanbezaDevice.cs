/*
 * Connects to one converter through the ValnedorInt library, tracks its connection state and
 * builds the property objects that the rest of the program reads through it. openDevice opens the
 * library handle, then runs handleOpenDevice on the owner form's thread; that method maps the open
 * status and a status query to a DeviceStatus and raises evnt_DeviceConnected. Once connected, a
 * background thread polls status about every half second and, for fully connected devices,
 * refreshes variables and the monitor; closeDevice and DisablePolling stop it. Events from the
 * inner objects are re-raised by private handlers, and errors are stored in LastStatus but passed
 * on only outside the open sequence. Auxiliary devices opened through ConnectAuxDevice feed their
 * variables into this device's logging object, which ResetLoggingObject rebuilds under a mutex
 * whenever that set changes.
 */
#define NOT_LOG_ALL
using System;
using System.Collections.Generic;
using System.Text;
using PriviDex.ValnedorIntLib;
using System.Windows.Forms;
using System.Threading;
using OxyPlot;

namespace SolmeMex
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Wraps one converter opened through ValnedorInt. Auxiliary devices are further instances owned
    /// through auxDevices and closed together with this one.
    /// </summary>
    internal class LanbezaDevice : IDisposable
    {
        #region Enums

        /// <summary>
        /// Result of openDevice: CP_OK for every successful open, including the two update-required
        /// cases and the bootloader cases; the other three values say why no usable connection was
        /// made.
        /// </summary>
        public enum CP_STATUS_VALUES
        {
            CP_OK = 0,
            CP_COMM_ERROR,
            CP_NOT_SUPPORTED,
            CP_DEV_ERROR
        }

        /// <summary>
        /// Connection state, written by handleOpenDevice and closeDevice and starting as
        /// NOT_CONNECTED, the enum default. The properties below group it; for example
        /// UPDATE_REQUIRED_NOT_POSSIBLE counts as connected but is neither fully nor limited
        /// connected, so getStatus sends it to Default rather than to the direct library status
        /// call.
        /// </summary>
        public enum DeviceStatus
        {
            NOT_CONNECTED,
            CONNECTING,
            UPDATE_REQUIRED_POSSIBLE,
            UPDATE_REQUIRED_NOT_POSSIBLE,
            FIRMWARE,
            BOOTLOADER_V2,
            BOOTLOADER_V3,
        }

        /// <summary>
        /// Passed with evnt_DeviceConnected; closeDevice sends CP_WILLRECONNECT when a reopen
        /// follows and CP_FIRMWARE on a plain disconnect, so the value names the link type only
        /// when the connected flag is true.
        /// </summary>
        public enum CONNECTIONTYPES
        {
            CP_FIRMWARE = 1,
            CP_BOOTLOADER,
            CP_FWUPDATE_REQUIRED,
            CP_BLUPDATE_REQUIRED,
            CP_WILLRECONNECT
        }

        #endregion Enums

        #region Events

        /// <summary>
        /// All events except evnt_DebugLoggingMessage are raised with this device as sender; the
        /// debug message event keeps the inner object's sender when forwarded from Parameters or
        /// Logging.
        /// </summary>
        public event CelDeviceGenericErrorFunc evnt_Error;
        public event CelDeviceConnectedFunc evnt_DeviceConnected;
        public event CelDeviceErrorFunc evnt_DeviceError;
        public event CelDeviceUIntValueChangedFunc evnt_StateChanged;
        public event CelDeviceBoolBoolValueChangedFunc evnt_FwUpdateParamModAllowedChanged;
        public event CelDeviceIntValueChangedFunc evnt_SpeedRefChanged;
        public event CelDeviceIntValueChangedFunc evnt_ActualSpeedChanged;
        public event CelDeviceVoidFunction evnt_ParametersModified;
        public event CelDeviceVoidFunction evnt_ParameterTreeChanged;
        public event CelDeviceVoidFunction evnt_BasicControlSizeChanged;

        public event CelDeviceVoidFunction evnt_LoggingObjectReseted;
        public event CelDeviceVoidFunction evnt_AuxilaryDeviceListChanged;
        public event DebugMessageFunction evnt_DebugLoggingMessage;
        #endregion Events

        public DeviceStatus DevStatus { get; private set; }

        /// <summary>
        /// Library device index from the last openDevice; programDevice and Reconnect reopen the
        /// same number.
        /// </summary>
        public uint DeviceNr { get; private set; }

        #region Properties

        /// <summary>
        /// Filled by ValnedorInt.Open and passed to every library call and to the property objects
        /// built in handleOpenDevice, which bind to the handle current at that time.
        /// </summary>
        public IntPtr Handle { get { return hHandle; } }

        public bool ExpertMode { get; set; }

        public bool IsConnected
        {
            get
            {
                return DevStatus != DeviceStatus.NOT_CONNECTED && DevStatus != DeviceStatus.CONNECTING;
            }
        }

        public bool IsBootloader
        {
            get
            {
                return DevStatus == DeviceStatus.BOOTLOADER_V3 || DevStatus == DeviceStatus.BOOTLOADER_V2;
            }
        }

        /// <summary>
        /// Only these two states get past the bootloader-v2 and update-required branches of
        /// handleOpenDevice, so only in them are VarCollection, Monitor and Default built and
        /// refreshed by the polling thread.
        /// </summary>
        public bool FullyConnected
        {
            get
            {
                return DevStatus == DeviceStatus.BOOTLOADER_V3 || DevStatus == DeviceStatus.FIRMWARE;
            }
        }

        /// <summary>
        /// getStatus queries the library directly in these states, because handleOpenDevice opens
        /// them without building Default.
        /// </summary>
        public bool LimitedConnected
        {
            get
            {
                return DevStatus == DeviceStatus.BOOTLOADER_V2 || DevStatus == DeviceStatus.UPDATE_REQUIRED_POSSIBLE;
            }
        }

        #endregion Properties

        public VariableCollection VarCollection { get; private set; }
        public propParameters Parameters { get; private set; }
        public propDeviceInfo ConverterInfos { get; private set; }
        public propMonitor Monitor { get; private set; }
        public propLogging Logging { get; private set; }
        public propRuntime RunTime { get; private set; }
        public propError Errors { get; private set; }
        public propDefault Default { get; private set; }
        public propCompressorMap CompressorMap { get; private set; }
        public LoggingData LoggingDataObject { get; private set; }

        /// <summary>
        /// Stays "Unknown device" until an open reaches one of the getDeviceName calls; LoggingData
        /// receives it as the device name.
        /// </summary>
        string strActualDeviceName = "Unknown device";
        /// <summary>
        /// Guards LoggingDataObject between evnthndl_LoggingEvent, which writes an entry, and
        /// ResetLoggingObject, which replaces the object.
        /// </summary>
        Mutex _logDataMutex = new Mutex();

        /// <summary>
        /// Variables of auxiliary devices to log alongside this device's own logging variables;
        /// ResetLoggingObject appends them.
        /// </summary>
        private List<Variable> _auxilaryLoggingVariables = new List<Variable>();

        /// <summary>
        /// Filled by ConnectAuxDevice, emptied by closeDevice, and an entry is removed when that
        /// device reports a disconnect.
        /// </summary>
        public List<LanbezaDevice> auxDevices = new List<LanbezaDevice>();

        /// <summary>
        /// Last error code seen by evnthndl_Error; reset to CC_OK at the start of each open and
        /// read after the property objects are built to decide whether the connection holds.
        /// </summary>
        PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS LastStatus;

        #region Contruct / Destruct

        /// <summary>
        /// Logging is the only property object made here, so it exists before any open;
        /// DisablePolling with no thread only sets the quit flag.
        /// </summary>
        public LanbezaDevice()
        {
            // Set all pointers to zero
                _bOpening = false;

            Parameters = null;
            ConverterInfos = null;
            VarCollection = null;
            Monitor = null;
            Logging = null;
            RunTime = null;
            Errors = null;
            Default = null;

            Logging = new propLogging();
            Logging.evnt_DebugLoggingMessage += _propParameters_evnt_DebugLoggingMessage;
            LoggingDataObject = null;

            DisablePolling();
        }

        /// <summary>
        /// Routes through DisposeObject, which calls IDisposable.Dispose below.
        /// </summary>
        ~LanbezaDevice()
        {
            Log("Destruct LanbezaDevice");
            DisposeObject(this);
        }

        /// <summary>
        /// Closes an open device, then stops polling before disposing the objects the polling
        /// thread reads (VarCollection, Monitor, Default), then releases everything else.
        /// </summary>
        void IDisposable.Dispose()
        {
            Log("Dispose LanbezaDevice");
            // A device still open is closed first, so its handle and native callbacks go too.
            if (IsConnected)
                closeDevice(false, true);
            // Kill thread first
            DisablePolling();

            // Dispose logging
            DisposeObject(LoggingDataObject);
            LoggingDataObject = null;

            DisposeObject(Logging);
            Logging = null;

            // Dispose all objects we created
            DisposeObject(Parameters);
            Parameters = null;

            DisposeObject(ConverterInfos);
            ConverterInfos = null;

            DisposeObject(Monitor);
            Monitor = null;

            DisposeObject(RunTime);
            RunTime = null;

            DisposeObject(Errors);
            Errors = null;

            DisposeObject(Default);
            Default = null;

            DisposeObject(CompressorMap);
            CompressorMap = null;

            DisposeObject(VarCollection);
            VarCollection = null;

            // When the device was still connected, closeDevice above already closed and emptied
            // auxDevices, so this loop only reaches auxiliary devices of a device that was not
            // connected.
            foreach (var d in auxDevices)
            {
                d.closeDevice(false, true);
            }
            Log("Dispose LanbezaDevice done");
        }

        #endregion Contruct / Destruct

        #region Static Methods

        /// <summary>
        /// A failed count query returns 0, the same as no devices, so callers cannot tell the two
        /// apart.
        /// </summary>
        public static uint getDeviceCount()
        {
            uint cnt;
            var status = ValnedorInt.GetNumDevices(out cnt);

            if (status != ValnedorInt.CS_STATUS.CC_OK)
                return 0; // Emtpy list

            return cnt;
        }

        /// <summary>
        /// Reads the name into an 80-character buffer whose size is passed to the library; the two
        /// flags become true for any nonzero value.
        /// </summary>
        public static string getDeviceName(uint devNumber, out bool isCelDevice, out bool isConnected)
        {
            StringBuilder nameBuf = new StringBuilder(80);

            uint isCelDeviceInt;
            uint isConnectedInt;

            ValnedorInt.GetDeviceInfo(devNumber, nameBuf, 80u, out isCelDeviceInt, out isConnectedInt);

            isCelDevice = isCelDeviceInt != 0;
            isConnected = isConnectedInt != 0;

            return nameBuf.ToString();
        }

        public string getActualDeviceName()
        {
            return strActualDeviceName;
        }
        #endregion Static Methods

        #region Device Open and handling
        /// <summary>
        /// True while handleOpenDevice runs; evnthndl_Error still records codes in LastStatus then,
        /// but does not raise evnt_Error.
        /// </summary>
        bool _bOpening = false;
        /// <summary>
        /// Set while evnt_Error handlers run, so an error raised from inside a handler on the same
        /// thread is recorded but not raised again.
        /// </summary>
        private bool _handlingError = false;

        nint hHandle;

        /// <summary>
        /// ValnedorInt.Open runs on the caller's thread; Control.Invoke then runs handleOpenDevice
        /// on the owner form's thread and waits, so message boxes and events come from that thread
        /// and retStatus is set before it is returned. The form needs a created window handle for
        /// Invoke.
        /// </summary>
        public CP_STATUS_VALUES openDevice(uint devNumber, Form owner)
        {
            Log("Open Device");
            ValnedorInt.CS_STATUS Status = ValnedorInt.Open(devNumber, ref hHandle);
            CP_STATUS_VALUES retStatus = CP_STATUS_VALUES.CP_OK;
            // Stored even when Open fails, so a later Reconnect tries the same number again.
            DeviceNr = devNumber;
            owner.Invoke(new Action(() => handleOpenDevice(Status, out retStatus)));

            return retStatus;
        }



        /// <summary>
        /// Every return clears _bOpening. Version and support errors end NOT_CONNECTED with a
        /// message box; update-required cases build only ConverterInfos and report connected; comm
        /// and device errors fail. Otherwise GetStatus chooses between bootloader v2, which builds
        /// only ConverterInfos and starts polling, and bootloader v3 or firmware, which build the
        /// full object set.
        /// </summary>
        private void handleOpenDevice(ValnedorInt.CS_STATUS Status, out CP_STATUS_VALUES returnStatus)
        {


            _bOpening = true;
            DevStatus = DeviceStatus.CONNECTING;

            // Reset so that only errors from this open are judged further down.
            LastStatus = ValnedorInt.CS_STATUS.CC_OK;
            // The delegates are held in fields so they live as long as this object while the
            // library holds them; closeDevice unregisters them by passing null.
            logMsgCallbackDel = LoggingMessageCallbackFunction;
            errorMsgCallbackDel = ErrorMessageCallbackFunction;
            ValnedorInt.SetAsyncLoggingMessageCallback(Handle, logMsgCallbackDel, IntPtr.Zero);
            ValnedorInt.SetAsyncErrorCallback(Handle, errorMsgCallbackDel, IntPtr.Zero);
            bool isCelDevice, isConnected;

            if (Status == ValnedorInt.CS_STATUS.CC_ERR_DLLVERSION)
            { // Dll too old
                Log("Firmware requires newer DLL");
                MessageBox.Show("This firmware requires a newer DLL version.");
                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_NOT_SUPPORTED;
                return;
            }

            if (Status == ValnedorInt.CS_STATUS.CC_ERR_PILOTVERSION)
            { // Pilot too old
                Log("Firmware requires newer Pilot");
                MessageBox.Show("This firmware requires a newer SolmeMex.");
                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_NOT_SUPPORTED;
                return;
            }

            if (Status == ValnedorInt.CS_STATUS.CC_ERR_DEVICE_NOTSUPPORTED)
            { // Device not supported
                Log("Converter not supported");
                MessageBox.Show("This converter is not supported anymore. Please contact support.", "Not supported",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_NOT_SUPPORTED;
                return;
            }

            if (Status == ValnedorInt.CS_STATUS.CC_ERR_BLUPDATE_REQUIRED)
            { // Fw not supported - bootload update required
                Log("Bootload update required");
                MessageBox.Show("This firmware is not supported anymore. Please contact support for a bootloader update.", "Not supported",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Get name and device info while we still can
                strActualDeviceName = getDeviceName(DeviceNr, out isCelDevice, out isConnected);

                // Any ConverterInfos from an earlier connection is disposed before a new one is
                // bound to the current handle.
                DisposeObject(ConverterInfos);
                ConverterInfos = new propDeviceInfo(Handle);
                ConverterInfos.evnt_Error += evnthndl_Error;

                // Counts as connected but neither fully nor limited connected; no polling is
                // started in this branch.
                DevStatus = DeviceStatus.UPDATE_REQUIRED_NOT_POSSIBLE;

                evnt_DeviceConnected?.Invoke(this, true, CONNECTIONTYPES.CP_BLUPDATE_REQUIRED);

                _bOpening = false;
                returnStatus = CP_STATUS_VALUES.CP_OK;
                return;
            }

            if (Status == ValnedorInt.CS_STATUS.CC_ERR_FWUPDATE_REQUIRED)
            { // Fw not supported - firmware update required
                Log("Firmware update required");
                MessageBox.Show("This firmware is not supported anymore. Please contact support for a firmware update.", "Not supported",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Get name and device info while we still can
                strActualDeviceName = getDeviceName(DeviceNr, out isConnected, out isCelDevice); // Reversed since we are in bootload mode

                DisposeObject(ConverterInfos);
                ConverterInfos = new propDeviceInfo(Handle);
                ConverterInfos.evnt_Error += evnthndl_Error;

                // Counts as LimitedConnected; no polling is started in this branch.
                DevStatus = DeviceStatus.UPDATE_REQUIRED_POSSIBLE;

                evnt_DeviceConnected?.Invoke(this, true, CONNECTIONTYPES.CP_FWUPDATE_REQUIRED);

                _bOpening = false;

                returnStatus = CP_STATUS_VALUES.CP_OK;
                return;
            }

            // Comm errors fail without a message box and return CP_COMM_ERROR to the caller.
            if (ValnedorInt.CS_COMMERROR(Status))
            { // Comm error
                Log("Comm error: " + Status.ToString());
                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_COMM_ERROR;
                return;
            }

            if (ValnedorInt.CS_DEVERROR(Status))
            { // Device error
                Log("Dev error");
                MessageBox.Show("Internal error: " + Status.ToString(), "Internal error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_DEV_ERROR;
                return;
            }

            // Get name and device info while we still can
            strActualDeviceName = getDeviceName(DeviceNr, out isCelDevice, out isConnected);

            ValnedorInt.DSP_STATUS_t DSPStatus;
            ValnedorInt.CS_Error ErrorCodes;
            ValnedorInt.FW_CONDITION_FLAGS_t FW_Flags;
            uint inverterState;

            // More complicated - get inverter state and see of bootload is needed
            Status = ValnedorInt.GetStatus(Handle, out inverterState, out DSPStatus, out ErrorCodes, out FW_Flags);

            // Only comm errors end the open here; since _bOpening is true, evnthndl_Error just
            // stores the code.
            if(ValnedorInt.CS_COMMERROR(Status))
            {
                Log("Could not get status");

                evnthndl_Error(this, Status);

                _bOpening = false;
                DevStatus = DeviceStatus.NOT_CONNECTED;
                returnStatus = CP_STATUS_VALUES.CP_COMM_ERROR;
                return;
            }


            // Constructed here becasue we need to know if it's a firmware or bootloader to be able
            // to create the property object. Must be called after establish connection using 'mmGetStatus'.
            DisposeObject(ConverterInfos);
            ConverterInfos = new propDeviceInfo(Handle);
            ConverterInfos.evnt_Error += evnthndl_Error;

            // Example: DSPStatus not firmware and bootloader major version 2 gives BOOTLOADER_V2
            // here; major version 3 falls through to BOOTLOADER_V3 and gets the full object set.
            if (DSPStatus != ValnedorInt.DSP_STATUS_t.DSP_STAT_FIRMWARE && (ConverterInfos.BLVersionDigits.MajMaj < 3))
            {
                DevStatus = DeviceStatus.BOOTLOADER_V2;

                Log("Is bootloader");
                // Polling starts in a LimitedConnected state, so its getStatus goes to the library
                // directly.
                evnt_DeviceConnected.Invoke(this, true, CONNECTIONTYPES.CP_BOOTLOADER);

                _bOpening = false;
                EnablePolling();

                returnStatus = CP_STATUS_VALUES.CP_OK;
                return;
            }


            if(DSPStatus != ValnedorInt.DSP_STATUS_t.DSP_STAT_FIRMWARE)
            {
                DevStatus = DeviceStatus.BOOTLOADER_V3;
            }
            else
            {
                DevStatus = DeviceStatus.FIRMWARE;
            }

            Log("Connected");
            // Writes an empty line, a 50-dash line and "Connected" to the debug log as a visible
            // separator.
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage(""));
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage("".PadRight(50, '-')));
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage("Connected"));

            // Each object is disposed before it is replaced. VarCollection comes first because
            // Parameters, Monitor, CompressorMap, LoggingData and Default are built from it or
            // from its variable lists.
            DisposeObject(VarCollection);
            VarCollection = new VariableCollection(this);
            VarCollection.evnt_Error += evnthndl_Error;
            VarCollection.evnt_Logging += evnthndl_LoggingEvent;

            DisposeObject(Parameters);

            Parameters = new propParameters(this);
            Parameters.evnt_Error += evnthndl_Error;
            Parameters.evnt_ParametersModified += evnthndl_ParametersModified;
            Parameters.evnt_ParameterTreeChanged += evnthdnl_ParameterTreeChanged;
            Parameters.evnt_DebugLoggingMessage += _propParameters_evnt_DebugLoggingMessage;

            DisposeObject(Monitor);

            Monitor = new propMonitor(VarCollection);

            DisposeObject(CompressorMap);
            CompressorMap = new propCompressorMap(VarCollection);

            // Have to create this for default and expert page
            DisposeObject(LoggingDataObject);
            // Holds only this device's logging variables at first; auxiliary variables join
            // through ResetLoggingObject.
            LoggingDataObject = new LoggingData(VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_LOGGING), getActualDeviceName());

            // Logging is null on auxiliary devices (ConnectAuxDevice sets it so), hence the null
            // check.
            Logging?.setInverter(this);

            DisposeObject(RunTime);
            RunTime = new propRuntime(Handle);
            RunTime.evnt_Error += evnthndl_Error;

            DisposeObject(Errors);
            Errors = new propError(Handle);
            Errors.evnt_Error += evnthndl_Error;

            // Remove event on Default and Expert properties and recreate it before.
            // We do this because they are also recreated when the connection is lost and
            // made again. So we avoid creating a new object for each time we reconnect.

            if (Default != null)
            {
                // Handlers are removed from the old Default before it is disposed, so it no longer
                // holds references to this device's handlers.
                Default.evnt_DeviceError -= evnthndl_DeviceError;
                Default.evnt_SpeedrefChanged -= evnthndl_SpeedReferenceChanged;
                Default.evnt_ActualSpeedChanged -= evnthndl_ActualSpeedChanged;
                Default.evnt_FWUpdateParamModAllowedChanged -= evnthndl_fwupdateParamModAllowed_changed;
                Default.evnt_Error -= evnthndl_Error;
                Default.evnt_StatusChanged -= evnthndl_StatusChanged;
                Default.evnt_BasicControlSizeChanged -= evnthndl_BasicControlSizeChanged;
            }

            DisposeObject(Default);

            Default = new propDefault(Handle, this, VarCollection);

            Default.evnt_SpeedrefChanged += evnthndl_SpeedReferenceChanged;
            Default.evnt_ActualSpeedChanged += evnthndl_ActualSpeedChanged;
            Default.evnt_FWUpdateParamModAllowedChanged += evnthndl_fwupdateParamModAllowed_changed;
            Default.evnt_DeviceError += evnthndl_DeviceError;
            Default.evnt_StatusChanged += evnthndl_StatusChanged;
            Default.evnt_Error += evnthndl_Error;
            Default.evnt_BasicControlSizeChanged += evnthndl_BasicControlSizeChanged;

            // A comm error recorded while the objects were built ends the open, except
            // CC_ERR_MSGFORMAT, which is let through; CC_OK or any non-comm code continues.
            if (LastStatus == ValnedorInt.CS_STATUS.CC_ERR_MSGFORMAT || !ValnedorInt.CS_COMMERROR(LastStatus))
            {
                evnt_DeviceConnected.Invoke(this, true, CONNECTIONTYPES.CP_FIRMWARE);

                // Runs while _bOpening is still true, so its errors only land in LastStatus and
                // are raised just below, once.
                Default.getStatus();

                _bOpening = false;

                if (LastStatus != ValnedorInt.CS_STATUS.CC_OK)
                    evnthndl_Error(this, LastStatus);

                // DevStatus was set to a full state above; it is not so here only after a
                // closeDevice from an event handler during the open, and the result is then
                // CP_COMM_ERROR.
                if (FullyConnected)
                {
                    VarCollection.EnableLogging();
                    EnablePolling();
                    returnStatus = CP_STATUS_VALUES.CP_OK;
                }
                else
                {
                    returnStatus = CP_STATUS_VALUES.CP_COMM_ERROR;
                }
                return;
            }

            _bOpening = false;
            // Raises the disconnect event with CP_WILLRECONNECT.
            closeDevice(true, false);
            returnStatus = CP_STATUS_VALUES.CP_COMM_ERROR;

            return;
        }

        private void _propParameters_evnt_DebugLoggingMessage(object sender, DebugMessage DbgMsg)
        {
            evnt_DebugLoggingMessage?.Invoke(sender, DbgMsg);
        }

        /// <summary>
        /// Stops logging and the native callbacks, then polling, flushes the log, and only then
        /// closes auxiliary devices and the handle. Auxiliary devices close with their event
        /// suppressed, so evnthndl_AuxDeviceConnected does not change auxDevices during the
        /// foreach.
        /// </summary>
        public void closeDevice(bool willReconnect, bool suppress_disconnect_event)
        {
            VarCollection?.DisableLogging();

            ValnedorInt.SetAsyncLoggingMessageCallback(Handle, null, IntPtr.Zero);
            ValnedorInt.SetAsyncErrorCallback(Handle, null, IntPtr.Zero);

            DisablePolling();

            LoggingDataObject?.WriteRemainingData();

            foreach(var d in auxDevices)
            {
                d.closeDevice(false, true);
            }
            auxDevices.Clear();
            _auxilaryLoggingVariables.Clear();

            try
            {
                // Any exception from Close is dropped, so the state is still reset and the event
                // still raised.
                ValnedorInt.Close(Handle);
            }
            catch { }

            DevStatus = DeviceStatus.NOT_CONNECTED;

            if (!suppress_disconnect_event)
                evnt_DeviceConnected.Invoke(this, false, willReconnect ? CONNECTIONTYPES.CP_WILLRECONNECT : CONNECTIONTYPES.CP_FIRMWARE);
        }

        #endregion Device Open

        #region Periodic Update
        /// <summary>
        /// Read and written with Interlocked across threads: 0 keeps PeriodicUpdateFunction
        /// running, 1 makes it end.
        /// </summary>
        long periodicUpdateThreadQuit;
        Thread periodicUpdateThread = null;


        /// <summary>
        /// Does nothing while a thread reference is held, so a second call does not start a second
        /// thread.
        /// </summary>
        public void EnablePolling()
        {
            if (periodicUpdateThread == null)
            {
                periodicUpdateThreadQuit = 0;

                // Create the thread to attach to.
                periodicUpdateThread = new Thread(PeriodicUpdateFunction);
                // A background thread: one still waiting on a GUI call of a closed window does not
                // keep the program alive.
                periodicUpdateThread.IsBackground = true;

                // Start the thread.
                periodicUpdateThread.Start();
            }
        }

        /// <summary>
        /// Waits at most 1000 ms for the thread to end, then drops the reference either way.
        /// </summary>
        public void DisablePolling()
        {
            // Inform the thread to kill its self
            Interlocked.Exchange(ref periodicUpdateThreadQuit, 1);

            // We wait
            if (periodicUpdateThread != null)
            {
                periodicUpdateThread.Join(1000);
                periodicUpdateThread = null;
            }
        }

        /// <summary>
        /// Called from the polling thread; the library is queried directly only in limited states,
        /// else through Default if it exists.
        /// </summary>
        private void getStatus()
        {

            if (LimitedConnected)
            {
                var status = PriviDex.ValnedorIntLib.ValnedorInt.GetStatus(Handle, out _, out _, out _, out _);

                if (status != ValnedorInt.CS_STATUS.CC_OK)
                {
                    evnthndl_Error(this, status);
                }
            }
            else
            {
                Default?.getStatus();
            }
        }

        #endregion Periodic Update

        #region Function Methods

        /// <summary>
        /// Stops polling and logging, runs UpdateFirmware, then always closes and reopens, whatever
        /// the update result. The update status is returned first; a failed reopen after a good
        /// update gives CC_ERR_UNKNOWN.
        /// </summary>
        public PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS programDevice(string cfwFile, Form owner)
        {
            DisablePolling();

            VarCollection?.DisableLogging();

            StringBuilder strn = new StringBuilder(cfwFile);
            PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS Status = PriviDex.ValnedorIntLib.ValnedorInt.UpdateFirmware(Handle, strn);
            closeDevice(true, false);
            var retst = openDevice(DeviceNr, owner);

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                return Status;

            if (retst != CP_STATUS_VALUES.CP_OK)
                return PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_ERR_UNKNOWN;

            return PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK;
        }

        /// <summary>
        /// Closes with the disconnect event suppressed; only a failed reopen raises it, through the
        /// second closeDevice with CP_WILLRECONNECT.
        /// </summary>
        public void Reconnect(Form owner)
        {
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage("Reconnecting"));
            VarCollection?.DisableLogging();
            DisablePolling();
            closeDevice(true, true);

            if (openDevice(DeviceNr, owner) != CP_STATUS_VALUES.CP_OK)
            {
                closeDevice(true, false);
            }
        }

        public void Restart()
        {
            // An error goes through evnthndl_Error; DevStatus is not changed here.
            ValnedorInt.CS_STATUS Status = ValnedorInt.RestartFirmware(Handle);
            if (Status != ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);
        }

        /// <summary>
        /// Library text arrives as a StringBuilder and is passed on as a Debug message with source
        /// "Converter"; the error callback below does the same as an Error message.
        /// </summary>
        void LoggingMessageCallbackFunction(IntPtr arg, StringBuilder Message)
        {
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage(DebugMessage.DebugMessageType.Debug, "Converter", Message.ToString()));
        }

        void ErrorMessageCallbackFunction(IntPtr arg, StringBuilder Message)
        {
            evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage(DebugMessage.DebugMessageType.Error, "Converter", Message.ToString()));
        }

        ValnedorInt.MessageCallback logMsgCallbackDel;
        ValnedorInt.MessageCallback errorMsgCallbackDel;

        /// <summary>
        /// Without a connection it returns CC_ERR_INVALIDSTATE and an empty union, with no library
        /// call. A one-word read is widened into ULInteger, so a stored 0xFFFF reads as 65535.
        /// </summary>
        private PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS readFromAddress(ushort devId, uint Addr, out PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value, bool oneWord)
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS Status;

            if (IsConnected == false)
            {
                value = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
                return PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_ERR_INVALIDSTATE;
            }

            if (oneWord)
            {
                ushort[] tempVal = new ushort[1];
                Status = PriviDex.ValnedorIntLib.ValnedorInt.ReadUInteger(Handle, devId, tempVal, 1, Addr);
                value = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
                value.ULInteger = (uint)tempVal[0];
            }
            else
            {
                uint[] tempVal = new uint[1];
                Status = PriviDex.ValnedorIntLib.ValnedorInt.ReadULInteger(Handle, devId, tempVal, 1, Addr);
                value = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
                value.ULInteger = tempVal[0];
            }

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);

            return Status;
        }

        /// <summary>
        /// The count is the array length and the library fills the caller's array in place. Unlike
        /// readFromAddress, these overloads do not check IsConnected.
        /// </summary>
        public PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS readWordfromAddress(uint devId, uint address, ref ushort[] value)
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS Status =
                PriviDex.ValnedorIntLib.ValnedorInt.ReadUInteger(Handle, devId, value, (uint)value.Length, address);

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);
            
            return Status;
        }

        public PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS readWordfromAddress(uint devId, uint address, ref uint[] value)
        {
            var Status = PriviDex.ValnedorIntLib.ValnedorInt.ReadULInteger(Handle, devId, value, (uint)value.Length, address);

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);

            return Status;
        }

        public PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS readWordfromAddress(uint devId, uint address, ref float[] value)
        {
            var Status = PriviDex.ValnedorIntLib.ValnedorInt.ReadFloat(Handle, devId, value, (uint)value.Length, address);

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);

            return Status;
        }

        /// --------------------------------------------------------------
        /// <summary>
        /// Write a variable to the device.
        /// </summary>
        /// --------------------------------------------------------------
        public PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS writeToAddress(uint devId, uint Addr, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value, bool oneWord)
        {
            // Like readFromAddress, no library call is made without a connection.
            if (IsConnected == false)
                return PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_ERR_INVALIDSTATE;

            PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS Status;

            // A one-word write keeps only the low 16 bits: ULInteger 0x12345 is written as 0x2345.
            if (oneWord)
            {
                ushort[] tempVal = new ushort[1];
                tempVal[0] = (ushort)value.ULInteger;
                Status = PriviDex.ValnedorIntLib.ValnedorInt.WriteUInteger(Handle, devId, tempVal, 1, Addr);
            }
            else
            {
                uint[] tempVal = new uint[1];
                tempVal[0] = value.ULInteger;
                Status = PriviDex.ValnedorIntLib.ValnedorInt.WriteULInteger(Handle, devId, tempVal, 1, Addr);
            };

            if (Status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
                evnthndl_Error(this, Status);
            
            return Status;
        }

        /// <summary>
        /// The loop sleeps 20 ms per pass and works once 500 ms have passed since the last update;
        /// lastWTime starts at MinValue, so the first pass updates at once, and later updates come
        /// about every 500 to 520 ms. FullyConnected is checked each time, so VarCollection and
        /// Monitor are used only when built.
        /// </summary>
        private void PeriodicUpdateFunction()
        {
            DateTime nWTime = DateTime.MinValue;
            DateTime lastWTime = DateTime.MinValue;

            while(Interlocked.Read(ref periodicUpdateThreadQuit) == 0)
            {
                nWTime = DateTime.Now;

                if ((nWTime - lastWTime).TotalMilliseconds >= 500.0)
                {
                    lastWTime = nWTime;

                    getStatus();

                    if (FullyConnected)
                    {
                        VarCollection.PeriodicUpdate();
                        Monitor.ManualUpdate();
                    }
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// An unknown id gives 0.0; a variable flagged for monitor or logging returns its cached
        /// value, any other its FltValue.
        /// </summary>
        public double VariableValueByID(uint id)
        {
            Variable var = VarCollection.TryItemById(id);

            if (var == null)
                return 0.0;

            if((var.Flags & (ValnedorInt.VL_FLAGS.VL_FLG_MONITOR |  ValnedorInt.VL_FLAGS.VL_FLG_LOGGING)) != 0)
            {
                return var.CacheFltValue;
            }

            return var.FltValue;
        }


        #endregion Function Methods

        #region Method Invoked by Properties

        /// <summary>
        /// Sets LastStatus back to CC_OK, the same reset handleOpenDevice does at the start of an
        /// open.
        /// </summary>
        private void ClearLastError()
        {
            LastStatus = PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK;
        }




        //
        //
        // Event Handlers
        //
        //

        #region Event Handlers
        bool isFirstError = true;

        /// <summary>
        /// Always records the code; evnt_Error is raised only outside an open, while connected and
        /// when no handler is already running.
        /// </summary>
        private void evnthndl_Error(object sender, PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS ErrCode)
        {
            LastStatus = ErrCode;
            

            if (!_bOpening && IsConnected && !_handlingError)
            {
                _handlingError = true;
                evnt_Error?.Invoke(this, ErrCode);
                _handlingError = false;
            }
        }

        private void evnthndl_ParametersModified(object sender, EventArgs e)
        {
            evnt_ParametersModified?.Invoke(this, e);
        }

        private void evnthdnl_ParameterTreeChanged(object sender, EventArgs e)
        {
            evnt_ParameterTreeChanged?.Invoke(this, e);
        }

        private void evnthndl_BasicControlSizeChanged(object sender, EventArgs e)
        {
            evnt_BasicControlSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The mutex keeps ResetLoggingObject from swapping LoggingDataObject while an entry is
        /// written.
        /// </summary>
        private void evnthndl_LoggingEvent(object sender, EventArgs e)
        {
            _logDataMutex.WaitOne();
            LoggingDataObject.Log();
            _logDataMutex.ReleaseMutex();
        }

        private void evnthndl_fwupdateParamModAllowed_changed(object sender, bool fwUpdateAllowed, bool FwParamModAllowed)
        {
            evnt_FwUpdateParamModAllowedChanged?.Invoke(this, fwUpdateAllowed, FwParamModAllowed);
        }

        private void evnthndl_SpeedReferenceChanged(object sender, int val)
        {
            evnt_SpeedRefChanged?.Invoke(this, val);
        }

        private void evnthndl_ActualSpeedChanged(object sender, int val)
        {
            evnt_ActualSpeedChanged?.Invoke(this, val);
        }

        private void evnthndl_DeviceError(object sender, CError errorItem)
        {
            evnt_DeviceError?.Invoke(this, errorItem);
        }

        private void evnthndl_StatusChanged(object sender, uint state)
        {
            evnt_StateChanged?.Invoke(this, state);
        }
        #endregion Event Handlers

        /// <summary>
        /// Rebuilds the logging object from this device's logging variables plus the auxiliary
        /// ones, under the mutex; the event is raised after the mutex is released.
        /// </summary>
        public void ResetLoggingObject()
        {
            _logDataMutex.WaitOne();
            List<Variable> loggingVariables = VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_LOGGING);
            foreach(var va in _auxilaryLoggingVariables)
            {
                loggingVariables.Add(va);
            }

            // The old log is closed first, so its file holds all of it for a later look.
            DisposeObject(LoggingDataObject);
            LoggingDataObject = new LoggingData(loggingVariables, getActualDeviceName());
            _logDataMutex.ReleaseMutex();

            evnt_LoggingObjectReseted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Needs VarCollection, which only a full open creates.
        /// </summary>
        public void addExpertVariable(DebugVariable var)
        {
           VarCollection.AddExpertVariable(var);
        }

        #endregion Event Handlers

        #region Privat Methods

        /// <summary>
        /// Processes numOfBytes bytes, which must not exceed the buffer length, shifting left eight
        /// times per byte and masking to 16 bits. Example: one byte 0x01 gives 0x0100, seven shifts
        /// reach 0x8000, and the eighth step gives 0x1A001 masked to 0xA001.
        /// </summary>
        private uint calcCRC(byte[] PageBuffer, uint numOfBytes)
        {
            uint crc = 0;

            for (uint i = 0; i < numOfBytes; i++)
            {
                crc ^= ((uint)PageBuffer[i] << 8);

                for (uint j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (crc << 1) ^ 0xa001;
                    else
                        crc <<= 1;

                    crc &= 0xffff;
                }
            }

            return crc;
        }

        #endregion Privat Methods

        #region Debug

        /// <summary>
        /// Null and objects that are not IDisposable are ignored; after Dispose, finalization of
        /// the object is suppressed.
        /// </summary>
        public static void DisposeObject(object obj)
        {
            if (obj != null)
            {
                if (obj is IDisposable)
                {
                    ((IDisposable)obj).Dispose();
                    GC.SuppressFinalize(obj);
                }
            }
        }

        public static void Log(string msg)
        {
        }


        #endregion Debug

        #region Aux Devices


        /// <summary>
        /// Opens a new instance on the given number and keeps it in auxDevices only when the open
        /// returns CP_OK; otherwise it returns null.
        /// </summary>
        public LanbezaDevice ConnectAuxDevice(uint Nr, Form owner)
        {
            LanbezaDevice dev = new LanbezaDevice();
            // An auxiliary device has no logging view of its own: its variables are logged
            // through this device (AddAuxilaryLoggingVariable).
            dev.Logging = null;
            // Subscribed before the open, which raises the connect event.
            dev.evnt_DeviceConnected += evnthndl_AuxDeviceConnected;

            // The connect event handler is already in place, so its later disconnect removes it
            // from this device.
            var status = dev.openDevice(Nr, owner);

            if(status == CP_STATUS_VALUES.CP_OK)
            {
                auxDevices.Add(dev);
                // The error handler is attached only after a good open, since errors are not
                // raised during the open anyway.
                dev.evnt_Error += evnthndl_AuxError;

                evnt_AuxilaryDeviceListChanged.Invoke(this, EventArgs.Empty);
                
            }
            else
            {
                dev = null;
            }

            return dev;
        }

        public void AddAuxilaryLoggingVariable(Variable var)
        {
            // No variable (null), duplicates and variables of this device itself are ignored. The logging object is
            // rebuilt in every case.
            if (var != null && !_auxilaryLoggingVariables.Contains(var) && var.CelDevice != this)
            {
                var.FullName = true;
                _auxilaryLoggingVariables.Add(var);
                // Lets the variable remove itself from the log through
                // RemoveAuxilaryLoggingVariable.
                var.evnt_Destructing += RemoveAuxilaryLoggingVariable;
            }
            ResetLoggingObject();
        }
        /// <summary>
        /// A sender that is not a tracked Variable changes nothing and does not rebuild the log.
        /// </summary>
        public void RemoveAuxilaryLoggingVariable(object sender, EventArgs e)
        {
            Variable var = sender as Variable;

            if(_auxilaryLoggingVariables.Contains(var))
            {
                _auxilaryLoggingVariables.Remove(var);
                var.evnt_Destructing -= RemoveAuxilaryLoggingVariable;
                ResetLoggingObject();
            }
        }

        /// <summary>
        /// Only disconnects are handled: the device and its variables are dropped, and the log is
        /// rebuilt without them.
        /// </summary>
        private void evnthndl_AuxDeviceConnected(LanbezaDevice celDev, bool Connected, CONNECTIONTYPES Type)
        {
            if (!Connected)
            {
                auxDevices.Remove(celDev);

                // Runs backwards so RemoveAt does not shift indices that are still to be checked.
                for (int i = _auxilaryLoggingVariables.Count - 1; i >= 0; i--)
                {
                    if (_auxilaryLoggingVariables[i].CelDevice == celDev)
                    {
                        _auxilaryLoggingVariables.RemoveAt(i);
                    }
                }

                ResetLoggingObject();

                evnt_AuxilaryDeviceListChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// isFirstError is cleared while one error is handled, including the modal message box, so
        /// further auxiliary errors in that time are dropped.
        /// </summary>
        private void evnthndl_AuxError(LanbezaDevice celDev, ValnedorInt.CS_STATUS errorCode)
        {

            bool _criticalError = false;

            string messageString = "";
            string messageHeader = "";
            int messageboxType = 0; // 0 = none, 1 = error, 2 = warning

            if (isFirstError)
            {
                isFirstError = false;

                if (ValnedorInt.CS_COMMERROR(errorCode))
                { // Comm error 
                    // A comm error on an auxiliary device is shown and closes it only while this
                    // main device is connected.
                    if (IsConnected == true)
                    {
                        messageString = "A communication failure with an auxilary device occured. Please, check the power supply and USB connection.";
                        messageHeader = "Auxilary device - Communication error";
                        messageboxType = 2; // Warning
                        _criticalError = true;
                    }
                }
                else if (ValnedorInt.CS_APPERROR(errorCode))
                {
                    // The enum's numeric value is shown as four hex digits, e.g. a value of 0x12
                    // shows as "(0x0012)".
                    messageString = "Unknown application error! " + string.Format("(0x{0:X4})", errorCode);
                    messageHeader = "Auxilary device - General error";
                    messageboxType = 1; // Error
                    _criticalError = true;
                }
                else
                {
                    messageString = "Unknown error! " + string.Format("(0x{0:X4})", errorCode);
                    messageHeader = "Auxilary device - General error";
                    messageboxType = 1; // Error
                    _criticalError = true;
                }

                if(_criticalError)
                {
                    // Closing with the event not suppressed raises the disconnect, which
                    // evnthndl_AuxDeviceConnected uses to drop the device and its variables.
                    celDev.closeDevice(false, false);
                }

                if (messageboxType != 0)
                    MessageBox.Show(messageString, messageHeader, MessageBoxButtons.OK, messageboxType == 1 ? MessageBoxIcon.Error : MessageBoxIcon.Warning);

                // Set back only at the end, so the next auxiliary error is handled again.
                isFirstError = true;
            }
        }

        #endregion Aux Devices
    }

}
