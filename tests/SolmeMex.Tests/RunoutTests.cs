using PriviDex.DataProcessing;

namespace SolmeMex.Tests;

public class RunoutTests
{
    [Fact]
    public void RunoutPageAfterARunAndAStopGivesTheLossesAndTheLiftoffOfTheMotor()
    {
        using var w = new MainWindow();
        var f = w.F;
        f.tc_main.SelectedTab = f.tp_runout;
        f.nud_runoutDuration.Value = 20;
        f.b_runoutRecord.PerformClick();
        f.tc_main.SelectedTab = f.tp_control;
        f.nud_speedRef.Value = 10000;
        f.b_start.PerformClick();
        Assert.True(TestDevice.WaitFor(() => w.Device.Default.ActualSpeed >= 9990, 20000));
        w.StopMotor();

        f.tc_main.SelectedTab = f.tp_runout;
        f.tb_runoutJ.Text = 1.8e-5.ToString();
        f.b_runoutRead.PerformClick();
        // the simulated motor: bearing friction sets in below 8000 rpm; at 5000 rpm it loses
        // (4e-4 + 4.8e-7 w + 2.5e-10 w^2 + 4e-3) Nm * w = 2.47 W
        Assert.InRange(f._runout.Liftoff, 7800, 8200);
        Assert.InRange(AuxFunctions.InterpolFunc(5), 2.47 * 0.9, 2.47 * 1.1);
        Assert.StartsWith("Lift-off: " + f._runout.Liftoff.ToString("F0") + " rpm", f.lab_runoutResult.Text);
    }

    /// <summary>Spin-down from 30000 rpm sampled every 10 ms: air and viscous losses, plus bearing
    /// friction below liftoff rpm; a little measurement noise.</summary>
    private static double[] SpinDown(double liftoff, double start = 30000)
    {
        var rnd = new Random(1);
        var speed = new List<double>();
        for (double s = start; s > 500; s -= 0.01 * (1e-6 * s * s + 0.01 * s + (s < liftoff ? 300 : 0)))
            speed.Add(s + rnd.NextDouble() * 4 - 2);
        return speed.ToArray();
    }

    [Fact]
    public void GetLiftoff_FindsTheSpeedWhereTheDecelerationJumps()
    {
        RunoutSpeedProcessing.GetLiftoff(SpinDown(5000), 0.01, 1000, out double speed, out double decel, out int start, out double[] sp, out double[] acc, 0.3);
        // the rise starts above the lift-off; the mark sits in the jump from 75 to 375 rpm/s
        Assert.InRange(sp[start], speed, 5500);
        Assert.InRange(speed, 4800, 5200);
        Assert.InRange(-decel, 100, 350);
    }

    [Fact]
    public void GetLiftoff_FindsNoneWithoutAJumpOrBelowTheLiftoff()
    {
        RunoutSpeedProcessing.GetLiftoff(SpinDown(0), 0.01, 1000, out double speed, out _, out int start, out double[] sp, out _, 0.3);
        Assert.Equal(0, start);
        Assert.True(double.IsNaN(speed));
        // a record that starts below the lift-off speed
        RunoutSpeedProcessing.GetLiftoff(SpinDown(5000, 4000), 0.01, 1000, out speed, out _, out start, out _, out _, 0.3);
        Assert.Equal(0, start);
    }

    [Fact]
    public void Lowpass_KeepsTheEndOfARampOneSampleLongerThanTheFilter()
    {
        // a straight spin-down of 26 samples through the page's filter of width 25
        double[] speed = Enumerable.Range(0, 26).Select(i => 10000.0 - 100 * i).ToArray();
        Assert.Equal(7500, AuxFunctions.lowpass(speed, 25, 1)[25], 6);
    }

    [Fact]
    public void CalcLosses_FitsTheLossPolynomialOutsideAnIgnoreBandReachingTheEnd()
    {
        // losses 2 W/krpm * s + 0.05 W/krpm^2 * s^2 of a rotor with J = 1e-4 kg m2, from 40000 rpm
        double J = 1e-4, dT = 0.01;
        var speed = new List<double>();
        for (double s = 40000; s > 500; s -= dT * (2 * s / 1000 + 0.05 * Math.Pow(s / 1000, 2)) / (J * 2 * Math.PI * s / 60) * 60 / (2 * Math.PI))
            speed.Add(s);
        double[] filt = AuxFunctions.lowpass(speed.ToArray(), 25, 1);
        AuxFunctions.calcLosses(ref filt, dT, J, 0, 1000, 2, 800, 1000);
        Assert.Equal(2.0, AuxFunctions.interpolCoeff[0], 0.05);
        Assert.Equal(0.05, AuxFunctions.interpolCoeff[1], 0.002);
    }
}
