namespace SolmeMex
{
    /// <summary>
    /// One plotted variable in PlotData: its logging column (negative for none) and its values,
    /// indexed like PlotData's time stamp ring.
    /// </summary>
    class PlotChannel
    {
        public int ChannelId = -1;
        public double[] plotDataBuffer = new double[PlotData.PLOTDATA_BUFSIZE];
    }
}
