using System.Globalization;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using PriviDex.ValnedorIntLib;

namespace SolmeMex.Tests;

public class CompressorMapTests
{
    /// <summary>
    /// The path is built from the test assembly's base directory, so the example map must be in an
    /// Examples folder next to the test binaries.
    /// </summary>
    static readonly string MapFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples", "CompressorMap.txt");

    /// <summary>
    /// Both views are put on the owner form and given to the device's own map, which fills pvMap
    /// with the map curves and pvPower with the power chart that holds the live operating-point
    /// cross.
    /// </summary>
    static propCompressorMap MapWithPlots(TestDevice t, out PlotView pvMap, out PlotView pvPower)
    {
        pvMap = new PlotView();
        pvPower = new PlotView();
        t.Owner.Controls.Add(pvMap);
        t.Owner.Controls.Add(pvPower);
        t.Device.CompressorMap.setPlot(pvMap, pvPower);
        return t.Device.CompressorMap;
    }

    [Fact]
    public void MapLoadsAndOperatingPointFollowsSpeedAndPower()
    {
        using var t = new TestDevice();
        var map = MapWithPlots(t, out var pvMap, out var pvPower);
        // A good load returns true, keeps the path and builds one series per speed line, of which
        // "30 krpm" is one.
        Assert.True(map.loadCompressorMap(MapFile));
        Assert.Equal(MapFile, map.CompressorMapFilePath);
        Assert.Contains(pvMap.Model.Series, s => s.Title == "30 krpm");

        t.Device.Default.SpeedReference = 20000;
        t.Device.Default.Start = true;
        // Waits until the map has caught up with the running motor: speed above 10000 rpm and
        // equal to the device's ActualSpeed, and power equal to the VL_OUTPUTPOWER value read from
        // the device.
        Assert.True(TestDevice.WaitFor(() => map.Speed > 10000 && map.Speed == t.Device.Default.ActualSpeed
            && map.OutputPower == t.Device.VariableValueByID((uint)ValnedorIntVarList.VL_IDS.VL_OUTPUTPOWER), 30000));
        // The example's motor losses are 0.01·krpm² + 0.1·krpm; the live cross shows the compressor power.
        double krpm = map.Speed / 1000;
        // At 20 krpm, for example, the loss is 0.01·400 + 0.1·20 = 6; both checks compare to six
        // decimal places.
        Assert.Equal(0.01 * krpm * krpm + 0.1 * krpm, map.MotorLoss, 6);
        Assert.Equal(map.OutputPower - map.MotorLoss, map.CompPower, 6);
        // The cross series is found by its marker, and it holds one point only: the current
        // massflow against the compressor power.
        var cross = pvPower.Model.Series.OfType<LineSeries>().First(s => s.MarkerType == MarkerType.Cross);
        Assert.Equal(new DataPoint(map.Massflow, map.CompPower), cross.Points.Single());
        // Stops the motor so that the device is left stopped.
        t.Device.Default.Start = false;
    }

    [Fact]
    public void FileThatIsNotAMapIsRejected()
    {
        using var t = new TestDevice();
        var map = MapWithPlots(t, out var pvMap, out _);
        Assert.True(map.loadCompressorMap(MapFile));
        // The series count after a good load is kept to show later that a reload does not add
        // curves.
        int series = pvMap.Model.Series.Count;

        string file = Path.GetTempFileName();
        // A header and one data row, text that reads as numbers but holds no map sections.
        File.WriteAllText(file, "time\tspeed\n0\t1000\n");
        Assert.False(map.loadCompressorMap(file));
        // A failed load puts the path back to the placeholder text.
        Assert.Equal("Select Compressor Map File", map.CompressorMapFilePath);
        // A map cut off before its last sections is no map either.
        File.WriteAllLines(file, File.ReadAllLines(MapFile).Take(20));
        Assert.False(map.loadCompressorMap(file));
        File.Delete(file);

        // The curves of the earlier map are replaced, not stacked.
        Assert.True(map.loadCompressorMap(MapFile));
        // The same count as after the first load means that the old curves were removed.
        Assert.Equal(series, pvMap.Model.Series.Count);
    }

    [Fact]
    public void MapNumbersAreReadWithTheirDecimalPointInACommaCulture()
    {
        using var t = new TestDevice();
        var map = MapWithPlots(t, out var pvMap, out _);
        var culture = CultureInfo.CurrentCulture;
        // de-DE takes ',' as the decimal separator and '.' as a group separator, so reading with
        // the current culture would turn "1.5" into 15 and the load would fail or read wrong
        // values.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.True(map.loadCompressorMap(MapFile));
        }
        finally
        {
            // Restored in finally, so that even a throwing load leaves later tests on the thread's
            // earlier culture.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Contains(pvMap.Model.Series, s => s.Title == "30 krpm");
    }

    /// <summary>
    /// Presses a picker button of the settings form; the modal picker that opens is driven one step
    /// a timer tick, and the last step presses Select.
    /// </summary>
    static frmSelectDeviceVariable Pick(Form settings, string button, params Action<ComboBox, ComboBox>[] steps)
    {
        // Holds the last picker found, so the caller can check after the click that it was closed
        // and disposed.
        frmSelectDeviceVariable picker = null;
        int step = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            // The picker is looked up anew on each tick, and ticks before it has opened do
            // nothing.
            picker = Application.OpenForms.OfType<frmSelectDeviceVariable>().FirstOrDefault();
            if (picker == null)
                return;
            // Only one step runs per tick, so each step runs after the picker has handled the
            // messages from the step before; once all steps are done, the timer stops and Select
            // is pressed.
            if (step < steps.Length)
                steps[step++]((ComboBox)picker.Controls.Find("cb_device", true)[0], (ComboBox)picker.Controls.Find("cb_variable", true)[0]);
            else
            {
                timer.Stop();
                ((Button)picker.Controls.Find("b_select", true)[0]).PerformClick();
            }
        };
        // The timer starts before the click because PerformClick does not return until the modal
        // picker has closed.
        timer.Start();
        ((Button)settings.Controls.Find(button, true)[0]).PerformClick();
        return picker;
    }

    [Fact]
    public void AuxiliaryVariablePickedFromSensorUnitIsScaledAndLogged()
    {
        using var t = new TestDevice();
        var map = MapWithPlots(t, out _, out _);
        using var settings = new frmCompressorMapSettings(t.Device);
        settings.Show();
        // Device 1, the sensor unit, is connected as auxiliary device from the picker's list.
        var picker = Pick(settings, "b_selectMassflow",
            (devices, vars) => devices.SelectedIndex = 1,
            (devices, vars) =>
            {
                // The variable is found by its shown text; if it is missing, FindIndex gives -1
                // and no variable is selected.
                vars.SelectedIndex = vars.Items.Cast<object>().ToList().FindIndex(v => v.ToString() == "Analog input 1");
                var scale = (TextBox)vars.Parent.Controls.Find("tb_scaleFactor", true)[0];
                // Focus goes into the scale box and back out to the variable list, as a user who
                // types the factor and leaves the box.
                scale.Focus();
                scale.Text = "0.02";
                vars.Focus();
            });
        Variable mV = map.MassflowVariable;
        // The only connected auxiliary device is the one the variable belongs to.
        Assert.Same(t.Device.auxDevices.Single(), mV.CelDevice);
        Assert.Equal(0.02, map.MassflowScaleFactor);
        Assert.True(picker.IsDisposed);
        // The picked variable is added to logging under its own name.
        Assert.Contains(t.Device.LoggingDataObject.LoggingVariables, v => v.Name == mV.Name);

        t.Device.Default.SpeedReference = 20000;
        t.Device.Default.Start = true;
        // The map's massflow is the variable's cached value times the 0.02 scale factor, and it
        // must be above 10 while the motor runs.
        Assert.True(TestDevice.WaitFor(() => map.Massflow > 10 && map.Massflow == mV.CacheFltValue * 0.02, 30000));
        t.Device.Default.Start = false;

        // Select on "No variables" (the converter has no mV or g/s variable) clears the choice.
        Pick(settings, "b_selectMassflow", (devices, vars) => devices.SelectedIndex = 0);
        // Select with device 0 and no variable clears the choice and takes the variable back out
        // of logging.
        Assert.Null(map.MassflowVariable);
        Assert.DoesNotContain(t.Device.LoggingDataObject.LoggingVariables, v => v.Name == mV.Name);
        Assert.Equal("Select Variable", settings.Controls.Find("tb_massflowVar", true)[0].Text);
    }

    [Fact]
    public void ClosingTheConverterTakesTheAuxiliaryVariablesOutOfItsLogging()
    {
        using var t = new TestDevice();
        var map = MapWithPlots(t, out _, out _);
        using var settings = new frmCompressorMapSettings(t.Device);
        settings.Show();
        // Only the device is chosen; Select still leaves a variable in MassflowVariable, whose
        // name is read next.
        Pick(settings, "b_selectMassflow", (devices, vars) => devices.SelectedIndex = 1);
        string name = map.MassflowVariable.Name;
        // Closes and reopens the converter, then rebuilds the logging list, which must no longer
        // hold the auxiliary variable.
        t.Device.closeDevice(false, true);
        Assert.Equal(LanbezaDevice.CP_STATUS_VALUES.CP_OK, t.Device.openDevice(0, t.Owner));
        t.Device.ResetLoggingObject();   // as the logging page's Reset
        Assert.DoesNotContain(t.Device.LoggingDataObject.LoggingVariables, v => v.Name == name);
    }

    [Fact]
    public void PageShowsTheMapValuesAgainAfterAReconnect()
    {
        using var w = new MainWindow();
        var f = w.F;
        f.mi_reconnect.PerformClick();
        // A reconnect through the menu has to finish, and Start has to be enabled, before the
        // speed reference is set.
        Assert.True(TestDevice.WaitFor(() => w.Device.FullyConnected && f.b_start.Enabled));
        f.nud_speedRef.Value = 3000;
        // The page label starts with "Speed: " followed by the number, which is read as the second
        // space-separated word.
        f.b_start.PerformClick();
        // The map takes at most one change every 100 ms, so the shown speed may stop a little below 3000 rpm.
        Assert.True(TestDevice.WaitFor(() => f.lab_compressorMapValues.Text.StartsWith("Speed: ") && double.Parse(f.lab_compressorMapValues.Text.Split(' ')[1]) > 2500, 20000));
        w.StopMotor();
    }

    [Fact]
    public void PickerDisposedAsAFormNoLongerFollowsTheDeviceList()
    {
        using var t = new TestDevice();
        // Made as a form that is never shown, then disposed before the device list changes.
        var picker = new frmSelectDeviceVariable("Select variable for Massflow", t.Device, null, "g/s", 1, 0);
        var devices = (ComboBox)picker.Controls.Find("cb_device", true)[0];
        var listed = devices.Items.Cast<object>().Select(d => d.ToString()).ToList();
        picker.Dispose();
        // Connecting the sensor unit raises the device-list event.
        Assert.NotNull(t.Device.ConnectAuxDevice(1, t.Owner));
        // The names listed before the dispose are still all there, so the disposed picker no
        // longer handled the device-list event.
        Assert.Equal(listed, devices.Items.Cast<object>().Select(d => d.ToString()));
    }
}
