using PriviDex.ValnedorIntLib;

namespace SolmeMex
{
    internal class FlashLoggingData : ILoggingData
    {
        public ValnedorInt.CS_LoggingSetInfo setInfo;
        private bool abort = false;
        private LanbezaDevice _dev;

        public uint Id { get { return setInfo.DatasetId; } }
        public uint TimeStamp_s { get { return setInfo.TimeStamp_s; } }
        public uint LengthInBytes { get { return setInfo.LengthInBytes; } }
        public uint FirmwareNr { get { return setInfo.FirmwareNr; } }

        public ValnedorInt.version_t FwVersion { get { return setInfo.FwVersion; } }

        /// <summary>
        /// Any value above 100 forces the first callback to report, through the
        /// _lastReportedProgress &gt; 100 condition below.
        /// </summary>
        private uint _lastReportedProgress = 0xFFFF;
        private DateTime _lastProgressReport = DateTime.MinValue;

        private ValnedorInt.ReadFlashLoggingsetCallback rflc;
        /// <summary>
        /// This maps a position in the callback's varIds to a column in _LoggingVars. It assumes
        /// the id order stays the same between callbacks and across reads of this set.
        /// </summary>
        private Dictionary<int, int> index_for_id = new Dictionary<int, int>();


        public FlashLoggingData(LanbezaDevice celDev) : base(celDev.VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_SD_LOGGING), celDev.getActualDeviceName() + ":FLASH:")
        {
            // The delegate is kept in a field so the garbage collector does not collect it while
            // native code still holds the callback.
            rflc = FlashDataRead;
            _dev = celDev;
        }

        /// <summary>
        /// The status of this logging dataset
        /// </summary>
        public LoggingSetStatus Status { get; private set; }

        public enum LoggingSetStatus
        {
            Idle,
            Reading,
            Loaded,
            Error
        }

        public string Description
        {
            get
            {
                return string.Format("Flash logging data set {0}", this.Id);
            }
        }

        public event FlashLogging.DatasetReportEventHandler ProgressReport;

        /// <summary>
        /// Start flash reading process
        /// </summary>
        /// <returns>True on success</returns>
        public bool StartReading()
        {
            // Already loaded sets are not read again: for them StartReading only reports the end
            // and returns true.
            if (this.Status != LoggingSetStatus.Loaded)
            {
                cur_ramBuffer_ptr = 0;
                _oldest_ramBuffer_ts = -1;
                _newest_ramBuffer_ts = -1;
                // This is the starting value for the running interval average that FlashDataRead
                // updates.
                this._logInterval_s = 0.001;
                this.abort = false;
                this.Status = LoggingSetStatus.Reading;
                ValnedorInt.CS_STATUS result = ValnedorInt.ReadFlashLoggingSet(_dev.Handle, this.setInfo.DatasetId, rflc, IntPtr.Zero);
                if (ValnedorInt.CS_SUCCESS(result) != true)
                {
                    this.Status = LoggingSetStatus.Error;
                    return false;
                }
            }
            else
            {
                // No callback reports a loaded set, and a read-all goes on with the next set only
                // at the end of this one.
                this.ProgressReport?.Invoke(this, false, false, "Reading", 100);
            }
            return true;
        }

        /// <summary>
        /// Abort reading this dataset
        /// </summary>
        public void Abort()
        {
            this.abort = true;
        }

        private bool FlashDataRead(nint arg, uint loggingsetId, ValnedorInt.OPERATION_STATUS_t status, uint progress, uint varCount, uint[] varIds, uint nr_of_timestamps, double[] TimeStamps_ms, uint nr_of_values, ValnedorInt.CS_TypeUnion[] values)
        {
            // The buffer mutex is held for the whole batch, so other users of the RAM buffer never
            // see a half-written row.
            _ramBufferGate.WaitOne();
            try
            {
                for (int ts_idx = 0; ts_idx < nr_of_timestamps; ts_idx++)
                { //Save all values belonging to one or more timestamps
                    double ts_s = TimeStamps_ms[ts_idx] * 0.001;
                    if (ts_idx > 0)
                    { //This function assumes equidistant sequential values starting with a arbitrary timestamp. So don't use the first timestamp to update the average
                        double interval = (TimeStamps_ms[ts_idx] - TimeStamps_ms[ts_idx - 1]);
                        // This is an exponential moving average weighted 0.9 old and 0.1 new. For
                        // example, 0.001 s followed by a 10 ms gap gives 0.0009 + 0.001 = 0.0019 s.
                        _logInterval_s = _logInterval_s * 0.9 + 0.1 * interval * 0.001;
                    }
                    _newest_ramBuffer_ts = ts_s;
                    _ramBufferTimeStamps[cur_ramBuffer_ptr] = ts_s;  //Save timestamp for this row

                    //save values array from the current timestamp
                    for (int var_idx = 0; var_idx < varCount; var_idx++)
                    { //the values arrive in an unknow storage order(index relating to the varIds array) 
                        int index;

                        //try to avoid looping by storing for knowned ids
                        if (index_for_id.TryGetValue(var_idx, out index) == false)
                        {
                            for (int i = 0; i < _LoggingVars.Count; i++)
                            {
                                if (varIds[var_idx] == _LoggingVars[i].ID)
                                {
                                    index = i;
                                    index_for_id.Add(var_idx, i);
                                    break;
                                }
                            }
                        }

                        //Log only if id is found in the local list of logging var ids
                        if (varIds[var_idx] == _LoggingVars[index].ID)
                        {
                            //Check type and copy to correct union
                            switch (_LoggingVars[index].Type)
                            {
                                case ValnedorInt.CS_Type.VL_FLOAT:
                                    _ramBufferData[cur_ramBuffer_ptr, index] = values[(ts_idx * varCount) + var_idx].FloatVal;
                                    break;
                                case ValnedorInt.CS_Type.VL_INT16:
                                case ValnedorInt.CS_Type.VL_INT32:
                                    _ramBufferData[cur_ramBuffer_ptr, index] = values[(ts_idx * varCount) + var_idx].LInteger;
                                    break;
                                case ValnedorInt.CS_Type.VL_UINT16:
                                case ValnedorInt.CS_Type.VL_UINT32:
                                case ValnedorInt.CS_Type.VL_BOOL:
                                default:
                                    // Unsigned, byte-sized and bool types are all read from the
                                    // ULInteger member of the union.
                                    _ramBufferData[cur_ramBuffer_ptr, index] = values[(ts_idx * varCount) + var_idx].ULInteger;
                                    break;
                            }
                        }
                        else
                        {
                            throw new Exception("Unexprected ids");
                        }
                    }
                    /* updating buffer variables to earlier subset */
                    cur_ramBuffer_ptr++;
                    if (cur_ramBuffer_ptr >= MAX_TEMP_POINTS)
                    {
                        cur_ramBuffer_ptr = 0;
                    }
                    // After wrapping around, the next slot holds the oldest surviving row.
                    _oldest_ramBuffer_ts = _ramBufferTimeStamps[cur_ramBuffer_ptr];

                    // The 5000-row ring buffer is split into two halves. When the pointer enters
                    // one half, the other half is complete and is written out.
                    if (cur_ramBuffer_ptr == 0)
                    { //Store subset 1/2 of the RAM table (temporarily) to the HDD
                        saveTemporaryData(2500, 4999);
                    }
                    else if (cur_ramBuffer_ptr == 2500)
                    { //Store subset 2/2 of the RAM table (temporarily) to the HDD
                        saveTemporaryData(0, 2499);
                    }
                }
            }
            finally
            {
                _ramBufferGate.ReleaseMutex();
            }

            /* updating progress bar ----------------------------*/
            switch (status)
            {
                case ValnedorInt.OPERATION_STATUS_t.OP_STAT_IDLE:
                    Status = LoggingSetStatus.Idle;
                    break;
                case ValnedorInt.OPERATION_STATUS_t.OP_STAT_INPROGRESS:
                    Status = LoggingSetStatus.Reading;
                    break;
                case ValnedorInt.OPERATION_STATUS_t.OP_STAT_SUCCESS:
                    Status = LoggingSetStatus.Loaded;
                    break;
                case ValnedorInt.OPERATION_STATUS_t.OP_STAT_FAILED:
                default:
                    this.Status = LoggingSetStatus.Error;
                    break;
            }

            // A report is sent when progress has changed and at least a second has passed, or at
            // 100%, or on the first callback. This limits how often UI events fire.
            if ((Math.Abs(progress - this._lastReportedProgress) >= 1 && DateTime.Now - _lastProgressReport > TimeSpan.FromSeconds(1)) || progress == 100 || _lastReportedProgress > 100)
            {
                this._lastProgressReport = DateTime.Now;
                this._lastReportedProgress = progress;
                if (this.ProgressReport != null)
                {
                    this.ProgressReport(this, (status == ValnedorInt.OPERATION_STATUS_t.OP_STAT_INPROGRESS), (status == ValnedorInt.OPERATION_STATUS_t.OP_STAT_FAILED), "Reading", progress);
                }
            }

            // Returning false tells the native reader to stop. This is how Abort takes effect, and
            // a set still being read is then left unread.
            bool go_on = this.abort == false;
            if (!go_on && Status == LoggingSetStatus.Reading)
                Status = LoggingSetStatus.Idle;
            return go_on;
        }
    }
}
