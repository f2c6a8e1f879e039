/*
 * Tests the motor tool windows on the test device: parameter estimation in frmParamEst, running-in
 * profiles in frmRunningIn and frmRunningInEdit, and the frequency found by FluxLinkage. Most
 * tests begin with Stopped, which stops the motor and waits for zero speed because the device
 * keeps its state from test to test. Controls are found by name through Ctl, and private members
 * such as LoadRuninProfile and the evnt_DeviceConnected field are reached by reflection. Long runs
 * are followed with TestDevice.WaitFor and generous time limits.
 */
using System.Diagnostics;
using System.Reflection;
using OxyPlot.Series;
using OxyPlot.WindowsForms;

namespace SolmeMex.Tests;

public class MotorToolsTests
{
    /// <summary>
    /// Takes the first control of that name at any depth; a missing name or a wrong type throws.
    /// </summary>
    private static T Ctl<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    /// <summary>The stand-in keeps its state from test to test: the tools start with the motor stopped.</summary>
    private static TestDevice Stopped()
    {
        var t = new TestDevice();
        t.Device.Default.Start = false;
        // Slowing down to standstill may take up to 20 s.
        Assert.True(TestDevice.WaitFor(() => t.Device.Default.ActualSpeed == 0, 20000));
        return t;
    }

    [Fact]
    public void ParamEst_TuningRunsTo100AndGivesTheValuesOfTheMotor()
    {
        using var t = Stopped();
        using var f = new frmParamEst(t.Device);
        f.Show();
        // keeps the device's acceleration ratio (the box starts at 1 krpm/s)
        Ctl<TextBox>(f, "tb_accRatio").Text = (t.Device.Parameters.AccRatioBelowSync / 1000).ToString();
        Ctl<Button>(f, "b_tune").PerformClick();
        // b_accept turns enabled once tuning has finished with results.
        Assert.True(TestDevice.WaitFor(() => Ctl<Button>(f, "b_accept").Enabled, 15000));
        // the simulated motor's own constants
        Assert.Equal(4.12e-3, f.pmFluxLinkage, 1e-7);
        Assert.Equal(1.8e-5, f.axialInertia, 1e-9);
        Assert.Equal(0.42, f.phaseResistance, 1e-6);
        Assert.Equal(16.5e-6, f.phaseInductance, 1e-9);
        Assert.Contains("16.5 uH", Ctl<Label>(f, "lab_info").Text);
        // The label rounds the values, so 0.42 Ohm is shown as "0.4 Ohm".
        Assert.Contains("0.4 Ohm", Ctl<Label>(f, "lab_info").Text);
        Ctl<Button>(f, "b_accept").PerformClick();
        // Accepting marks the results to be saved.
        Assert.True(f.doSave);
    }

    [Fact]
    public void ParamEst_ClosedWithoutAcceptGivesTheEarlierConstantsBack()
    {
        using var w = new MainWindow();
        w.Device.Default.Start = false;
        Assert.True(TestDevice.WaitFor(() => w.Device.Default.ActualSpeed == 0, 20000));
        var p = w.Device.Parameters;
        // The constants before tuning, compared with those after the window is closed.
        float flux = p.PMfluxLinkage, inertia = p.AxInertia, resistance = p.PhaseResistance, inductance = p.PhaseInductance;
        bool tuned = false, estimated = false;
        var clock = Stopwatch.StartNew();
        // The tool window is opened modally and the menu click returns only when it closes, so a
        // timer ticking in the window's message loop works it.
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            // Null until the window is open; the tick then does nothing.
            var f = Application.OpenForms.OfType<frmParamEst>().SingleOrDefault();
            if (f == null)
                return;
            // Tuning is started only on the first tick that finds the window.
            if (!tuned)
            {
                Ctl<TextBox>(f, "tb_accRatio").Text = (p.AccRatioBelowSync / 1000).ToString();
                Ctl<Button>(f, "b_tune").PerformClick();
                tuned = true;
            }
            estimated |= Ctl<Button>(f, "b_accept").Enabled;
            // Closes the window without accepting, once the estimate is done or after 20 s at the
            // latest.
            if (estimated || clock.ElapsedMilliseconds > 20000)
            {
                timer.Stop();
                Ctl<Button>(f, "b_close").PerformClick();
            }
        };
        timer.Start();
        w.F.mi_paramEst.PerformClick();
        Assert.True(estimated);
        // The device's constant differs from the estimated one, so the equality below shows the
        // estimate was not kept.
        Assert.NotEqual(4.12e-3f, flux);
        // All four constants are unchanged after closing without accepting.
        Assert.Equal((flux, inertia, resistance, inductance), (p.PMfluxLinkage, p.AxInertia, p.PhaseResistance, p.PhaseInductance));
    }

    [Fact]
    public void ParamEst_ATuningThatCannotStartIsNotAccepted()
    {
        using var t = Stopped();
        // Kept so that the finally block can restore it whatever the tuning writes.
        int syncCurrent = t.Device.Parameters.SyncCurrent;
        using var f = new frmParamEst(t.Device);
        f.Show();
        // keeps the device's acceleration ratio (the box starts at 1 krpm/s)
        Ctl<TextBox>(f, "tb_accRatio").Text = (t.Device.Parameters.AccRatioBelowSync / 1000).ToString();
        try
        {
            // an entry that is not a number: nothing is written, nothing starts
            Ctl<TextBox>(f, "tb_syncCurrent").Text = "100";
            Ctl<TextBox>(f, "tb_polePairs").Text = "two";
            Ctl<Button>(f, "b_tune").PerformClick();
            // The button does not change to "Stop", so tuning did not start.
            Assert.Equal("Tune", Ctl<Button>(f, "b_tune").Text);
            Assert.Equal(syncCurrent, t.Device.Parameters.SyncCurrent);
            // a synchronisation current too low to start the motor
            Ctl<TextBox>(f, "tb_polePairs").Text = "1";
            Ctl<Button>(f, "b_tune").PerformClick();
            // This time tuning starts; the button reads "Stop" until it ends.
            Assert.Equal("Stop", Ctl<Button>(f, "b_tune").Text);
            Assert.True(TestDevice.WaitFor(() => Ctl<Button>(f, "b_tune").Text == "Tune", 15000));
            Assert.Contains("could not start up", Ctl<Label>(f, "lab_info").Text);
            // A tuning that could not start offers nothing to accept.
            Assert.False(Ctl<Button>(f, "b_accept").Enabled);
        }
        finally
        {
            t.Device.Parameters.SyncCurrent = syncCurrent;
        }
    }

    [Fact]
    public void MotorToolDialogsClosedByTheWindowFrameLeaveTheDevice()
    {
        using var t = new TestDevice();
        // The backing field of the device's connected event, read to see who is subscribed.
        var handlers = typeof(LanbezaDevice).GetField("evnt_DeviceConnected", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (Form f in new Form[] { new frmParamEst(t.Device), new frmRunningIn(t.Device) })
        {
            f.Show();
            f.Close();
            // After closing, no handler of the event has the closed window as its target.
            Assert.DoesNotContain(((Delegate)handlers.GetValue(t.Device)).GetInvocationList(), h => h.Target == f);
        }
    }

    [Fact]
    public void FluxLinkage_AveragesTheFrequencyOfItsRuns()
    {
        var plot = new PlotView();
        // FluxLinkage takes the plot view by reference.
        var flux = new FluxLinkage(ref plot);
        // two runs of 256 samples, 20 us apart, of a three-phase voltage at 500 Hz
        flux.InitArrays(2, 256);
        for (int run = 0; run < 2; run++)
        {
            flux.dTMeas[run] = 20e-6;
            for (int i = 0; i < 256; i++)
            {
                // Angle at sample i: 2π · 500 Hz · 20 µs · i, i.e. 10 samples per period, so 256
                // samples cover 5.12 ms or 2.56 periods.
                double a = 2 * Math.PI * 500 * 20e-6 * i;
                // Three phases of amplitude 10, shifted by 120° from each other.
                flux.setPhaseVolt(run, i, 10 * Math.Sin(a), 10 * Math.Sin(a - 2 * Math.PI / 3), 10 * Math.Sin(a + 2 * Math.PI / 3));
            }
        }
        // the nearest line of the transform, 48.8 Hz apart
        Assert.InRange(flux.evaluate().Frequency, 450, 550);
    }

    [Fact]
    public void RunningIn_TwoStepProfileDrivesTheDeviceThroughBoth()
    {
        using var t = Stopped();
        using var f = new frmRunningIn(t.Device);
        f.Show();
        string profile = Path.GetTempFileName();
        // Each profile line holds speed, direction and duration separated by tabs: 4000 rpm and
        // then 2000 rpm, clockwise.
        File.WriteAllText(profile, "4000\tCW\t1\n2000\tCW\t1\n");
        // The loader is private and reached by reflection; it returns true when the profile was
        // taken.
        Assert.True((bool)typeof(frmRunningIn).GetMethod("LoadRuninProfile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { profile }));
        File.Delete(profile);
        var clock = Stopwatch.StartNew();
        var samples = new List<(long ms, int rpm)>();
        Ctl<Button>(f, "b_startstop").PerformClick();
        // Each poll records the elapsed time and the speed; the run is over when b_saveResults
        // turns enabled, within 30 s.
        Assert.True(TestDevice.WaitFor(() => { samples.Add((clock.ElapsedMilliseconds, t.Device.Default.ActualSpeed)); return Ctl<Button>(f, "b_saveResults").Enabled; }, 30000));
        // one second at 4000 rpm, then one second at 2000 rpm
        var at4000 = samples.Where(s => Math.Abs(s.rpm - 4000) < 50).ToList();
        var at2000 = samples.Where(s => s.ms > at4000.Last().ms && Math.Abs(s.rpm - 2000) < 50).ToList();
        // Each plateau lasts between 0.8 s and 1.5 s, about the one second planned.
        Assert.InRange(at4000.Last().ms - at4000.First().ms, 800, 1500);
        Assert.InRange(at2000.Last().ms - at2000.First().ms, 800, 1500);
        Assert.Equal(0, t.Device.Default.ActualSpeed);
        // the revolutions counted match those planned, the slow-down from 4000 to 2000 rpm included
        double[] revolutions = Ctl<Label>(f, "lab_nrOfRotations").Text.Split('/').Select(double.Parse).ToArray();
        // The count must lie within 15 % of the plan, e.g. 100 planned allows 85 to 115.
        Assert.InRange(revolutions[0], 0.85 * revolutions[1], 1.15 * revolutions[1]);
    }

    [Fact]
    public void RunningIn_AWindowThatLagsGetsEachSampleOnce()
    {
        using var t = Stopped();
        using var f = new frmRunningIn(t.Device);
        f.Show();
        string profile = Path.GetTempFileName();
        File.WriteAllText(profile, "3000\tCW\t1\n");
        Assert.True((bool)typeof(frmRunningIn).GetMethod("LoadRuninProfile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { profile }));
        File.Delete(profile);
        Ctl<Button>(f, "b_startstop").PerformClick();
        // the window is busy for a second while the run reports every 100 ms
        Thread.Sleep(1000);
        Assert.True(TestDevice.WaitFor(() => Ctl<Button>(f, "b_saveResults").Enabled, 30000));
        var times = ((LineSeries)Ctl<PlotView>(f, "plot_runin").Model.Series[0]).Points.Select(p => p.X).ToList();
        // The time of each plotted point is greater than the last, so no sample was plotted twice
        // or out of order.
        Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), step => Assert.True(step > 0));
    }

    [Fact]
    public void RunningInEdit_RefusesAStepThatIsNoNumberOrNegative()
    {
        using var f = new frmRunningInEdit(1000, 10, false);
        f.Show();
        // A speed that is no number and a negative duration are both refused.
        foreach (var (speed, duration) in new[] { ("fast", "10"), ("1000", "-1") })
        {
            Ctl<TextBox>(f, "tb_speed").Text = speed;
            Ctl<TextBox>(f, "tb_duration").Text = duration;
            Ctl<Button>(f, "b_ok").PerformClick();
            Assert.False(f.Valid);
            // A refused entry keeps the window open and Valid false.
            Assert.True(f.Visible);
        }
        Ctl<TextBox>(f, "tb_speed").Text = "2500";
        Ctl<TextBox>(f, "tb_duration").Text = "5";
        Ctl<RadioButton>(f, "rb_ccw").Checked = true;
        Ctl<Button>(f, "b_ok").PerformClick();
        Assert.True(f.Valid && f.CCW);
        // An accepted entry gives the parsed speed and duration and the chosen counter-clockwise
        // direction.
        Assert.Equal((2500.0, 5.0), (f.Speed, f.Duration));
    }
}
