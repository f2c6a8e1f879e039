using System.Diagnostics;

namespace SolmeMex
{
    /// <summary>
    /// Live log of a device's logging variables (and the auxiliary ones added to it): each Log() adds
    /// one sample of the variables' cached values, time-stamped in s since the log began. Built from a
    /// path it is an earlier log, read-only.
    /// </summary>
    internal sealed class LoggingData : ILoggingData, IDisposable
    {
        private List<Variable> _variables;
        private Stopwatch _clock;

        public LoggingData(List<Variable> variables, string deviceName) : base(variables, deviceName)
        {
            _variables = variables;
            _clock = Stopwatch.StartNew();
        }

        public LoggingData(string tempFilePath) : base(tempFilePath)
        {
        }

        /// <summary>
        /// Runs on the logging event thread. The event is raised after the gate is released: PlotData
        /// holds its own mutex while it waits for the gate in preparePlotData.
        /// </summary>
        public void Log()
        {
            double ts = _clock.Elapsed.TotalSeconds;
            _ramBufferGate.WaitOne();
            int row = cur_ramBuffer_ptr;
            _ramBufferTimeStamps[row] = ts;
            for (int i = 0; i < _variables.Count; i++)
            {
                _ramBufferData[row, i] = _variables[i].getCacheValue();
            }
            if (_newest_ramBuffer_ts >= 0)
            {
                _logInterval_s = _logInterval_s * 0.9 + 0.1 * (ts - _newest_ramBuffer_ts);
            }
            _newest_ramBuffer_ts = ts;

            cur_ramBuffer_ptr++;
            if (cur_ramBuffer_ptr >= MAX_TEMP_POINTS)
            {
                cur_ramBuffer_ptr = 0;
            }
            _oldest_ramBuffer_ts = _ramBufferTimeStamps[cur_ramBuffer_ptr];
            if (cur_ramBuffer_ptr == 0)
            {
                saveTemporaryData(2500, 4999);
            }
            else if (cur_ramBuffer_ptr == 2500)
            {
                saveTemporaryData(0, 2499);
            }
            _ramBufferGate.ReleaseMutex();

            raiseLogEvent(ts, row);
        }

        /// <summary>
        /// The file is kept: earlier logs are opened and exported from it.
        /// </summary>
        public void Dispose()
        {
            if (!ReadOnly)
                WriteRemainingData();
        }
    }
}
