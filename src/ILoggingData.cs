using System.Globalization;
using System.Text;
using PriviDex.ValnedorIntLib;

namespace SolmeMex
{
    /// <summary>
    /// Base of the logging data sources (live LoggingData, FlashLoggingData). Samples go into a RAM ring
    /// of MAX_TEMP_POINTS rows (one column per variable) in two halves; each completed half is appended
    /// to a temporary file, so the ring holds the newest samples and the file every older one.
    /// Temporary file: %TEMP%\SolmeMex\yyMMddHHmm#description.log, a UTF-8 header line with two
    /// tab-separated fields per variable ("id:name", "unit"), then one binary record per sample: the
    /// time stamp in s and one double per variable, little-endian.
    /// </summary>
    internal class ILoggingData
    {
        protected const int MAX_TEMP_POINTS = 5000;

        /// <summary>
        /// A logged variable; its index in _LoggingVars is its column in the ring and the records.
        /// </summary>
        public class LoggingVariable
        {
            public uint ID;
            public ValnedorInt.CS_Type Type;
            public string Name;
            public string Unit;
        }

        protected Mutex _ramBufferGate = new Mutex();
        protected double[] _ramBufferTimeStamps = new double[MAX_TEMP_POINTS];
        protected double[,] _ramBufferData;
        protected int cur_ramBuffer_ptr = 0;
        protected double _newest_ramBuffer_ts = -1;
        protected double _oldest_ramBuffer_ts = -1;
        protected double _logInterval_s = 0.1;
        protected List<LoggingVariable> _LoggingVars;

        private static readonly HashSet<string> _takenFileNames = new HashSet<string>();
        private string _tempFileName, _tempFileBase;
        /// <summary>
        /// Bytes before the first record; 0 while the file is not created yet.
        /// </summary>
        private long _headerSize = 0;
        private long _savedRecords = 0;
        private double _lastSavedTs = -1;
        /// <summary>
        /// First ring row not yet in the file. It is the start of the current half unless
        /// WriteRemainingData has saved part of it.
        /// </summary>
        private int _saveFrom = 0;

        public event LoggingEventFunc evnt_LogEvent;

        public ILoggingData(List<Variable> vars, string description)
        {
            _LoggingVars = vars.Select(v => new LoggingVariable { ID = v.Id, Type = v.VarType, Name = v.Name, Unit = v.Unit }).ToList();
            _ramBufferData = new double[MAX_TEMP_POINTS, _LoggingVars.Count];
            // The description becomes part of the file name; ':' (flash sets) is not allowed there on Windows.
            foreach (char c in Path.GetInvalidFileNameChars().Append(':'))
                description = description.Replace(c, '_');
            string dir = Path.Combine(Path.GetTempPath(), "SolmeMex");
            Directory.CreateDirectory(dir);
            // The file itself is created with the first saved rows, so flash sets that are only listed
            // leave none; its name is taken now, apart from other logs begun in the same minute.
            _tempFileBase = Path.Combine(dir, DateTime.Now.ToString("yyMMddHHmm") + "#" + description);
            _tempFileName = takeFileName(_tempFileBase);
        }

        /// <summary>
        /// name + ".log", or name + "#2.log" and so on, whichever no file and no other log has.
        /// </summary>
        private static string takeFileName(string name)
        {
            lock (_takenFileNames)
            {
                string fileName = name + ".log";
                for (int n = 2; File.Exists(fileName) || !_takenFileNames.Add(fileName); n++)
                    fileName = name + "#" + n + ".log";
                return fileName;
            }
        }

        /// <summary>
        /// Opens an earlier temporary file read-only.
        /// </summary>
        protected ILoggingData(string tempFilePath)
        {
            _tempFileName = tempFilePath;
            ReadOnly = true;
            using FileStream fs = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            List<byte> header = new List<byte>();
            for (int b = fs.ReadByte(); b >= 0 && b != '\n'; b = fs.ReadByte())
                header.Add((byte)b);
            _headerSize = fs.Position;
            string[] fields = Encoding.UTF8.GetString(header.ToArray()).TrimStart('\uFEFF').TrimEnd('\r').Split('\t');
            _LoggingVars = new List<LoggingVariable>();
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                int colon = fields[i].IndexOf(':');
                _LoggingVars.Add(new LoggingVariable { ID = uint.Parse(fields[i].Substring(0, colon)), Name = fields[i].Substring(colon + 1), Unit = fields[i + 1] });
            }
            _ramBufferData = new double[MAX_TEMP_POINTS, _LoggingVars.Count];
            _savedRecords = (fs.Length - _headerSize) / RecordSize;
            if (_savedRecords > 0)
            {
                BinaryReader br = new BinaryReader(fs);
                double first = br.ReadDouble();
                fs.Position = _headerSize + (_savedRecords - 1) * RecordSize;
                _lastSavedTs = _newest_ramBuffer_ts = br.ReadDouble();
                if (_savedRecords > 1)
                    _logInterval_s = (_lastSavedTs - first) / (_savedRecords - 1);
            }
        }

        /// <summary>
        /// The logged variables in column order.
        /// </summary>
        public List<LoggingVariable> LoggingVariables => _LoggingVars;

        /// <summary>
        /// Newest time stamp in s, -1 before the first sample.
        /// </summary>
        public double NewestTs => _newest_ramBuffer_ts;

        public double LogIntervalMs => _logInterval_s * 1000;

        public string TemporaryFileName => _tempFileName;

        /// <summary>
        /// True for an earlier log opened from its file.
        /// </summary>
        public bool ReadOnly { get; private set; }

        private int RecordSize => 8 * (_LoggingVars.Count + 1);

        protected void raiseLogEvent(double timeStamp, int row)
        {
            evnt_LogEvent?.Invoke(this, timeStamp, _ramBufferData.Slice(row));
        }

        /// <summary>
        /// Appends the completed ring rows firstRow..lastRow to the file; called with the gate held.
        /// </summary>
        protected void saveTemporaryData(int firstRow, int lastRow)
        {
            if (_saveFrom > firstRow && _saveFrom <= lastRow)
                firstRow = _saveFrom;
            writeRows(firstRow, lastRow);
        }

        /// <summary>
        /// Appends the rows of the current half that are not saved yet, so the file holds every sample.
        /// </summary>
        public void WriteRemainingData()
        {
            _ramBufferGate.WaitOne();
            try
            {
                writeRows(firstUnsavedRow(), cur_ramBuffer_ptr - 1);
            }
            finally
            {
                _ramBufferGate.ReleaseMutex();
            }
        }

        private int firstUnsavedRow()
        {
            int halfStart = cur_ramBuffer_ptr < MAX_TEMP_POINTS / 2 ? 0 : MAX_TEMP_POINTS / 2;
            return (_saveFrom >= halfStart && _saveFrom <= cur_ramBuffer_ptr) ? _saveFrom : halfStart;
        }

        private void writeRows(int firstRow, int lastRow)
        {
            _saveFrom = (lastRow + 1) % MAX_TEMP_POINTS;
            if (firstRow > lastRow)
                return;
            // Time going back means the ring was started again (a flash set read anew): so is the file.
            if (_ramBufferTimeStamps[firstRow] < _lastSavedTs)
                _savedRecords = 0;

            using FileStream fs = openForWriting();
            fs.Position = _headerSize + _savedRecords * RecordSize;
            BinaryWriter bw = new BinaryWriter(fs);
            for (int row = firstRow; row <= lastRow; row++)
            {
                bw.Write(_ramBufferTimeStamps[row]);
                for (int col = 0; col < _LoggingVars.Count; col++)
                    bw.Write(_ramBufferData[row, col]);
            }
            bw.Flush();
            fs.SetLength(fs.Position);
            _savedRecords += lastRow - firstRow + 1;
            _lastSavedTs = _ramBufferTimeStamps[lastRow];
        }

        private FileStream openForWriting()
        {
            if (_headerSize > 0)
                return new FileStream(_tempFileName, FileMode.Open, FileAccess.Write, FileShare.Read);

            string header = string.Join("\t", _LoggingVars.Select(v => v.ID + ":" + v.Name + "\t" + v.Unit)) + Environment.NewLine;
            byte[] headerBytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(header)).ToArray();
            FileStream fs;
            while (true)
            {
                try
                {
                    fs = new FileStream(_tempFileName, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
                    break;
                }
                catch (IOException) when (File.Exists(_tempFileName))
                {
                    // Another running program took the name meanwhile.
                    _tempFileName = takeFileName(_tempFileBase);
                }
            }
            fs.Write(headerBytes, 0, headerBytes.Length);
            _headerSize = headerBytes.Length;
            return fs;
        }

        /// <summary>
        /// The samples in time order as they are at one moment: the file records, then a copy of the
        /// ring rows not yet saved.
        /// </summary>
        private class Samples : IDisposable
        {
            private readonly FileStream _fs;
            private readonly BinaryReader _br;
            private readonly long _headerSize, _recordSize, _fileCount;
            private readonly double[] _ts;
            private readonly double[,] _rows;
            public readonly long Count;
            public readonly double[] Values;

            public Samples(ILoggingData data)
            {
                int first = data.firstUnsavedRow();
                int n = data.cur_ramBuffer_ptr - first;
                _ts = new double[n];
                _rows = new double[n, data._LoggingVars.Count];
                Array.Copy(data._ramBufferTimeStamps, first, _ts, 0, n);
                Array.Copy(data._ramBufferData, first * data._LoggingVars.Count, _rows, 0, n * data._LoggingVars.Count);
                Values = new double[data._LoggingVars.Count];
                _headerSize = data._headerSize;
                _recordSize = data.RecordSize;
                // Rows older than the file's newest belong to a restarted ring; the file is then outdated.
                _fileCount = (n > 0 && _ts[0] < data._lastSavedTs) ? 0 : data._savedRecords;
                if (_fileCount > 0)
                {
                    _fs = new FileStream(data._tempFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _br = new BinaryReader(_fs);
                }
                Count = _fileCount + n;
            }

            public double Ts(long i)
            {
                if (i >= _fileCount)
                    return _ts[i - _fileCount];
                _fs.Position = _headerSize + i * _recordSize;
                return _br.ReadDouble();
            }

            /// <summary>
            /// Reads sample i into Values.
            /// </summary>
            public double[] Read(long i)
            {
                if (i >= _fileCount)
                {
                    for (int col = 0; col < Values.Length; col++)
                        Values[col] = _rows[i - _fileCount, col];
                }
                else
                {
                    _fs.Position = _headerSize + i * _recordSize + 8;
                    for (int col = 0; col < Values.Length; col++)
                        Values[col] = _br.ReadDouble();
                }
                return Values;
            }

            /// <summary>
            /// Index of the last sample at or before t, searched from index 'from' on; -1 if none.
            /// </summary>
            public long IndexAtOrBefore(double t, long from)
            {
                long lo = from, hi = Count - 1;
                if (lo < 0 || Ts(lo) > t)
                    lo = -1;
                while (lo < hi)
                {
                    long mid = hi - (hi - lo) / 2;
                    if (Ts(mid) <= t)
                        lo = mid;
                    else
                        hi = mid - 1;
                }
                return lo;
            }

            public void Dispose()
            {
                _fs?.Dispose();
            }
        }

        /// <summary>
        /// Resamples the log on the grid of multiples of interval from fromTs to untilTs: each grid time
        /// from the first sample on gets the values of the last sample at or before it. point returns
        /// false to stop.
        /// </summary>
        private void resample(double fromTs, double untilTs, double interval, Func<double, double[], bool> point)
        {
            Samples samples;
            _ramBufferGate.WaitOne();
            try
            {
                samples = new Samples(this);
            }
            finally
            {
                _ramBufferGate.ReleaseMutex();
            }
            using (samples)
            {
                if (samples.Count == 0 || interval <= 0)
                    return;
                long i = 0;
                for (long k = (long)Math.Ceiling(Math.Max(fromTs, samples.Ts(0)) / interval); k * interval <= untilTs; k++)
                {
                    double t = k * interval;
                    // Usually the next grid time is still before the next sample.
                    if (i + 1 < samples.Count && samples.Ts(i + 1) <= t)
                        i = samples.IndexAtOrBefore(t, i + 1);
                    if (!point(t, samples.Read(i)))
                        break;
                }
            }
        }

        /// <summary>
        /// Fills ts (ascending) and the channels' plotDataBuffer with the log resampled at interval from
        /// fromTs to untilTs and returns the number of points. The slots after them get the time stamp -1,
        /// so none of an earlier fill is taken for a point.
        /// </summary>
        public int preparePlotData(ref double[] ts, ref List<PlotChannel> ax1, ref List<PlotChannel> ax2, double fromTs, double untilTs, double interval, int nrOfPoints)
        {
            double[] plotTs = ts;
            List<PlotChannel> channels = ax1.Concat(ax2).Where(ch => ch.ChannelId >= 0).ToList();
            int n = 0;
            resample(fromTs, untilTs, interval, (t, values) =>
            {
                plotTs[n] = t;
                foreach (PlotChannel ch in channels)
                    ch.plotDataBuffer[n] = values[ch.ChannelId];
                n++;
                return n < plotTs.Length;
            });
            for (int i = n; i < plotTs.Length; i++)
                plotTs[i] = -1;
            return n;
        }

        /// <summary>
        /// Writes the log from from_s to until_s, resampled at interval_s, to a tab-separated text file:
        /// a header line "Time [s]", "name [unit]"..., then one line per time.
        /// </summary>
        public void ExportData(string path, double from_s, double until_s, double interval_s)
        {
            using StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8);
            sw.WriteLine(string.Join("\t", new[] { "Time [s]" }.Concat(_LoggingVars.Select(v => v.Name + " [" + v.Unit + "]"))));
            resample(Math.Max(0, from_s), Math.Min(until_s, NewestTs), interval_s, (t, values) =>
            {
                sw.WriteLine(string.Join("\t", new[] { t }.Concat(values).Select(v => v.ToString(CultureInfo.InvariantCulture))));
                return true;
            });
        }
    }
}
