using PriviDex.ValnedorIntLib;


namespace SolmeMex
{
    partial class FlashLogging
    {
        /// <summary>
        /// Index of logging data set in the process of being read
        /// </summary>
        private int current_reading_index = 0;
        /// <summary>
        /// Lock serializing the evaluation of progress reports
        /// </summary>
        private object read_all_lock = new();
        private bool reading_all = false;

        public delegate void DatasetReportEventHandler(FlashLoggingData sender, bool Busy, bool Error, string OperatingDescrption, uint Progress);
        public event DatasetReportEventHandler DatasetProgressReport;
        
        public delegate void OperationReportEventHandler(bool Busy, bool Error, string OperatingDescrption, uint Progress);
        public event OperationReportEventHandler OperationgProgressReport;

        public event DebugMessageFunction evnt_DebugLoggingMessage;

        public bool ReadDataset(FlashLoggingData set)
        {
            // Clearing reading_all makes progress reports from this set pass straight through. It
            // also stops them from chaining into the next dataset.
            reading_all = false;
            return set.StartReading();
        }

        /// <summary>
        /// Start reading all known datasets in the order of their creation
        /// </summary>
        /// <returns>If reading operation has been started</returns>
        public bool ReadAll()
        {
            reading_all = true;
            current_reading_index = 0;
            if (LoggingSets.Count > 0)
            {
                // Only the first set is started here. datasetSet_ProgressReport starts each
                // following set when the previous one reports Busy == false.
                return LoggingSets[0].StartReading();
            }
            else
            {
                // With no datasets, completion at 100% is reported at once, so listeners waiting
                // for the end are not left hanging.
                OperationgProgressReport?.Invoke(false, false, "Reading", 100);
                return true;
            }
        }

        /// <summary>
        /// Abort all running operations
        /// </summary>
        public void Abort()
        {
            // Clearing reading_all first keeps a final report from an aborted set from starting
            // the next set.
            reading_all = false;
            foreach (FlashLoggingData loggingData in LoggingSets)
            {
                loggingData.Abort();
            }
        }

        /// <summary>
        /// Erase the entire flash content
        /// </summary>
        public void EraseEntireFlash()
        {
            // An erase is refused while logging, erasing or reading is active. A corrupted flash
            // is allowed through, because IsBusy treats it as not busy.
            if (_dev != null && IsBusy == false)
            {
                if (evnt_DebugLoggingMessage != null)
                    evnt_DebugLoggingMessage(this, new DebugMessage("Start bulk erase of logging flash"));
                if (ValnedorInt.CS_SUCCESS(ValnedorInt.EraseEntireLoggingFlash(_dev.Handle)))
                {
                    // Preparing is a placeholder. UpdateStatus replaces it with the device's
                    // erasing state and reports completion once that state ends.
                    LoggingState = ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_PREPARING; //Switch to preparing state. The update will mode to erasing until it isn't any more
                }
            }
        }

        /// <summary>
        /// Update logging status variables
        /// </summary>
        public void UpdateStatus()
        {
            if (_dev != null)
            {
                ValnedorInt.CS_STATUS status = ValnedorInt.GetFlashLoggingState(_dev.Handle, out ValnedorInt.LOGGING_STATUS_t state, out UInt32 progress);
                if (ValnedorInt.CS_SUCCESS(status))
                {
                    // The previous state has to be captured before it is overwritten. Without it,
                    // the end of an erase could not be detected.
                    bool was_erasing = this.LoggingState == ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_ERASING;
                    LoggingState = state;
                    if (was_erasing && LoggingState != ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_ERASING)
                    { //only inform if the erase operation has finished
                        if (evnt_DebugLoggingMessage != null)
                            evnt_DebugLoggingMessage(this, new DebugMessage("Bulk erase of logging flash completed"));
                        //Notify application
                        OperationgProgressReport?.Invoke(false, false, "Erasing", 100);
                    }
                    _supported = true;
                }
                else
                {
                    _supported = false;
                }
                if (LoggingState == ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_ERASING)
                {
                    // While erasing, the progress value from the device is passed on as the
                    // progress figure.
                    OperationgProgressReport?.Invoke(state != ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED, false, "Erasing", progress);
                }
            }
        }

        /// <summary>
        /// Update the list of all logging datasets found in the flash
        /// </summary>
        public void UpdateLoggingSets()
        {
            ValnedorInt.CS_STATUS status;
            ValnedorInt.LOGGING_STATUS_t logging_state;
            UInt32 last_set_id, progress, nr_of_sets;
            status = ValnedorInt.GetFlashLoggingInfo(_dev.Handle, out logging_state, out progress, out nr_of_sets, out last_set_id);

            // This sets _supported directly, so the IsLoggingSupported check below reflects this
            // call rather than triggering a fresh UpdateStatus.
            _supported = status == ValnedorInt.CS_STATUS.CC_OK;

            if (IsLoggingSupported == true)
            {
                //remove all sets from list and add one by one as they are found
                List<FlashLoggingData> removed = new List<FlashLoggingData>();
                // Every known set starts out as a removal candidate. Sets that are found again are
                // taken off this list, and whatever is left is dropped at the end.
                removed.AddRange(LoggingSets);

                // Sets are enumerated only while logging is idle. In any other state nothing is
                // re-found, so the loop below clears the whole list.
                if (ValnedorInt.CS_SUCCESS(status) && (logging_state == ValnedorInt.LOGGING_STATUS_t.CC_LOGGING_STOPPED))
                {
                    for (int j = 0; j < nr_of_sets; j++)
                    {
                        int retry = 0;
                        ValnedorInt.CS_LoggingSetInfo info;
                        do
                        {
                            // Sets are walked backwards from last_set_id, one per step. For
                            // example, with last_set_id 7 and 3 sets, the set ids read are 7, 6 and
                            // 5.
                            status = ValnedorInt.GetFlashLoggingSetInfo(_dev.Handle, (UInt32)(last_set_id - j), out info);
                            retry++;
                        } while (status == ValnedorInt.CS_STATUS.CC_ERR_FLASH_IC_READ && retry < 10);
                        if (!ValnedorInt.CS_SUCCESS(status))
                        {
                            break;
                        }
                        FlashLoggingData bufferset = null;
                        bool known = false;
                        foreach (FlashLoggingData loggingset in this.LoggingSets)
                        {
                            // Existing objects are matched by DatasetId, so data already loaded
                            // and event subscriptions are kept across rescans.
                            if (loggingset.Id == info.DatasetId)
                            {
                                known = true;
                                bufferset = loggingset;
                                removed.Remove(bufferset);
                                break;
                            }
                        }

                        if (!known)
                        {
                            bufferset = new FlashLoggingData(_dev);
                            bufferset.ProgressReport += datasetSet_ProgressReport;
                            LoggingSets.Add(bufferset);
                        }

                        // The set info is refreshed even for known sets, because the summation in
                        // progress reports uses LengthInBytes.
                        bufferset.setInfo = info;
                    }
                }
                //Remove all sets that haven't been found on the device
                foreach (FlashLoggingData loggingData in removed)
                {
                    LoggingSets.Remove(loggingData);
                }
            }
        }

        /// <summary>
        /// Progress report of read operation(s)
        /// </summary>
        /// <param name="sender">Source of report</param>
        /// <param name="Busy">Is operation is still going on (not only reading!)</param>
        /// <param name="Error">Has an error occured</param>
        /// <param name="OperatingDescrption">Description of all operations</param>
        /// <param name="Progress">Progress in %</param>
        private void datasetSet_ProgressReport(FlashLoggingData sender, bool Busy, bool Error, string OperatingDescrption, uint Progress)
        {
            lock (read_all_lock)
            { //only one thread should try to see if it's done at the moment
                if (DatasetProgressReport != null)
                {
                    DatasetProgressReport(sender, Busy, Error, OperatingDescrption, Progress);
                }
                if (reading_all)
                {
                    UInt32 kb_total = 0;
                    UInt32 kb_read = 0;
                    for (int j = 0; j < LoggingSets.Count; j++)
                    { //Sum up total data lenght in kb and the kb that have been completed so far  
                        // Lengths are truncated to whole KB. A set shorter than 1024 bytes
                        // therefore adds no weight to the combined progress.
                        kb_total += LoggingSets[j].setInfo.LengthInBytes / 1024;
                        if (j < current_reading_index)
                        {
                            kb_read += LoggingSets[j].setInfo.LengthInBytes / 1024;
                        }
                    }
                    UInt32 cumulated_progress;
                    if (kb_total > 0)
                    {
                        // Finished sets count fully, and the current set counts by its share. For
                        // example, with sets of 100, 300 and 600 KB, the first one done and the
                        // second at 50%: 100*100/1000 + 300*50/1000 = 10 + 15 = 25%.
                        cumulated_progress = (kb_read * 100) / kb_total;
                        cumulated_progress += ((sender.setInfo.LengthInBytes / 1024) * Progress) / kb_total;
                    }
                    else
                    {
                        cumulated_progress = Progress;
                    }
                    bool reading;
                    if (Busy == false)
                    {
                        if (sender == LoggingSets[current_reading_index])
                        {
                            current_reading_index++;
                            if (current_reading_index < LoggingSets.Count)
                            { //Read next dataset
                                // If the next set fails to start, the whole run is aborted.
                                // reading still stays true for this report.
                                if (LoggingSets[current_reading_index].StartReading() == false)
                                {
                                    this.Abort();
                                }
                                reading = true;
                            }
                            else
                            {
                                reading = false;
                                reading_all = false;
                            }
                        }
                        else
                        { //Should not be possible! live with fake progress
                            reading = true;
                        }
                    }
                    else
                    {
                        reading = true;
                    }
                    // In read-all mode, errors from individual sets are not forwarded as an
                    // operation error; only the busy flag and the combined percentage are sent.
                    if (OperationgProgressReport != null)
                        OperationgProgressReport(reading, false, OperatingDescrption, cumulated_progress);
                }
                else
                {
                    if (OperationgProgressReport != null)
                        OperationgProgressReport(Busy, Error, OperatingDescrption, Progress);
                }
            }
        }

    }
}
