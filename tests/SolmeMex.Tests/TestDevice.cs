using System.Reflection;
using OxyPlot.WindowsForms;

// The device stand-in is one process-wide simulated converter, and WinForms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeMex.Tests;

/// <summary>
/// Opens the stand-in device through the program's own LanbezaDevice, as the main window does:
/// a form with a handle as owner, the logging plot and control attached and the events that are
/// raised without a null check subscribed before the first open.
/// </summary>
internal sealed class TestDevice : IDisposable
{
    public Form Owner { get; } = new Form();
    public LanbezaDevice Device { get; } = new LanbezaDevice();
    public PlotView Plot { get; } = new PlotView();
    public LoggingControl LoggingControl { get; } = new LoggingControl();

    public TestDevice(bool expertMode = false, uint deviceNr = 0)
    {
        Owner.Controls.Add(Plot);
        Owner.Controls.Add(LoggingControl);
        Owner.CreateControl();
        _ = Owner.Handle;
        Device.ExpertMode = expertMode;
        Device.Logging.setPlot(Plot, LoggingControl);
        Device.evnt_DeviceConnected += (s, c, t) => { };
        Device.evnt_AuxilaryDeviceListChanged += (s, e) => { };
        Assert.Equal(LanbezaDevice.CP_STATUS_VALUES.CP_OK, Device.openDevice(deviceNr, Owner));
        Assert.True(Device.FullyConnected);
    }

    /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
    public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > timeoutMs)
                return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>Raises a control's event the way user input does, through its On... method.</summary>
    public static void Raise(Control c, string onEvent, EventArgs e) =>
        c.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)!
            .Invoke(c, new object[] { e });

    public void Dispose()
    {
        Device.closeDevice(false, true);
        ((IDisposable)Device).Dispose();
        Owner.Dispose();
    }
}
