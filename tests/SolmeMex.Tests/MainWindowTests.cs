/*
 * Drives the main window frmMain against the test device: connecting, reconnecting after a lost
 * connection, starting and stopping the motor, faults and the error history, parameter editing and
 * parameter sets, runtime statistics resets and firmware updates. MainWindow connects to device 0
 * and waits until the window is ready; its helpers re-read the information page, find parameter
 * inputs in the tree and read device values directly. MessageBoxes answers message boxes with a
 * Windows Forms timer, whose ticks run in the modal box's message loop on the UI thread, so a
 * click that shows a box does not block the test. Tests that change the maximum rotation speed set
 * it back to 100000, since device values carry over between tests.
 */
using PriviDex.ValnedorIntLib;

namespace SolmeMex.Tests;

/// <summary>
/// The main window, connected to the stand-in's device 0 through its device list and Connect
/// button, with the device's parameters at their defaults; closing it is the program's exit
/// (close the device, dispose it).
/// </summary>
internal sealed class MainWindow : IDisposable
{
    /// <summary>
    /// The form itself, so tests can reach its controls directly.
    /// </summary>
    public frmMain F { get; }
    /// <summary>
    /// The device the window connected to, read from its _celDev field.
    /// </summary>
    public LanbezaDevice Device => F._celDev;

    public MainWindow(int advancedMode = 0)
    {
        F = new frmMain(advancedMode);
        F.Show();
        // Device 0 is selected in the list before Connect is clicked.
        F.cb_devices.SelectedIndex = 0;
        try
        {
            // Any box shown while connecting is answered, so the click returns.
            using (new MessageBoxes())
                F.b_connect.PerformClick();
            Assert.True(Device.FullyConnected);
            // Parameter values changed by an earlier test do not carry over into this one.
            Device.Parameters.Reset(true, false, false);
            // The start button turns enabled once the window has finished setting up after the
            // connection.
            Assert.True(TestDevice.WaitFor(() => F.b_start.Enabled));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>Shows the information page anew, which reads it again; returns one value.</summary>
    public string Info(string name)
    {
        // The control page is selected first, because selecting the tab already shown would not
        // show it anew and so would not re-read it.
        F.tc_main.SelectedTab = F.tp_control;
        F.tc_main.SelectedTab = F.tp_info;
        // Returns the second column of the first row named name, or null when there is no such
        // row.
        return F.lv_info.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name)?.SubItems[1].Text;
    }

    /// <summary>
    /// The third column of a history row holds the event's text.
    /// </summary>
    public bool HistoryHas(string text) => F.lv_history.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text == text);

    /// <summary>Shows the parameters page node whose rows hold the variable; returns the row's input.</summary>
    public Control ShowParameter(string name)
    {
        F.tc_main.SelectedTab = F.tp_parameters;
        // Visits the tree depth first; selecting a node fills pnl_settings with that node's
        // inputs, named after their variables.
        foreach (TreeNode n in Nodes(F.tv_parameters.Nodes))
        {
            F.tv_parameters.SelectedNode = n;
            if (F.pnl_settings.Controls.ContainsKey(name))
                return F.pnl_settings.Controls[name];
        }
        // No node of the tree shows an input with this name.
        throw new Xunit.Sdk.XunitException("no node shows " + name);
    }

    static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
        nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

    public int Read(uint id)
    {
        // Reads the device directly, not through the window, and asserts that the read succeeded
        // before the signed value is returned.
        Assert.Equal(ValnedorInt.CS_STATUS.CC_OK, ValnedorInt.ReadValueById(Device.Handle, id, out var u, out _));
        return u.LInteger;
    }

    public void StopMotor()
    {
        // The control page is selected first: on a hidden page b_stop is not visible and
        // PerformClick would do nothing.
        F.tc_main.SelectedTab = F.tp_control;
        F.b_stop.PerformClick();
        // The state follows the polling thread in order; speed events come from the thread pool and
        // the last one may be overtaken.
        Assert.True(TestDevice.WaitFor(() => F.lab_state.Text == "Stopped" && Device.Default.ActualSpeed == 0, 30000));
    }

    public void Dispose()
    {
        // Closing the window ends the connection; Dispose then frees the form.
        F.Close();
        F.Dispose();
    }
}

/// <summary>
/// Answers the message boxes that come up while it lives and keeps their captions.
/// </summary>
internal sealed class MessageBoxes : IDisposable
{
    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, also inside a modal box's message loop; it
    /// checks every 50 ms.
    /// </summary>
    readonly System.Windows.Forms.Timer _timer = new() { Interval = 50 };
    public List<string> Captions { get; } = new();

    public MessageBoxes(DialogResult answer = DialogResult.OK)
    {
        _timer.Tick += (s, e) =>
        {
            // Boxes are recognised by their form type's name; ToList copies the list first, since
            // answering closes the box and changes OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                Captions.Add(box.Text);
                // Setting DialogResult on a modal form closes it with that answer.
                box.DialogResult = answer;
            }
        };
        _timer.Start();
    }

    /// <summary>
    /// Disposing stops the timer; boxes shown later are no longer answered.
    /// </summary>
    public void Dispose() => _timer.Dispose();
}

public class MainWindowTests
{
    const uint MAX_ROT_SPEED = (uint)ValnedorIntVarList.VL_IDS.VL_MAXROTSPEED;

    [Fact]
    public void Connects_to_device_0_shows_its_name_versions_and_parameters_and_disconnects()
    {
        using var w = new MainWindow();
        var f = w.F;
        // The title joins the program name and the name the library reports for device 0.
        Assert.Equal("SolmeMex - " + LanbezaDevice.getDeviceName(0, out _, out _), f.Text);
        Assert.Equal(w.Device.ConverterInfos.FWVersion, w.Info("Firmware version"));
        Assert.NotEmpty(f.pnl_basic.Controls);
        Assert.NotEmpty(f.pnl_basicLogging.Controls);
        f.tc_main.SelectedTab = f.tp_parameters;
        // The parameters page is filled when it is shown, so its inputs may come a little later.
        Assert.True(TestDevice.WaitFor(() => f.pnl_settings.Controls.Count > 0));
        // The first node of the tree is the one shown, its text as the page title.
        Assert.Equal(f.tv_parameters.Nodes[0].Text, f.lab_paramTitle.Text);

        f.b_disconnect.PerformClick();
        Assert.False(w.Device.IsConnected);
        Assert.Empty(f.tv_parameters.Nodes);
        // After disconnecting, Connect is offered again and loading a parameter set is no longer
        // possible.
        Assert.True(f.b_connect.Enabled && !f.mi_loadParamSet.Enabled);
    }

    [Fact]
    public void A_lost_connection_clears_the_pages_and_is_opened_again()
    {
        using var w = new MainWindow();
        var before = w.Device.Parameters;
        // What the window does on a communication error.
        w.Device.closeDevice(true, false);
        // The parameters tree is cleared at once, before the reconnection fills it again.
        Assert.Empty(w.F.tv_parameters.Nodes);
        Assert.True(TestDevice.WaitFor(() => w.Device.FullyConnected && w.F.tv_parameters.Nodes.Count > 0));
        Assert.NotSame(before, w.Device.Parameters);

        before = w.Device.Parameters;
        // Reconnecting from the menu has finished when the click returns, as the next assert
        // shows.
        w.F.mi_reconnect.PerformClick();
        Assert.True(w.Device.FullyConnected);
        Assert.NotSame(before, w.Device.Parameters);
        Assert.NotEmpty(w.F.tv_parameters.Nodes);
    }

    [Fact]
    public void Connecting_to_a_device_that_does_not_answer_is_reported()
    {
        // The stand-in does not answer a second connection to the same device.
        using var other = new TestDevice();
        // The answering timer runs before the window exists, so the box shown on Connect is
        // answered and its caption kept.
        using var boxes = new MessageBoxes();
        using var f = new frmMain(0);
        f.Show();
        f.b_connect.PerformClick();
        Assert.Contains("Connect", boxes.Captions);
        // A failed connection leaves Connect enabled and Reconnect disabled.
        Assert.True(f.b_connect.Enabled && !f.mi_reconnect.Enabled);
    }

    [Fact]
    public void Start_with_a_speed_reference_brings_the_actual_speed_and_monitor_to_it()
    {
        using var w = new MainWindow();
        var f = w.F;
        f.nud_speedRef.Value = 3000;
        f.b_start.PerformClick();
        // Speeding up to 3000 rpm may take a while, hence the 20 s limit.
        Assert.True(TestDevice.WaitFor(() => f.lab_actualSpeed.Text == "3000", 20000));
        Assert.NotEqual("Stopped", f.lab_state.Text);

        // The monitor panel's speed box is the TextBox named "rpm".
        var monitorSpeed = f.pnl_monitor.Controls.OfType<TextBox>().First(t => t.Name == "rpm");
        Assert.True(TestDevice.WaitFor(() => monitorSpeed.Text == "3000"));
        TestDevice.Raise(monitorSpeed, "OnDoubleClick", EventArgs.Empty);
        Assert.True(f.tb_bigView.Visible);
        // The big view shows the monitor value with its unit.
        Assert.True(TestDevice.WaitFor(() => f.tb_bigView.Text == "3000 rpm"));
        w.StopMotor();
        Assert.True(TestDevice.WaitFor(() => f.lab_state.Text == "Stopped"));
    }

    [Fact]
    public void An_over_speed_fault_shows_clears_on_Acknowledge_and_is_counted_in_the_history()
    {
        using var w = new MainWindow();
        var f = w.F;
        // A maximum of 2000 rpm below the 3000 rpm reference makes the run end in an over-speed
        // fault.
        w.Device.VarCollection.TryItemById(MAX_ROT_SPEED).IntValue = 2000;
        try
        {
            f.nud_speedRef.Value = 3000;
            f.b_start.PerformClick();
            Assert.True(TestDevice.WaitFor(() => f.lab_errors.Text == "Blocking error", 20000));
            // The fault's text is kept to look for it in the history and the error counts.
            string fault = f.lv_faults.Items[0].Text;
            Assert.StartsWith("Over-speed", fault);

            f.b_ackFailure.PerformClick();
            Assert.True(TestDevice.WaitFor(() => f.lab_errors.Text != "Blocking error"));
            Assert.DoesNotContain(f.lv_faults.Items.Cast<ListViewItem>(), i => i.Text == fault);

            // Showing the information page anew makes the window read the history and the counts
            // again.
            w.Info("Power cycles");
            Assert.True(TestDevice.WaitFor(() => w.HistoryHas(fault) && f.lv_errorCounts.Items.Cast<ListViewItem>().Any(i => i.Text == fault)));
        }
        finally
        {
            // Set back in finally, so later tests get the usual maximum and a stopped motor even
            // when an assert fails.
            w.Device.VarCollection.TryItemById(MAX_ROT_SPEED).IntValue = 100000;
            w.StopMotor();
        }
    }

    [Fact]
    public void A_parameter_edited_on_the_page_is_downloaded()
    {
        using var w = new MainWindow();
        var input = w.ShowParameter("Max. rotation speed");
        input.Text = "90000";
        // Enter in the input takes the edited value; the download button then turns enabled.
        TestDevice.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        Assert.True(TestDevice.WaitFor(() => w.F.b_download.Enabled));
        w.F.b_download.PerformClick();
        Assert.Equal(90000, w.Read(MAX_ROT_SPEED));
        // Once downloaded, nothing is left to download and the button turns disabled again.
        Assert.False(w.F.b_download.Enabled);
        // The device keeps values from test to test, so the maximum is set back.
        w.Device.VarCollection.TryItemById(MAX_ROT_SPEED).IntValue = 100000;
    }

    [Fact]
    public void A_saved_parameter_set_loads_back_and_a_missing_file_is_reported()
    {
        using var w = new MainWindow();
        string file = Path.GetTempFileName();
        // The saved file holds the maximum of 100000; the value changed to 50000 after saving must
        // be replaced by loading.
        w.F.saveParameterSet(file);
        w.Device.VarCollection.TryItemById(MAX_ROT_SPEED).IntValue = 50000;
        w.F.loadParameterSet(file);
        Assert.Equal(100000, w.Read(MAX_ROT_SPEED));
        Assert.Equal("100000", w.ShowParameter("Max. rotation speed").Text);
        File.Delete(file);

        using var boxes = new MessageBoxes();
        w.F.loadParameterSet(file);
        // Loading a file that no longer exists is reported in exactly one box, with this caption.
        Assert.Equal(new[] { "Load parameter set" }, boxes.Captions);
    }

    [Fact]
    public void Parameter_set_description_and_in_advanced_mode_base_description_and_flags_are_written()
    {
        // Advanced mode 1 also shows the base description and the readonly and serial number
        // binding flags.
        using var w = new MainWindow(1);
        var f = w.F;
        var p = w.Device.Parameters;
        f.cb_paramSet.SelectedIndex = 1;
        // Set 1 starts read-only; the test clears that flag and sets the serial number binding.
        Assert.True(f.chk_readonly.Checked);
        f.tb_description.Text = "Run-in set";
        f.tb_baseDescription.Text = "Base of run-in";
        f.chk_readonly.Checked = false;
        f.chk_serialNrBind.Checked = true;
        // The parameters page is selected so that b_writeDescription is visible and can be
        // clicked.
        f.tc_main.SelectedTab = f.tp_parameters;
        f.b_writeDescription.PerformClick();
        // The descriptions are read back from the device.
        Assert.Equal("Run-in set", p.Descriptions[1]);
        Assert.Equal("Base of run-in", p.BaseDescriptions[1]);
        Assert.False(p.GetReadonly(1));
        Assert.True(p.GetSerialNrBind(1));
    }

    [Fact]
    public void Runtime_statistics_are_shown_and_the_chosen_EEPROM_areas_reset()
    {
        using var w = new MainWindow();
        var f = w.F;
        Assert.NotEqual("0", w.Info("Power cycles"));
        // Answering No leaves the runtime statistics as they were.
        using (new MessageBoxes(DialogResult.No))
            f.mi_resetRuntime.PerformClick();
        Assert.NotEqual("0", w.Info("Power cycles"));

        // Changed so the parameter reset below can be seen bringing it back to 100000.
        w.Device.VarCollection.TryItemById(MAX_ROT_SPEED).IntValue = 50000;
        using (new MessageBoxes(DialogResult.Yes))
        {
            // With Yes answered, each reset is confirmed and carried out.
            f.mi_resetRuntime.PerformClick();
            f.mi_resetErrorHistory.PerformClick();
            f.mi_resetParameters.PerformClick();
        }
        Assert.Equal("0", w.Info("Power cycles"));
        Assert.Equal("00:00:00", w.Info("Total runtime"));
        Assert.Equal(100000, w.Read(MAX_ROT_SPEED));
        // After the reset the history holds the "EEPROM reset" entry and no older "Power on"
        // entry.
        Assert.True(TestDevice.WaitFor(() => w.HistoryHas("EEPROM reset") && !w.HistoryHas("Power on")));
    }

    [Fact]
    public void The_speed_step_count_read_first_reads_the_runtime_statistics()
    {
        using var t = new TestDevice();
        // Reading the speed step count first already gives a value other than zero.
        Assert.NotEqual(0, t.Device.RunTime.SpeedStepCount);
    }

    [Fact]
    public void A_second_error_history_refresh_starts_after_the_running_one_has_stopped()
    {
        using var t = new TestDevice();
        var errors = t.Device.Errors;
        // inside counts handler calls now running; most keeps the highest count seen.
        int inside = 0, most = 0;
        // A subscriber that takes longer than 100 ms with the first (empty) item.
        errors.evnt_NewErrorHistoryItem += (s, item) =>
        {
            // Interlocked keeps the count correct when calls come from several threads.
            most = Math.Max(most, Interlocked.Increment(ref inside));
            if (item == null)
                Thread.Sleep(300);
            Interlocked.Decrement(ref inside);
        };
        errors.Update();
        // The first refresh is now inside its 300 ms sleep when the second Update is called.
        Assert.True(TestDevice.WaitFor(() => inside == 1));
        errors.Update();
        Assert.True(TestDevice.WaitFor(() => errors.UpdateDone));
        // At most one handler call ran at a time, so the second refresh did not overlap the first.
        Assert.Equal(1, most);
    }

    [Fact]
    public void Error_history_read_while_a_refresh_runs_waits_for_it_without_starting_it_again()
    {
        using var t = new TestDevice();
        var errors = t.Device.Errors;
        int starts = 0;
        // The handler counts refresh starts by their first, null item and holds each one for 300
        // ms.
        errors.evnt_NewErrorHistoryItem += (s, item) =>
        {
            if (item == null)
            {
                Interlocked.Increment(ref starts);
                Thread.Sleep(300);
            }
        };
        errors.Update();
        uint n = errors.HistoryCount;
        // Read while the refresh sleeps; it must wait for the refresh to end and then gives a
        // non-empty item.
        var last = errors.History(n - 1);
        Assert.False(last.IsEmpty);
        // Reading during the refresh did not start a second one.
        Assert.Equal(1, starts);
    }

    [Fact]
    public void Firmware_update_fails_for_a_missing_file_and_restarts_the_device_with_a_file()
    {
        using var w = new MainWindow();
        var f = w.F;
        // Firmware update is available only once the window has finished connecting.
        Assert.True(TestDevice.WaitFor(() => f.mi_updateFirmware.Enabled));
        using var boxes = new MessageBoxes();
        // A path that does not exist: the device stays connected and no update is recorded.
        f.updateFirmware("/nonexistent/firmware.bin");
        Assert.True(w.Device.FullyConnected);
        Assert.False(w.HistoryHas("Firmware updated"));

        string fw = Path.GetTempFileName();
        // Any file that exists is accepted as an image by the test device.
        File.WriteAllText(fw, "firmware image");
        f.updateFirmware(fw);
        File.Delete(fw);
        // Both update attempts together show two boxes, each captioned "Update firmware".
        Assert.Equal(new[] { "Update firmware", "Update firmware" }, boxes.Captions);
        Assert.True(w.Device.FullyConnected);
        w.Info("Power cycles");
        // Showing the information page again lets the window read the history, which now records
        // the update.
        Assert.True(TestDevice.WaitFor(() => w.HistoryHas("Firmware updated")));

        // After a restart from the menu, the history shows a "Restart" entry.
        f.mi_restart.PerformClick();
        w.Info("Power cycles");
        Assert.True(TestDevice.WaitFor(() => w.HistoryHas("Restart")));
    }
}
