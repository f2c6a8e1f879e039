namespace SolmeMex
{
    /// <summary>
    /// What PlotData.PopulatePlot put into the series: the time unit (1, 60 or 3600 s), the value
    /// ranges of both axes (infinite without points), the newest time stamp (NaN without points), the
    /// window width in s and the number of points.
    /// </summary>
    class LoggingWindow
    {
        public double timeAxisPrescaler;
        public double max_prim, min_prim;
        public double max_sec, min_sec;
        public double max_ts;
        public double len_ts;
        public int dpCount;
    }
}
