/*
 * Keeps a thinned copy of logged samples for plotting: a ring of PLOTDATA_BUFSIZE timestamps, plus
 * one value buffer per plotted channel on each of two axes. The logging event appends a sample
 * whenever it lies at least one plot interval after the newest stored one. PopulatePlot picks the
 * interval from the requested range, matches the channel lists to the active variables, and has
 * the logging data refill the ring when channels, interval or range changed. It then copies the
 * points inside the range into the series. A mutex guards the ring between the logging thread and
 * PopulatePlot.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using OxyPlot;

namespace SolmeMex
{
    class PlotData : IDisposable
    {
        /// <summary>
        /// Size of the timestamp ring; the channel value buffers are indexed with the same
        /// positions.
        /// </summary>
        public const int PLOTDATA_BUFSIZE = 1024;
        private ILoggingData    _LogData;
        private List<PlotChannel>    _plotsAxis1,_plotsAxis2;
        private double[]        _plotTs;
        /// <summary>
        /// Next slot to write. Once the ring has wrapped, this slot is also the oldest entry, and
        /// PopulatePlot walks backward from it to reach the newest.
        /// </summary>
        private int             _plotdata_oldest_ind = 0;
        /// <summary>
        /// These bound the buffered span; PopulatePlot compares the requested range with them to
        /// decide on a refill.
        /// </summary>
        private double          _plotNewstTs, _plotOldestTs;
        /// <summary>
        /// Minimum spacing in seconds between stored samples, chosen by PopulatePlot. It starts at
        /// 0, which lets every logged sample in.
        /// </summary>
        private double          _plotInterval;
        /// <summary>
        /// Held by the logging event and by each buffer step of PopulatePlot; clearing the series
        /// happens outside it.
        /// </summary>
        private Mutex           _plotDataMutex = new Mutex();

        public PlotData(ILoggingData LogData) 
        {
            _LogData = LogData;
            _LogData.evnt_LogEvent += new LoggingEventFunc(evnthndl_LogEventHandler);
            _plotsAxis1 = new List<PlotChannel>(0);
            _plotsAxis2 = new List<PlotChannel>(0);

            _plotTs = new double[PLOTDATA_BUFSIZE];
            _plotNewstTs = 0.0;
            _plotOldestTs = 0.0;
            _plotInterval = 0.0;
            _plotdata_oldest_ind = 0;
        }

        ~PlotData()
        {
            LanbezaDevice.Log("Destruct plot data");
            LanbezaDevice.DisposeObject(this);
        }

        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose plot data.");

            _LogData.evnt_LogEvent -= new LoggingEventFunc(evnthndl_LogEventHandler);
            _plotsAxis1 = null;
            _plotsAxis2 = null;
            _plotTs = null;
            LanbezaDevice.Log("Dispose plot data done.");
        }

        /// <summary>
        /// Runs on the thread that raises the log event. A sample is stored only when it is at
        /// least one interval after the newest: with interval 0.5 and newest 10.0, a sample at 10.3
        /// is skipped and one at 10.5 is stored. Channels with a negative ChannelId are not
        /// written.
        /// </summary>
        private void evnthndl_LogEventHandler(object sender, double TimeStamp, ArraySlice2D<double> Sample)
        {
            _plotDataMutex.WaitOne();
            try {
                if (TimeStamp >= _plotNewstTs + _plotInterval) {
                    for (int i=0; i<_plotsAxis1.Count; i++) {
                        if(_plotsAxis1[i].ChannelId>=0) {
                            _plotsAxis1[i].plotDataBuffer[_plotdata_oldest_ind] = Sample[_plotsAxis1[i].ChannelId];
                        }
                    }
                    for (int i=0; i<_plotsAxis2.Count; i++) {
                        if(_plotsAxis2[i].ChannelId>=0) {
                            _plotsAxis2[i].plotDataBuffer[_plotdata_oldest_ind] = Sample[_plotsAxis2[i].ChannelId];
                        }
                    }
                    updateLatestTimestamp(TimeStamp);
                }
            }
            catch (Exception) {
                // adding points could fail, when process is shutting down
            }
            // The catch swallows every exception, so this release is always reached.
            _plotDataMutex.ReleaseMutex();
        }

        private void updateLatestTimestamp(double TimeStamp)
        // this method is called within an locked mutex, during the datalogging event, do not add dynamic memory allocations!
        // assumes elements _plotdata_oldest_ind and _plotTs valid, otherwise may fail
        {
             // Writes the slot, advances, and wraps to 0 after the last slot. It then takes the
             // new slot's timestamp as the oldest, unless that timestamp is 0 or less.
             _plotTs[_plotdata_oldest_ind] = TimeStamp;
            _plotNewstTs = TimeStamp;
            _plotdata_oldest_ind++;
            if (_plotdata_oldest_ind >= PLOTDATA_BUFSIZE) {
                _plotdata_oldest_ind = 0;   //overwrite oldest
            }
            if (_plotTs[_plotdata_oldest_ind] > 0)
                _plotOldestTs = _plotTs[_plotdata_oldest_ind];
        }

        public void PopulatePlot(out LoggingWindow plotWindow, List<LoggingControl.ActiveLoggingVariable> active_vars_axis1, List<LoggingControl.ActiveLoggingVariable> active_vars_axis2, int nrOfPoints, double fromTs, double untilTs )
        {
            bool process_again = false;
            // Widens the range by two intervals on each side, then clamps it between 0 and the
            // newest logged time.
            untilTs += 2*_plotInterval;
            fromTs += -2*_plotInterval;
            if (untilTs > _LogData.NewestTs) {
                untilTs = _LogData.NewestTs;
            }
            if (fromTs < 0) {
                fromTs = 0;
            }
            // The span is at least half of what nrOfPoints log samples cover: LogIntervalMs 100
            // and 512 points give 0.1 × 0.5 × 512 = 25.6 s.
            double deltaTs = Math.Max((untilTs - fromTs), _LogData.LogIntervalMs * 0.001 * 0.5 * nrOfPoints);

            // The interval is 2 raised to the rounded log2 of the span, divided by nrOfPoints. For
            // a 300 s span and 512 points, log2(300) ≈ 8.23; adding 0.5 and truncating gives 8, so
            // 256/512 = 0.5 s. Small zooms or pans keep the same power of two and so the same
            // interval.
            double newPlotIterval = Math.Pow(2,(int)(Math.Log(deltaTs) / Math.Log(2) + 0.5)) / nrOfPoints;
            bool interval_changed = (newPlotIterval != _plotInterval);
            // A refill is also needed when the range starts before the oldest buffered time, or
            // ends more than one interval after the newest.
            bool time_changed = ((fromTs < _plotOldestTs) || ((untilTs - newPlotIterval) > _plotNewstTs));


// resize list
            _plotDataMutex.WaitOne();
            // channel axis 1
            if( _plotsAxis1.Count != active_vars_axis1.Count) {
                // Adds missing channels. When there are too many, resize is negative, nothing is
                // added, and RemoveRange drops the extra ones at the end: 3 channels for 1
                // variable removes 2.
                int resize = active_vars_axis1.Count-_plotsAxis1.Count;
                process_again = true;
                for (int i=0;i<resize;i++) {
                    _plotsAxis1.Add(new PlotChannel());                            
                }
                _plotsAxis1.RemoveRange(active_vars_axis1.Count,_plotsAxis1.Count-active_vars_axis1.Count);
            }
            // just for prototyping
            if( _plotsAxis1.Count != active_vars_axis1.Count)
            {
                LanbezaDevice.Log("arg");
            }
            for (int i = 0; i < active_vars_axis1.Count; i++) {
                // A channel whose ChannelId no longer matches its variable's VarIndex gets the new
                // id and forces a refill.
                if(_plotsAxis1[i].ChannelId != active_vars_axis1[i].VarIndex) {
                    if (process_again == false) {
                        process_again = true;
                    }
                    _plotsAxis1[i].ChannelId = active_vars_axis1[i].VarIndex;
                }
            }
            // channel axis 2
            if( _plotsAxis2.Count != active_vars_axis2.Count) {
                int resize = active_vars_axis2.Count-_plotsAxis2.Count;
                process_again = true;
                for (int i=0;i<resize;i++) {
                    _plotsAxis2.Add(new PlotChannel());                            
                }
                _plotsAxis2.RemoveRange(active_vars_axis2.Count,_plotsAxis2.Count-active_vars_axis2.Count);
            }

            // just for prototyping
            if( _plotsAxis2.Count != active_vars_axis2.Count)
            {
                LanbezaDevice.Log("arg");
            }
            for (int i = 0; i < active_vars_axis2.Count; i++) {
                if(_plotsAxis2[i].ChannelId != active_vars_axis2[i].VarIndex) {
                    if (process_again == false) {
                        process_again = true;
                    }
                    _plotsAxis2[i].ChannelId = active_vars_axis2[i].VarIndex;
                }
            }
            _plotDataMutex.ReleaseMutex();
// now repolulate data buffer if necessary
            if (process_again || interval_changed || time_changed) {
                _plotDataMutex.WaitOne();
                // The returned position is read as the number of slots filled from 0 upward. At
                // PLOTDATA_BUFSIZE or more the ring is full and the newest is the last slot; with
                // 0 there is no data and the newest becomes -1.
                _plotdata_oldest_ind = _LogData.preparePlotData(ref _plotTs, ref _plotsAxis1, ref _plotsAxis2, fromTs, untilTs, newPlotIterval, nrOfPoints);
                if (_plotdata_oldest_ind >= PLOTDATA_BUFSIZE) {
                    _plotdata_oldest_ind = 0;   //overwrite oldest
                    _plotNewstTs = _plotTs[1023];
                }
                else if (_plotdata_oldest_ind > 0) {
                    _plotNewstTs = _plotTs[_plotdata_oldest_ind-1];
                }
                else {
                    _plotNewstTs = -1;
                }
                _plotOldestTs = _plotTs[0];
                _plotInterval = newPlotIterval;
                _plotDataMutex.ReleaseMutex();
            }
// now use fill the plot
            // clear the points
            foreach (LoggingControl.ActiveLoggingVariable item in active_vars_axis1) {
                item.series.Points.Clear();
            }
            foreach (LoggingControl.ActiveLoggingVariable item in active_vars_axis2) {
                item.series.Points.Clear();
            }

            // then add points
            _plotDataMutex.WaitOne();
            // Starts at the write position and steps backward, so points are added newest first.
            int ind = _plotdata_oldest_ind;
            bool inited = false;            
            plotWindow = new LoggingWindow();
            double window_width = untilTs-fromTs;
            // Chooses the time axis unit from the window width: seconds below 120 s, minutes below
            // two hours, otherwise hours. A 600 s window gives 60, so a point at 1800 s is drawn
            // at 30.
            if (window_width < 120) {
                plotWindow.timeAxisPrescaler = 1;                
            }
            else if (window_width < 2*60*60) {
                plotWindow.timeAxisPrescaler = 60;                
            }
            else {
                plotWindow.timeAxisPrescaler = 60*60;                
            }
            // Starting at the infinities lets the first value set both ends. With no points they
            // stay infinite, max_ts stays NaN and dpCount stays 0.
            plotWindow.max_prim = double.NegativeInfinity;
            plotWindow.max_sec = double.NegativeInfinity;
            plotWindow.min_prim = double.PositiveInfinity;
            plotWindow.min_sec = double.PositiveInfinity;
            plotWindow.max_ts = double.NaN;
            plotWindow.len_ts = untilTs-fromTs;
            plotWindow.dpCount = 0;

            // Visits each slot at most once. It skips entries newer than untilTs until the first
            // one inside the range, then adds points until a timestamp falls below fromTs.
            for(int i=0; i<PLOTDATA_BUFSIZE;i++ ) {
                if (ind == 0) {
                    ind = PLOTDATA_BUFSIZE;
                }
                ind--;
                if (inited==false) {
                    if (_plotTs[ind] <= untilTs) {
                        inited = true;
                    }
                }
                if (inited==true) {
                    if (_plotTs[ind] < fromTs)
                        break;
                    double point_ts = _plotTs[ind];
                    double point_scaled_ts = point_ts/plotWindow.timeAxisPrescaler;
                    for(int j = 0;j < _plotsAxis1.Count ;j++) {
                        double val = _plotsAxis1[j].plotDataBuffer[ind];
                        active_vars_axis1[j].series.Points.Add(new DataPoint(point_scaled_ts, val));
                        if (val > plotWindow.max_prim) plotWindow.max_prim = val;
                        if (val < plotWindow.min_prim) plotWindow.min_prim = val;
                    }
                    for(int j = 0;j < _plotsAxis2.Count ;j++) {
                        double val = _plotsAxis2[j].plotDataBuffer[ind];
                        active_vars_axis2[j].series.Points.Add(new DataPoint(point_scaled_ts, val));
                        if (val > plotWindow.max_sec) plotWindow.max_sec = val;
                        if (val < plotWindow.min_sec) plotWindow.min_sec = val;
                    }
                    // The first point added is the newest, so it sets max_ts.
                    if (plotWindow.dpCount == 0) {
                        plotWindow.max_ts = point_ts;
                    }
                    plotWindow.dpCount++;
                }
            }
            _plotDataMutex.ReleaseMutex();
        }

        public ILoggingData LoggingDataObject
        {
            get { return _LogData; }
        }
    }
}
