using PriviDex.ValnedorIntLib;


namespace SolmeMex
{
    partial class FlashLogging
    {
        private LanbezaDevice _dev;

        /// <summary>
        /// A list of the variables that are submitted to the log
        /// </summary>
        List<Variable>? _loggingVariables = null;

        /// <summary>
        /// A list of all logging datasets in the flash
        /// </summary>
        public readonly List<FlashLoggingData> LoggingSets = new List<FlashLoggingData>();

        /// <summary>
        /// Has flash logging status already been evaluated
        /// </summary>
        private bool _statusRead = false;

        /// <summary>
        /// Are flash logging methods supported by this F/W
        /// </summary>
        private bool _supported = false;

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="dev">A reference to the device with flash logging</param>
        public FlashLogging(LanbezaDevice dev)
        {
            _dev = dev;
        }

        /// <summary>
        /// Firmware supports Flash logging
        /// </summary>
        public bool IsLoggingSupported
        {
            get
            {
                // UpdateStatus is called only until the first status read. After that the cached
                // _supported value is returned without talking to the device.
                if (!_statusRead)
                { //Read status for as long it hasn't been evaluated yet
                    UpdateStatus();
                }
                return _supported;
            }
        }

        /// <summary>
        /// Get state of the flash logging state machine
        /// </summary>
        public ValnedorInt.LOGGING_STATUS_t LoggingState { get; private set; } = ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED;

        /// <summary>
        /// Is the flash logging busy at the moment
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Busy if one of the operations logging, erasing, reading or corrupted that needs repairs are active
                return LoggingState != ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED && LoggingState != ValnedorInt.LOGGING_STATUS_t.CS_LOGGING_CORRUPTED || IsReading;
            }
        }

        /// <summary>
        /// Is flash storage at the moment erasing
        /// </summary>
        public bool IsErasing
        {
            get
            {
                return LoggingState == ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_ERASING;
            }
        }

        /// <summary>
        /// Is flash memory content being read
        /// </summary>
        public bool IsReading
        {
            get
            {
                // Reading is tracked per dataset, so the flash counts as being read while any
                // single set is in the Reading state.
                foreach (FlashLoggingData loggingData in LoggingSets)
                {
                    if (loggingData.Status == FlashLoggingData.LoggingSetStatus.Reading)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Start logging to the flash storage
        /// </summary>
        public void Start()
        {
            if (_dev != null)
            {
                // Passing 1 asks the device to start logging. The state only moves to preparing
                // when the call succeeds, and the next UpdateStatus replaces it with the real
                // device state.
                if (ValnedorInt.CS_SUCCESS(ValnedorInt.StartStopFlashLogging(_dev.Handle, 1)))
                {
                    LoggingState = ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_PREPARING; // switch to preparing state. Next update will modify
                }
            }
        }

        /// <summary>
        /// Stop logging to the flash storage
        /// </summary>
        public void Stop()
        {
            if (_dev != null)
            {
                // Passing 0 asks the device to stop. Stop uses the same preparing placeholder as
                // Start, so IsBusy reports true until the next status poll.
                if (ValnedorInt.CS_SUCCESS(ValnedorInt.StartStopFlashLogging(_dev.Handle, 0)))
                {
                    LoggingState = ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_PREPARING; // switch to preparing state. Next update will modify
                }
            }
        }

        public List<Variable> LoggingVariables
        {
            get
            {
                // Loaded once, on first access. Later changes to the device variable collection
                // are not picked up by this cached list.
                if (_loggingVariables == null)
                {
                    // This is the same flag-filtered collection that FlashLoggingData passes to
                    // its base class. Its column order decides how values are placed in the
                    // buffer.
                    _loggingVariables = _dev.VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_SD_LOGGING);
                }
                return _loggingVariables;
            }
        }


    }
}
