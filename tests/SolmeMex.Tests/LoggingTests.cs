/*
 * Exercises the program's logging on a TestDevice: the live plot, CSV-style export, reopening an
 * earlier log, zipped support export, flash logging sets and the logging callback. Most tests
 * start from OpenShown, which clears the remembered axis settings in Settings.Default before a
 * TestDevice is built and its owner window shown, because those settings are global and outlive
 * each test. Work done on other threads (samples, loading, flash logging) is observed by polling
 * with TestDevice.WaitFor, whose bool result is asserted. One test calls a private callback of
 * VariableCollection by reflection to feed logged values directly.
 */
using System.IO.Packaging;
using PriviDex.ValnedorIntLib;
using OxyPlot.Series;
using SolmeMex.Properties;

namespace SolmeMex.Tests;

/// <summary>
/// Logging (live plot, saved and earlier logs, support export, flash logging) through propLogging,
/// LoggingControl and the logging data classes as the program joins them, against the device stand-in.
/// </summary>
public class LoggingTests
{
    /// <summary>
    /// Variable IDs as uint, the type LoggingVariable.ID has and the text the axis settings store.
    /// </summary>
    const uint ActualSpeed = (uint)ValnedorIntVarList.VL_IDS.VL_ACTUALSPEED;
    const uint SpeedReference = (uint)ValnedorIntVarList.VL_IDS.VL_SPEEDREF;

    static TestDevice OpenShown()
    {
        // No remembered axes: the control puts the first variable on axis 1 and the second on axis 2.
        Settings.Default.Axis1Variables_ids = "";
        Settings.Default.Axis2Variables_ids = "";
        // Only the test device is built here; the settings must already be cleared when it creates
        // the logging control.
        var t = new TestDevice();
        // Showing the window makes its buttons visible, which PerformClick needs: on a button that
        // cannot be selected it does nothing.
        t.Owner.Show();
        return t;
    }

    /// <summary>
    /// Searches all nested controls and takes the first match; a missing name throws
    /// IndexOutOfRangeException.
    /// </summary>
    static void Click(Control parent, string name) => ((Button)parent.Controls.Find(name, true)[0]).PerformClick();

    [Fact]
    public void LiveSamplesReachTheSeriesOfTheChosenAxis()
    {
        using var t = OpenShown();
        var vars = t.Device.LoggingDataObject.LoggingVariables;
        // Row indices of the grid are taken from LoggingVariables, so the test relies on grid rows
        // following that list's order.
        int speedRef = vars.FindIndex(v => v.ID == SpeedReference);
        int speed = vars.FindIndex(v => v.ID == ActualSpeed);
        var grid = (DataGridView)t.LoggingControl.Controls.Find("dgv_variables", true)[0];
        // Writing the axis cell is what moves a variable to that axis.
        grid.Rows[speed].Cells["colAxis"].Value = "1";
        grid.Rows[speedRef].Cells["colAxis"].Value = "2";

        // With one variable per axis, each setting holds just that variable's ID as text.
        Assert.Equal(ActualSpeed.ToString(), Settings.Default.Axis1Variables_ids);
        Assert.Equal(SpeedReference.ToString(), Settings.Default.Axis2Variables_ids);
        // Axis 1 series plot against the Y axis keyed "ax_prim", axis 2 series against "ax_sec".
        Assert.Equal("ax_prim", t.LoggingControl.active_vars_axis1.Single().series.YAxisKey);
        LineSeries series = t.LoggingControl.active_vars_axis2.Single(v => v.VarIndex == speedRef).series;
        Assert.Equal("ax_sec", series.YAxisKey);
        int before = t.Device.Default.SpeedReference;
        // Shifting the reference by a value it did not hold before (here +123) lets the wait
        // recognise a point produced after this change.
        t.Device.Default.SpeedReference = before + 123;
        Assert.True(TestDevice.WaitFor(() => series.Points.Any(p => p.Y == before + 123)));

        // Both variables on axis 1: the plot still gets its points.
        grid.Rows[speedRef].Cells["colAxis"].Value = "1";
        // Moving the only axis 2 variable to axis 1 leaves the axis 2 list empty.
        Assert.Empty(t.LoggingControl.active_vars_axis2);
        // Fetched again from axis 1, because the earlier series came from the axis 2 list.
        series = t.LoggingControl.active_vars_axis1.Single(v => v.VarIndex == speedRef).series;
        t.Device.Default.SpeedReference = before + 456;
        Assert.True(TestDevice.WaitFor(() => series.Points.Any(p => p.Y == before + 456)));
        // Device values carry over to later tests, so the reference is set back.
        t.Device.Default.SpeedReference = before;
    }

    [Fact]
    public void ExportWritesTheChosenSpanWithOneColumnPerVariable()
    {
        using var t = OpenShown();
        LoggingData log = t.Device.LoggingDataObject;
        // The span below ends at 1.5 s, so the log must already hold samples past it.
        Assert.True(TestDevice.WaitFor(() => log.NewestTs > 1.6));
        string file = Path.GetTempFileName();

        // From 0.5 s to 1.5 s in steps of 0.1 s, both ends included: 11 rows, checked below.
        log.ExportData(file, 0.5, 1.5, 0.1);

        string[] lines = File.ReadAllLines(file);
        // Header row: "Time [s]" and then "Name [Unit]" for each logging variable, separated by
        // tabs.
        Assert.Equal(new[] { "Time [s]" }.Concat(log.LoggingVariables.Select(v => v.Name + " [" + v.Unit + "]")), lines[0].Split('\t'));
        // Times are written without trailing zeros, so 1.0 s appears as "1".
        Assert.Equal(new[] { "0.5", "0.6", "0.7", "0.8", "0.9", "1", "1.1", "1.2", "1.3", "1.4", "1.5" }, lines.Skip(1).Select(l => l.Split('\t')[0]));
        // Every data row has the time plus one column per variable, e.g. 5 variables give 6
        // columns.
        Assert.All(lines.Skip(1), l => Assert.Equal(log.LoggingVariables.Count + 1, l.Split('\t').Length));
    }

    [Fact]
    public void EarlierLogReopensFromTheTempFolder()
    {
        using var t = OpenShown();
        // Enabled so that b_reset can be clicked; PerformClick has no effect on a disabled button.
        t.Device.Logging.EnableReset = true;
        LoggingData earlier = t.Device.LoggingDataObject;
        Assert.True(TestDevice.WaitFor(() => earlier.NewestTs > 1));
        // Reset starts a new live log; the earlier one stays complete in its file.
        Click(t.LoggingControl, "b_reset");
        // The reset gives the device a new LoggingData object, while the old reference still names
        // the earlier file.
        Assert.NotSame(earlier, t.Device.LoggingDataObject);
        var file = new TempLogFile(earlier.TemporaryFileName);
        // Live logs are kept as *.log files in a SolmeMex folder under the user's temp path.
        Assert.Contains(earlier.TemporaryFileName, Directory.GetFiles(Path.Combine(Path.GetTempPath(), "SolmeMex"), "*.log"));
        Assert.Equal(earlier.NewestTs, file.LogDuration.TotalSeconds, 0.001); // TimeSpan keeps whole milliseconds

        // Reset is turned off again before the earlier file is loaded through SetTempLogFile,
        // which reports success as true.
        t.Device.Logging.EnableReset = false;
        Assert.True(t.Device.Logging.SetTempLogFile(file.FilePath));

        LineSeries series = t.LoggingControl.active_vars_axis1[0].series;
        Assert.True(series.Points.Count > 5);
        // The loaded log reaches the plot: its last point lies within 0.1 s of the earlier log's
        // end, e.g. NewestTs 1.23 allows X from 1.13 to 1.23.
        Assert.InRange(series.Points.Max(p => p.X), earlier.NewestTs - 0.1, earlier.NewestTs);
    }

    [Fact]
    public void SupportExportZipsTheLogs()
    {
        using var t = OpenShown();
        Assert.True(TestDevice.WaitFor(() => t.Device.LoggingDataObject.NewestTs > 1));
        // A new directory with a random name under the temp path receives the exported logs.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // Writes the logs into dir; the zip below is made from the *.log files found there.
        t.Device.Logging.exportLogFiles(60, dir);
        var zip = new ZipFile(dir + ".zip");
        zip.Open();
        zip.Zip(dir, "*.log");
        // Closing finishes the zip before it is opened again for reading below.
        zip.Close();

        using Package package = Package.Open(dir + ".zip", FileMode.Open, FileAccess.Read);
        // In the zip the part name carries '_' where the log's file name has '#', so the name is
        // changed the same way before matching.
        string name = Path.GetFileName(t.Device.LoggingDataObject.TemporaryFileName).Replace('#', '_');
        PackagePart part = package.GetParts().Single(p => p.Uri.ToString().EndsWith("/" + name));
        using var reader = new StreamReader(part.GetStream());
        Assert.StartsWith("Time [s]", reader.ReadLine());
        // Besides the header the file holds at least one data line.
        Assert.NotNull(reader.ReadLine());
    }

    [Fact]
    public void FlashLoggingListsTheSetsAndShowsOneInThePlot()
    {
        using var t = OpenShown();
        Click(t.LoggingControl, "b_flashLogging");
        // Single also asserts that exactly one flash logging window is open.
        frmFlashLogging form = Application.OpenForms.OfType<frmFlashLogging>().Single();
        // The window is closed in finally even when an assert fails, so a later test's Single
        // finds only its own window.
        try
        {
            var list = (ListView)form.Controls.Find("lv_flashLogging", true)[0];
            var startStop = (Button)form.Controls.Find("b_startLogging", true)[0];
            // Record a set: resume flash logging for a while, then pause it.
            startStop.PerformClick();
            // The button is enabled with "Pause logging" once flash logging runs.
            Assert.True(TestDevice.WaitFor(() => startStop.Enabled && startStop.Text == "Pause logging"));
            // The condition is never true, so this only waits 1.5 s; the false it returns is
            // ignored.
            TestDevice.WaitFor(() => false, 1500);
            startStop.PerformClick();
            // After the pause the recorded set appears in the list, its FlashLoggingData held in
            // the item's Tag.
            Assert.True(TestDevice.WaitFor(() => list.Items.Count > 0 && list.Items[0].Tag is FlashLoggingData));

            var set = (FlashLoggingData)list.Items[0].Tag;
            // The selected item is the set that b_loadFlashLogging loads.
            list.Items[0].Selected = true;
            // A read aborted at once leaves the set unread and the flash logging free again.
            Assert.True(form.FlashLogging.ReadDataset(set));
            form.FlashLogging.Abort();
            // Waits until the aborted read has let go before loading starts.
            Assert.True(TestDevice.WaitFor(() => !form.FlashLogging.IsBusy));
            Click(form, "b_loadFlashLogging");

            // Loading runs in the background; the set's status turns Loaded once it is done.
            Assert.True(TestDevice.WaitFor(() => set.Status == FlashLoggingData.LoggingSetStatus.Loaded));
            // The device sends several samples a call and records one every 200 ms: each is a row.
            set.WriteRemainingData();
            // The file written from the set reads back with a 200 ms interval, compared to 0
            // decimal places.
            Assert.Equal(200, new LoggingData(set.TemporaryFileName).LogIntervalMs, 0);
            LineSeries series = t.LoggingControl.active_vars_axis1[0].series;
            // The loaded set appears in the logging control's axis 1 series.
            Assert.True(TestDevice.WaitFor(() => series.Points.Count > 0));
        }
        finally
        {
            form.Close();
        }
    }

    [Fact]
    public void LoggedIdsChangingAtTheSameCountReachTheirOwnVariables()
    {
        using var t = new TestDevice();
        // Polling and logging are switched off so only the two calls below bring values to the
        // variables.
        t.Device.DisablePolling();
        VariableCollection vc = t.Device.VarCollection;
        vc.DisableLogging();
        // The collection of variables flagged for logging; its first two are used.
        var logged = vc.VarCollection(PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_LOGGING);
        Variable a = logged[0], b = logged[1];
        var seen = new List<(Variable, uint)>();
        // Values may be reported on another thread, so the list is used only under its lock, here
        // and in the wait below.
        VariableValueChangedFunc record = (v, value) => { lock (seen) seen.Add((v, value.ULInteger)); };
        a.evnt_ValueChanged += record;
        b.evnt_ValueChanged += record;
        // The callback is private and reached by reflection; the ! is there because GetMethod
        // returns null when no such method exists.
        var callback = typeof(VariableCollection).GetMethod("loggingAsyncCallBack", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        // Passes a zero handle, a count of 2, the two ids and their values in the same order, just
        // as the callback's parameters are listed.
        void Log(Variable first, uint value1, Variable second, uint value2) => callback.Invoke(vc, new object[] { IntPtr.Zero, 2u, new[] { first.Id, second.Id },
            new[] { new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion { ULInteger = value1 }, new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion { ULInteger = value2 } } });

        // The same two ids in the other order: each value goes to the variable of its id.
        Log(a, 0x1001, b, 0x1002);
        Log(b, 0x1003, a, 0x1004);
        // Passes only when the second call's values land on their own ids: a gets 0x1004 and b
        // gets 0x1003.
        Assert.True(TestDevice.WaitFor(() => { lock (seen) return seen.Contains((a, 0x1004u)) && seen.Contains((b, 0x1003u)); }));
    }

    [Fact]
    public void LoadAllGoesOnPastASetAlreadyShown()
    {
        using var t = OpenShown();
        Click(t.LoggingControl, "b_flashLogging");
        frmFlashLogging form = Application.OpenForms.OfType<frmFlashLogging>().Single();
        try
        {
            var list = (ListView)form.Controls.Find("lv_flashLogging", true)[0];
            var startStop = (Button)form.Controls.Find("b_startLogging", true)[0];
            var loadAll = (Button)form.Controls.Find("b_loadAll", true)[0];
            // Two sets are recorded: each pass waits for the paused state, resumes for about a
            // second, pauses, and waits until the list holds at least i + 1 items.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(TestDevice.WaitFor(() => startStop.Enabled && startStop.Text == "Resume logging"));
                startStop.PerformClick();
                Assert.True(TestDevice.WaitFor(() => startStop.Enabled && startStop.Text == "Pause logging"));
                TestDevice.WaitFor(() => false, 1000);
                startStop.PerformClick();
                Assert.True(TestDevice.WaitFor(() => list.Items.Count > i && list.Items[0].Tag is FlashLoggingData));
            }
            // The list of sets is read by reference, so the waits below see status changes as
            // loading goes on.
            List<FlashLoggingData> sets = form.FlashLogging.LoggingSets;
            list.Items[0].Selected = true;
            Click(form, "b_loadFlashLogging");
            // First one set is loaded alone, leaving it Loaded when Load all is pressed.
            Assert.True(TestDevice.WaitFor(() => sets[0].Status == FlashLoggingData.LoggingSetStatus.Loaded && loadAll.Enabled));

            loadAll.PerformClick();
            // Load all must load every set, also those after a set that was already Loaded.
            Assert.True(TestDevice.WaitFor(() => sets.All(s => s.Status == FlashLoggingData.LoggingSetStatus.Loaded)));
        }
        finally
        {
            form.Close();
        }
    }
}
