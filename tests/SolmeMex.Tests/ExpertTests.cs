namespace SolmeMex.Tests;

public class ExpertTests
{
    static readonly string DebugFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples", "DebugSymbols.xml");

    static string Value(ListView lv, int row) => lv.Items[row].SubItems[1].Text;

    [Fact]
    public void DebugVariablesShowDeviceMemoryTakeWritesAndGoToLogging()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        t.Owner.Controls.Add(lv);
        var dev = t.Device;
        var c = DebugVariableCollection.loadFile(DebugFile, ref dev, ref lv);
        Assert.Contains(Enumerable.Range(0, c.Count), i => c.Item(i).ToString() == "ext.e_status");
        foreach (var name in new[] { "main.g_ticks", "main.g_limit", "main.g_offset", "main.g_ctrl" })
            c.ActivateVarByName(name);

        // g_ticks is the stand-in's tick counter word.
        c.Update(0, -1);
        uint ticks = uint.Parse(Value(lv, 0));
        Assert.True(TestDevice.WaitFor(() => { c.Update(0, -1); return uint.Parse(Value(lv, 0)) > ticks; }));

        // A binary value on the 16-bit g_limit leaves the next word, g_offset, as written.
        c.ItemByRowIndex(2).Value = "-7";
        c.ItemByRowIndex(1).Value = "0b101";
        c.Update(0, -1);
        Assert.Equal("5", Value(lv, 1));
        Assert.Equal("-7", Value(lv, 2));

        c.ItemByRowIndex(3).NodeOpen = true;
        Assert.Equal(new[] { "mode", "limit", "ticks", "gain" }, lv.Items.Cast<ListViewItem>().Skip(4).Select(r => r.Text));
        c.ItemByRowIndex(3).NodeOpen = false;
        Assert.Equal(4, lv.Items.Count);

        // The logging stream carries the added variable's memory word.
        DebugVariable tick = c.ItemByRowIndex(0);
        dev.addExpertVariable(tick);
        dev.ResetLoggingObject();
        Assert.Contains(dev.LoggingDataObject.LoggingVariables, v => v.Name == "__g_ticks");
        Variable logged = tick.getVariableObject(ref dev, 0);
        Assert.True(TestDevice.WaitFor(() => logged.getCacheValue() > ticks));
    }

    [Fact]
    public void FileWithWrongRootIsRejected()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        var dev = t.Device;
        string file = Path.GetTempFileName();
        File.WriteAllText(file, File.ReadAllText(DebugFile).Replace("CC-FW_Script version=\"2.0\"", "CC-FW_Script version=\"3.0\""));
        Assert.Null(DebugVariableCollection.loadFile(file, ref dev, ref lv));
        File.WriteAllText(file, "<Firmware><DEBUG desc=\"main\"></DEBUG></Firmware>");
        Assert.Null(DebugVariableCollection.loadFile(file, ref dev, ref lv));
        File.Delete(file);
    }

    [Fact]
    public void ExpertPageIsOnlyInAdvancedModeAndShowsAndLogsAnActivatedVariable()
    {
        using (var normal = new MainWindow())
            Assert.DoesNotContain(normal.F.tp_expert, normal.F.tc_main.TabPages.Cast<TabPage>());
        using var w = new MainWindow(1);
        var f = w.F;
        f.tc_main.SelectedTab = f.tp_expert;
        f.loadDebugFile(DebugFile);
        f.cb_debugVariable.Text = "main.g_ticks";
        f.b_activateDebugVariable.PerformClick();
        // The page's timer reads the row from the device.
        Assert.True(TestDevice.WaitFor(() => Value(f.lv_debug, 0) != "-"));
        f.lv_debug.Items[0].Selected = true;
        f.b_addDebugVariableToLogging.PerformClick();
        Assert.Contains(w.Device.LoggingDataObject.LoggingVariables, v => v.Name == "__g_ticks");
    }

    // CryptoStream, which reads the debug symbol file, as a unit.
    [Fact]
    public void CryptoStreamWritingLessLeavesNothingOfTheEarlierContent()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<CC-FW_Script version=\"2.0\"></CC-FW_Script>");
        using (var s = new CryptoStream(file, true))
            s.Write(new byte[] { 1, 2, 3 }, 0, 3);
        var back = new byte[16];
        using (var s = new CryptoStream(file, false))
            Assert.Equal(3, s.Read(back, 0, back.Length));
        Assert.Equal(new byte[] { 1, 2, 3 }, back.Take(3));
        File.Delete(file);
    }

    [Fact]
    public void CryptoStreamClosedLeavesItsFileFree()
    {
        string file = Path.GetTempFileName();
        var s = new CryptoStream(file, false);
        s.Close();
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        File.Delete(file);
    }
}
