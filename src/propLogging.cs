/*
 * Plots logged variables with OxyPlot from one of three sources: the device's live logging object,
 * a log file reopened from disk, or a flash logging dataset. setPlot builds the model, the time
 * axis and two value axes and starts a 100 ms timer, and it must run before setInverter, whose
 * live reset writes to logCntrl and pmmodel. Each reset swaps _plotData for the chosen source and
 * lets the LoggingControl reapply its default variables. updatePlot asks _plotData for a window of
 * points and rescales the axes. A user pan or zoom on an axis turns its auto mode off through the
 * AxisChanged handlers, while lockZoom hides zooms made by this class.
 */
using PriviDex.ValnedorIntLib;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.WindowsForms;

using System.Diagnostics;
using System.Threading;

namespace SolmeMex;

internal class propLogging : IDisposable
{
	/// <summary>
	/// Point limit passed to PopulatePlot on every redraw.
	/// </summary>
	const int MAX_PLOT_POINTS = 256;


	// Private constructor fields
	private PlotView plot;              // A reference to the plotView on the control panel
	private PlotModel pmmodel;          // OxyPlot related
	private LinearAxis ax_primary;
	private LinearAxis? ax_secondary;
	private LinearAxis ax_time;
	private LoggingControl logCntrl;
	private LanbezaDevice? _celDev;

	private LoggingData? _restoredLoggingData;
	private FlashLogging? _flashLog;
	private PlotData? _plotData;

	private System.Windows.Forms.Timer? _plotUpdateTimer;
	private DateTime _lastPlotUpdate = DateTime.Now;
	/// <summary>
	/// Seconds per time-axis unit as reported by the last plot window: 1 for seconds, 60 for
	/// minutes, anything else is shown as hours. For example, with 60 an axis value of 2.5 means
	/// 150 s. The value -1 means no window has been drawn yet.
	/// </summary>
	double plotAxisPrescaler = -1; 
	/// <summary>
	/// Prescaler in force at the last zoom, used to carry a manual time range over into new units.
	/// </summary>
	double prevAxisPrescaler;
	/// <summary>
	/// Last window's max_ts. A change forces a redraw even when the units stay the same.
	/// </summary>
	double prevMaxTs = -1;
	bool sameUnit;
	/// <summary>
	/// True while updatePlot zooms the axes itself, so the AxisChanged handlers do not read those
	/// zooms as user input.
	/// </summary>
	bool lockZoom = false;

	/// <summary>
	/// The timer redraws only while this is true.
	/// </summary>
	private bool _loggingActive;

	public event VoidFunction? evnt_LoggingReset;

	public event DebugMessageFunction? evnt_DebugLoggingMessage;

	enum LogType
	{
		LIVE,
		LOCAL_FILE,
		FLASH
	}

	public propLogging()
	{
		_loggingActive = false;
	}
	~propLogging()
	{
		LanbezaDevice.Log("Destruct logging properties");
		LanbezaDevice.DisposeObject(this);
	}
	void IDisposable.Dispose()
	{
		LanbezaDevice.Log("Dispose logging properties.");
		// Unhooked so the device no longer calls into this object after disposal.
		if (_celDev != null)
			_celDev.evnt_LoggingObjectReseted -= evnthndl_LoggingObjectReseted;
		// Since the axes and the model are "owned by someone else" we don't need to dispose them
		ax_primary = null!;
		ax_secondary = null!;
		ax_time = null!;
		pmmodel = null!;
		LanbezaDevice.DisposeObject(_plotUpdateTimer);
		_plotUpdateTimer = null;

		LanbezaDevice.DisposeObject(_restoredLoggingData);
		_restoredLoggingData = null;
		LanbezaDevice.DisposeObject(_plotData);
		_plotData = null;

		LanbezaDevice.Log("Dispose logging properties done.");
	}

	/// <summary>
	/// Binds the device, creates the flash reader for it and shows its live logging object at once.
	/// </summary>
	public void setInverter(LanbezaDevice celDev)
	{
		_celDev = celDev;
		_celDev.evnt_LoggingObjectReseted += evnthndl_LoggingObjectReseted;
		_flashLog = new FlashLogging(celDev);
		_flashLog.evnt_DebugLoggingMessage += _flashLog_evnt_DebugLoggingMessage;
		reset(LogType.LIVE);
	}

	private void _flashLog_evnt_DebugLoggingMessage(object? sender, DebugMessage DbgMsg)
	{
		evnt_DebugLoggingMessage?.Invoke(sender, DbgMsg);
	}

	public bool EnableReset { set => logCntrl.EnableReset = value; }

	/// <summary>
	/// Asks for confirmation only while reset is enabled on the control. If the user declines, the
	/// current source stays and false is returned.
	/// </summary>
	public bool SetTempLogFile(string filePath)
	{
		if (!logCntrl.EnableReset || (MessageBox.Show("Current logging data will be lost and data logging will be disabled. Do you want to continue?", "Reset Logging", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes))
		{
			reset(LogType.LOCAL_FILE, filePath);
			return true;
		}
		return false;
	}
	void reset(LogType logType)
	{
		reset(logType, null, null);
	}
	void reset(LogType logType, FlashLoggingData flData)
	{
		reset(logType, null, flData);
	}
	void reset(LogType logType, string? logFile)
	{
		reset(logType, logFile, null);
	}
	/// <summary>
	/// _loggingActive stays false and any restored file data is released before the new source is
	/// built. The LIVE case needs _celDev, so it can only run after setInverter. The LOCAL_FILE and
	/// FLASH cases assert that their argument was passed.
	/// </summary>
	void reset(LogType logType, string? logFile, FlashLoggingData? flData)
	{
		_loggingActive = false;
		// Setting -1 makes the next updatePlot see a changed prescaler, so it sets the time unit
		// again and rescales.
		plotAxisPrescaler = -1;
		LanbezaDevice.DisposeObject(_restoredLoggingData);
		_restoredLoggingData = null;
		switch (logType)
		{
			case LogType.LIVE:
				logCntrl.PanelText = "Logging control";
				LanbezaDevice.DisposeObject(_plotData);
				_plotData = new PlotData(_celDev!.LoggingDataObject);
				break;

			case LogType.LOCAL_FILE:
				Debug.Assert(logFile != null);
				_restoredLoggingData = new LoggingData(logFile);
				LanbezaDevice.DisposeObject(_plotData);
				_plotData = new PlotData(_restoredLoggingData);

				TempLogFile tmpFile = new TempLogFile(logFile);

				logCntrl.PanelText = "Logging control - " + tmpFile.ToString();
				logCntrl.SetMaxDisplayTime();
				break;
			case LogType.FLASH:
				Debug.Assert(flData != null);
				LanbezaDevice.DisposeObject(_plotData);
				_plotData = new PlotData(flData);
				logCntrl.PanelText = "Logging control - " + flData.Description;
				logCntrl.SetMaxDisplayTime();
				break;
		}


		// Default variables are applied to the data object of the PlotData just created.
		logCntrl.ResetAndDisplayDefaultVariables(pmmodel, _plotData!.LoggingDataObject, _flashLog);
		_lastPlotUpdate = DateTime.Now;
		// logFile is null for both LIVE and FLASH, so the timer keeps redrawing in those cases.
		// Only LOCAL_FILE leaves it off.
		_loggingActive = logFile == null; // enable live logging again, if we create a new live logging
	}

	public void setPlot(PlotView plot, LoggingControl logCntrl)
	{
		pmmodel = new PlotModel();
		Legend pmleg = new Legend();
		pmleg.LegendSymbolLength = 30.0;
		pmleg.LegendPosition = LegendPosition.LeftTop;
		pmmodel.Legends.Add(pmleg);
		pmmodel.IsLegendVisible = false;
		pmmodel.MouseDown += pmMouseDownEventHandler;

		ax_time = new LinearAxis();
		ax_time.Title = "Time";
		ax_time.Unit = "s";
		ax_time.MajorGridlineStyle = LineStyle.Solid;
		ax_time.MinorGridlineStyle = LineStyle.Dot;
		ax_time.Position = AxisPosition.Bottom;
		ax_time.AxisChanged += timeaxisChanged;
		// Keeps the time axis from being panned below zero.
		ax_time.AbsoluteMinimum = 0.0;
		pmmodel.Axes.Add(ax_time);

		ax_primary = new LinearAxis();
		ax_primary.MajorGridlineStyle = LineStyle.Solid;
		ax_primary.MinorGridlineStyle = LineStyle.Dot;
		ax_primary.Position = AxisPosition.Left;
		// The keys name the two value axes within the model.
		ax_primary.Key = "ax_prim";
		ax_primary.TitleColor = OxyColors.Blue;
		ax_primary.TextColor = OxyColors.Blue;
		ax_primary.AxisChanged += primaxisChanged;
		pmmodel.Axes.Add(ax_primary);

		ax_secondary = new LinearAxis();
		ax_secondary.MajorGridlineStyle = LineStyle.Solid;
		ax_secondary.MinorGridlineStyle = LineStyle.Dot;
		ax_secondary.Position = AxisPosition.Right;
		ax_secondary.Key = "ax_sec";
		ax_secondary.TitleColor = OxyColors.Red;
		ax_secondary.TextColor = OxyColors.Red;
		ax_secondary.AxisChanged += secaxisChanged;
		pmmodel.Axes.Add(ax_secondary);

		plot.Model = pmmodel;
		plot.BackColor = System.Drawing.SystemColors.Control;


		this.logCntrl = logCntrl;
		this.logCntrl.AxisTitleChanged += logCntrl_AxisTitleChanged;
		this.logCntrl.UpdatePlot += logCntrl_UpdatePlot;
		this.logCntrl.SaveRequested += logCntrl_SaveRequested;
		this.logCntrl.Reset += logCntrl_Reset;
		this.logCntrl.DisplayFlashDataset += logCntrl_DisplayFlashLoggingDataset;

		this.plot = plot;
		// Disable plotting visual for now
		this.plot.Enabled = false;





		// A Windows Forms timer, so its ticks run on the UI thread.
		_plotUpdateTimer = new System.Windows.Forms.Timer();
		_plotUpdateTimer.Interval = 100;
		_plotUpdateTimer.Tick += updatePlotTimer_Tick;
		_plotUpdateTimer.Enabled = true;
	}


	/// <summary>
	/// Redraws only in auto time mode, only while logging is active, and only when at least 100 ms
	/// have passed since any redraw. It passes false, so nothing is replotted unless the window or
	/// its units changed.
	/// </summary>
	private void updatePlotTimer_Tick(object? sender, EventArgs e)
	{
		if (logCntrl.AutoTimeaxis)
			if (DateTime.Now.Subtract(_lastPlotUpdate) >= TimeSpan.FromMilliseconds(100))
				if (_loggingActive)
					updatePlot(false);
	}

	/// <summary>
	/// The plot is enabled or disabled first, and only after that is a forced replot run if one was
	/// asked for.
	/// </summary>
	private void logCntrl_UpdatePlot(object? sender, LoggingControl.UpdatePlotEventArgs e)
	{
		if (e.DisablePlot)
		{
			plot.Enabled = false; // remove and plot freeze issue
		}
		else if (e.EnablePlot)
		{
			try
			{
				plot.Enabled = true; // may not work, workaround for plot freeze issue
			}
			catch
			{

			}
		}

		if (e.UpdatePlot)
			updatePlot(true);
	}

	/// <summary>
	/// Calls from other threads are re-run on the plot's thread through Invoke, and that inner call
	/// does the work.
	/// </summary>
	private void updatePlot(bool forceReplot)
	{
		if (plot != null && _plotData != null)
		{
			if (plot.InvokeRequired) // Means we are not handling the event in the thread the GUI element is created (required by Windows forms framework)
			{
				plot.Invoke(() =>
				{
					updatePlot(forceReplot);
				});
				return;
			}
			_lastPlotUpdate = DateTime.Now;
			double startT;
			double stopT;

			if (logCntrl.AutoTimeaxis)
			{
				// In auto mode the window ends at the newest sample and spans disp_time_s. For
				// example, newest 500 s and 120 s shown gives 380..500 s.
				stopT = _plotData.LoggingDataObject.NewestTs;
				startT = stopT - logCntrl.disp_time_s;
			}
			else
			{
				// In manual mode the visible range is turned back into seconds. For example, 2..5
				// with prescaler 60 gives 120..300 s.
				startT = ax_time.ActualMinimum * plotAxisPrescaler;
				stopT = ax_time.ActualMaximum * plotAxisPrescaler;
			}
			// Nothing is drawn unless an axis has at least one active variable.
			if (logCntrl.active_vars_axis1.Count > 0 || logCntrl.active_vars_axis2.Count > 0)
			{
				LoggingWindow lw;
				_plotData.PopulatePlot(out lw, logCntrl.active_vars_axis1, logCntrl.active_vars_axis2, MAX_PLOT_POINTS, startT, stopT);

				// With unchanged units and data and no force flag, the call ends here without
				// touching the axes.
				bool lenChanged = lw.max_ts != prevMaxTs;
				bool plotAxisPrescalerChanged = lw.timeAxisPrescaler != plotAxisPrescaler;
				if (plotAxisPrescalerChanged || lenChanged || forceReplot)
				{
					prevMaxTs = lw.max_ts;
					plotAxisPrescaler = lw.timeAxisPrescaler;
					if (plotAxisPrescalerChanged)
					{
						// 1 gives "s", 60 gives "min", and any other prescaler gives "h".
						if (plotAxisPrescaler == 1.0) // when new plot range unit is seconds
						{
							ax_time.Unit = "s";
						}
						else if (plotAxisPrescaler == 60.0)
						{
							ax_time.Unit = "min";
						}
						else
						{
							ax_time.Unit = "h";
						}
					}
					double primSpan = lw.max_prim - lw.min_prim;
					double secSpan = lw.max_sec - lw.min_sec;
					// A flat signal has zero span, so 10 % of its maximum is used instead, with a
					// floor of 1. A constant 50 gives span 5 and an axis of 49.5..50.5. A constant
					// 0 gives span 1 and an axis of -0.1..0.1.
					if (primSpan == 0)
						primSpan = Math.Max(lw.max_prim * 0.1, 1);
					if (secSpan == 0)
						secSpan = Math.Max(lw.max_sec * 0.1, 1);

					// Adds a 10 % margin on each side. For example, data from 0 to 100 gives an
					// axis of -10..110.
					double min_prim = lw.min_prim - 0.1 * primSpan;
					double max_prim = lw.max_prim + 0.1 * primSpan;
					double min_sec = lw.min_sec - 0.1 * secSpan;
					double max_sec = lw.max_sec + 0.1 * secSpan;
					// With matching units, both axes get the union of the two ranges so their
					// scales line up.
					if (sameUnit)
					{
						min_sec = min_prim = Math.Min(min_prim, min_sec);
						max_sec = max_prim = Math.Max(max_prim, max_sec);
					}


					// Axes are zoomed only when the window holds points. lockZoom keeps the
					// AxisChanged handlers from clearing the auto flags during these zooms.
					if (lw.dpCount > 0)
					{
						lockZoom = true;
						// An axis without variables has no range to zoom to.
						if (logCntrl.AutoPrimAxis && logCntrl.active_vars_axis1.Count > 0)
							ax_primary.Zoom(min_prim, max_prim);
						if (logCntrl.AutoSecAxis && logCntrl.active_vars_axis2.Count > 0)
							ax_secondary!.Zoom(min_sec, max_sec);
						ax_time.AbsoluteMinimum = 0;
						// The newest timestamp in axis units, at least 0.1 s, caps how far the
						// time axis can be panned.
						ax_time.AbsoluteMaximum = Math.Max(_plotData.LoggingDataObject.NewestTs, 0.1) / plotAxisPrescaler;

						// In auto mode the window is shown as max_ts − len_ts .. max_ts. In manual
						// mode the view is only converted when the units change: old units become
						// seconds clamped to 0..max_ts, then new units. For example, 2..5 min at a
						// new prescaler of 3600 becomes 120..300 s, then about 0.033..0.083 h.
						if (logCntrl.AutoTimeaxis)
							ax_time.Zoom((lw.max_ts - lw.len_ts) / plotAxisPrescaler, lw.max_ts / plotAxisPrescaler);
						else if (plotAxisPrescaler != prevAxisPrescaler)
							ax_time.Zoom(Math.Max(ax_time.ActualMinimum * prevAxisPrescaler, 0) / plotAxisPrescaler, Math.Min(ax_time.ActualMaximum * prevAxisPrescaler, lw.max_ts) / plotAxisPrescaler);
						prevAxisPrescaler = plotAxisPrescaler;
						lockZoom = false;
					}

					// Passing true also updates the series data, not only the layout.
					pmmodel.InvalidatePlot(true);
				}
			}
		}
	}

	private void logCntrl_AxisTitleChanged(object? sender, LoggingControl.AxisTitleChangedEventArgs e)
	{
		// This is true only when both units are equal and not empty, and only then are the two
		// value axes given a common range.
		sameUnit = e.PrimaryUnit == e.SecondaryUnit && !string.IsNullOrEmpty(e.PrimaryUnit);
		ax_primary.Unit = e.PrimaryUnit;
		ax_primary.Title = e.PrimaryTitle;
		ax_secondary!.Unit = e.SecondaryUnit;
		ax_secondary.Title = e.SecondaryTitle;
	}


	/// <summary>
	/// Ignored off the UI thread and during code-made zooms. A Reset change turns auto time mode
	/// back on, and any other change such as a pan or zoom turns it off, before a forced replot.
	/// The two value-axis handlers below work the same way.
	/// </summary>
	private void timeaxisChanged(object? s, AxisChangedEventArgs e)
	{
		if (!plot.InvokeRequired && !lockZoom)
		{
			logCntrl.AutoTimeaxis = e.ChangeType == AxisChangeTypes.Reset;
			updatePlot(true);
		}
	}

	private void primaxisChanged(object? s, AxisChangedEventArgs e)
	{
		if (!plot.InvokeRequired && !lockZoom)
		{
			logCntrl.AutoPrimAxis = e.ChangeType == AxisChangeTypes.Reset;
			updatePlot(true);
		}
	}

	private void secaxisChanged(object? s, AxisChangedEventArgs e)
	{
		if (!plot.InvokeRequired && !lockZoom)
		{
			logCntrl.AutoSecAxis = e.ChangeType == AxisChangeTypes.Reset;
			updatePlot(true);
		}
	}

	/// <summary>
	/// Left-button presses are marked handled, so the plot's default left-button action does not
	/// run. Other buttons keep their defaults.
	/// </summary>
	private void pmMouseDownEventHandler(object? s, OxyMouseDownEventArgs e)
	{
		if (e.ChangedButton != OxyMouseButton.Left)
			return;

		e.Handled = true;
	}



	private void logCntrl_SaveRequested(object? sender, EventArgs e)
	{
		if (_plotData != null)
		{
			// The dialog gets the newest timestamp and the visible range in seconds. Its sample
			// interval is scaled by 0.001 before export, so 10 becomes 0.01, the step
			// exportLogFiles uses.
			frmSaveLogging frmSaveLoggingWindow = new frmSaveLogging(_plotData.LoggingDataObject.NewestTs, ax_time.ActualMinimum * plotAxisPrescaler, ax_time.ActualMaximum * plotAxisPrescaler);
			frmSaveLoggingWindow.ShowDialog();
			if (!frmSaveLoggingWindow.cancled)
				_plotData.LoggingDataObject.ExportData(frmSaveLoggingWindow.filePath, frmSaveLoggingWindow.fromT, frmSaveLoggingWindow.untilT, frmSaveLoggingWindow.sampleInterval * 0.001);
		}
	}
	private void logCntrl_Reset(object? sender, EventArgs e)
	{
		// _restoredLoggingData is cleared before the device reset, so
		// evnthndl_LoggingObjectReseted rebuilds a live plot when that event arrives.
		LanbezaDevice.DisposeObject(_restoredLoggingData);
		_restoredLoggingData = null;
		_celDev!.ResetLoggingObject();
		evnt_LoggingReset?.Invoke(this, EventArgs.Empty);
	}

	private void logCntrl_DisplayFlashLoggingDataset(object? sender, FlashLoggingData flData)
	{
		reset(LogType.FLASH, flData);
	}

	/// <summary>
	/// A reopened file stays on screen. A live or flash view is replaced by the device's new live
	/// object.
	/// </summary>
	void evnthndl_LoggingObjectReseted(LanbezaDevice? sender, EventArgs e)
	{
		if (_restoredLoggingData == null)
		{
			reset(LogType.LIVE);
		}
	}

	/// <summary>
	/// Spends a budget of time_s seconds, newest data first. The current object is exported only if
	/// it is writable, covering its last time_rem_s seconds, and the budget shrinks by the span
	/// written. For example, time_s 600 with NewestTs 200 exports 0..200 s and leaves 400 s. '#' in
	/// file names becomes '_'.
	/// </summary>
	public void exportLogFiles(double time_s, string dest_path)
	{
		double time_rem_s = time_s;

		bool currentLoggingObjectNeedsToBeExported = false;
		string? currentLoggingSourceFileName = null;
		if (_plotData != null)
		{
			currentLoggingSourceFileName = Path.GetFileName(_plotData.LoggingDataObject.TemporaryFileName);
			currentLoggingObjectNeedsToBeExported = !_plotData.LoggingDataObject.ReadOnly;
			if (currentLoggingObjectNeedsToBeExported)
			{
				string outFileName = Path.Combine(dest_path, currentLoggingSourceFileName!.Replace('#', '_'));
				double start_s = Math.Max(0, _plotData.LoggingDataObject.NewestTs - time_rem_s);
				_plotData.LoggingDataObject.ExportData(outFileName, start_s, _plotData.LoggingDataObject.NewestTs, 0.01);
				time_rem_s -= _plotData.LoggingDataObject.NewestTs - start_s;
			}
		}


		DirectoryInfo tmpPath = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "SolmeMex"));
		List<string> fileList = new List<string>();

		// Temporary .log files are then taken in descending name order until the budget is used
		// up.
		foreach (FileInfo fileInfo in tmpPath.GetFiles("*.log"))
		{
			fileList.Add(fileInfo.Name);
		}
		fileList.Sort();
		fileList.Reverse();

		for (int i = 0; time_rem_s > 0 && i < fileList.Count; i++)
		{
			string filePath = Path.Combine(tmpPath.FullName, fileList[i]);
			// Skips the file behind the current object when that object was already exported
			// above.
			bool fileShallBeSkipped = currentLoggingObjectNeedsToBeExported && currentLoggingSourceFileName!.CompareTo(Path.GetFileName(filePath)) == 0;
			if (!fileShallBeSkipped)
			{
				string outFileName = Path.Combine(dest_path, fileList[i].Replace('#', '_'));
				LoggingData ld = new LoggingData(filePath);
				double start_s = Math.Max(0, ld.NewestTs - time_rem_s);
				ld.ExportData(outFileName, start_s, ld.NewestTs, 0.01);
				time_rem_s -= ld.NewestTs - start_s;
			}
		}
	}
}
