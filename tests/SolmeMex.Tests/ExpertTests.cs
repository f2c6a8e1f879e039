/*
 * Exercises the expert debug view: DebugVariableCollection reads a debug-symbol XML file, lists
 * each activated variable as a ListView row, reads device memory into the rows on Update, writes a
 * row through its Value, opens struct rows into member rows and hands a variable to the logging
 * stream. Rows follow the order of activation, and member rows are inserted below their struct.
 * Device tests use a TestDevice in expert mode; the file tests check which files are rejected, and
 * the last two test CryptoStream, the reader of the symbol file, on its own.
 */
namespace SolmeMex.Tests;

public class ExpertTests
{
    /// <summary>
    /// The example symbol file is taken from an Examples folder next to the test binaries.
    /// </summary>
    static readonly string DebugFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples", "DebugSymbols.xml");

    /// <summary>
    /// The second column of a row holds its value as text.
    /// </summary>
    static string Value(ListView lv, int row) => lv.Items[row].SubItems[1].Text;

    [Fact]
    public void DebugVariablesShowDeviceMemoryTakeWritesAndGoToLogging()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        t.Owner.Controls.Add(lv);
        var dev = t.Device;
        // The device and the list are passed by ref to the loader, which binds its rows to that
        // list.
        var c = DebugVariableCollection.loadFile(DebugFile, ref dev, ref lv);
        Assert.Contains(Enumerable.Range(0, c.Count), i => c.Item(i).ToString() == "ext.e_status");
        // Activated in this order, the four variables become rows 0 to 3.
        foreach (var name in new[] { "main.g_ticks", "main.g_limit", "main.g_offset", "main.g_ctrl" })
            c.ActivateVarByName(name);

        // g_ticks is the stand-in's tick counter word.
        c.Update(0, -1);
        // The first Update gives the baseline tick count, and the wait then repeats Update until
        // it has grown.
        uint ticks = uint.Parse(Value(lv, 0));
        Assert.True(TestDevice.WaitFor(() => { c.Update(0, -1); return uint.Parse(Value(lv, 0)) > ticks; }));

        // A binary value on the 16-bit g_limit leaves the next word, g_offset, as written.
        c.ItemByRowIndex(2).Value = "-7";
        // 0b101 is 5, and g_offset was written first as -7.
        c.ItemByRowIndex(1).Value = "0b101";
        c.Update(0, -1);
        Assert.Equal("5", Value(lv, 1));
        Assert.Equal("-7", Value(lv, 2));

        // Opening the g_ctrl struct row puts its four members below it; closing it leaves the four
        // variable rows.
        c.ItemByRowIndex(3).NodeOpen = true;
        Assert.Equal(new[] { "mode", "limit", "ticks", "gain" }, lv.Items.Cast<ListViewItem>().Skip(4).Select(r => r.Text));
        c.ItemByRowIndex(3).NodeOpen = false;
        Assert.Equal(4, lv.Items.Count);

        // The logging stream carries the added variable's memory word.
        DebugVariable tick = c.ItemByRowIndex(0);
        // The variable reaches the logging list only once the logging object is reset, under its
        // name with "__" in front.
        dev.addExpertVariable(tick);
        dev.ResetLoggingObject();
        Assert.Contains(dev.LoggingDataObject.LoggingVariables, v => v.Name == "__g_ticks");
        // The Variable behind the debug row is watched until its cached value passes the tick
        // count read at the start.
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
        // Only the version attribute of the root is changed, and that alone makes the load return
        // null.
        File.WriteAllText(file, File.ReadAllText(DebugFile).Replace("CC-FW_Script version=\"2.0\"", "CC-FW_Script version=\"3.0\""));
        Assert.Null(DebugVariableCollection.loadFile(file, ref dev, ref lv));
        // A file without the CC-FW_Script root is refused as well.
        File.WriteAllText(file, "<Firmware><DEBUG desc=\"main\"></DEBUG></Firmware>");
        Assert.Null(DebugVariableCollection.loadFile(file, ref dev, ref lv));
        File.Delete(file);
    }

    [Fact]
    public void ExpertPageIsOnlyInAdvancedModeAndShowsAndLogsAnActivatedVariable()
    {
        // A window opened the normal way has no expert tab.
        using (var normal = new MainWindow())
            Assert.DoesNotContain(normal.F.tp_expert, normal.F.tc_main.TabPages.Cast<TabPage>());
        using var w = new MainWindow(1);
        var f = w.F;
        f.tc_main.SelectedTab = f.tp_expert;
        // Loads the same example file through the page, then activates g_ticks by typing its name.
        f.loadDebugFile(DebugFile);
        f.cb_debugVariable.Text = "main.g_ticks";
        f.b_activateDebugVariable.PerformClick();
        // The page's timer reads the row from the device.
        Assert.True(TestDevice.WaitFor(() => Value(f.lv_debug, 0) != "-"));
        // The selected row is the one that the add-to-logging button takes.
        f.lv_debug.Items[0].Selected = true;
        f.b_addDebugVariableToLogging.PerformClick();
        Assert.Contains(w.Device.LoggingDataObject.LoggingVariables, v => v.Name == "__g_ticks");
    }

    [Fact]
    public void FileWithXmlDeclarationIsRead()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        var dev = t.Device;
        string file = Path.GetTempFileName();
        // The same content with an XML declaration in front must still load.
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + File.ReadAllText(DebugFile));
        var c = DebugVariableCollection.loadFile(file, ref dev, ref lv);
        File.Delete(file);
        Assert.NotNull(c);
        Assert.Contains(Enumerable.Range(0, c.Count), i => c.Item(i).ToString() == "main.g_ticks");
    }

    /// <summary>
    /// Rows: 0 g_raw, the free word 0x0150 as a whole, set to 0x8A53; 1 g_bits, the same word as a
    /// struct of 4-bit fields (offsets from the top bit): 2 lo (int, bits 0-3), 3 hi (int, bits
    /// 12-15), 4 mid (unsigned int, bits 8-11).
    /// </summary>
    static DebugVariableCollection LoadBitfields(TestDevice t, ListView lv)
    {
        // Each member is 4 bits wide at the given offset inside a one-word struct.
        static string Member(string name, int type, string desc, int offset) =>
            $"<StructMember><Name>{name}</Name><Location>0</Location><TypeID>{type}</TypeID><TypeDesc>{desc}</TypeDesc><BitSize>4</BitSize><BitOffset>{offset}</BitOffset><VarType>1</VarType></StructMember>";
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<CC-FW_Script version=\"2.0\"><Firmware><DEBUG desc=\"main\">" +
            "<BaseType id=\"1\"><Name>int</Name><Size>1</Size></BaseType><BaseType id=\"2\"><Name>unsigned int</Name><Size>1</Size></BaseType>" +
            "<Struct id=\"3\"><Name>bits_t</Name><Size>1</Size>" + Member("lo", 1, "int", 12) + Member("hi", 1, "int", 0) + Member("mid", 2, "unsigned int", 4) + "</Struct>" +
            "<Variable><Address>0150</Address><Name>g_raw</Name><TypeDesc>unsigned int</TypeDesc><TypeID>2</TypeID><VarType>1</VarType><Readonly>FALSE</Readonly></Variable>" +
            "<Variable><Address>0150</Address><Name>g_bits</Name><TypeDesc>bits_t</TypeDesc><TypeID>3</TypeID><VarType>3</VarType><Readonly>FALSE</Readonly></Variable>" +
            "</DEBUG></Firmware></CC-FW_Script>");
        t.Owner.Controls.Add(lv);
        var dev = t.Device;
        // The temporary file can be deleted right after the load.
        var c = DebugVariableCollection.loadFile(file, ref dev, ref lv);
        File.Delete(file);
        c.ActivateVarByName("main.g_raw");
        c.ActivateVarByName("main.g_bits");
        c.ItemByRowIndex(1).NodeOpen = true;
        // 0x8A53 gives lo 3 (bits 0-3), hi 8 (bits 12-15, -8 as signed) and mid 0xA = 10 (bits
        // 8-11); Update then shows them.
        c.ItemByRowIndex(0).Value = "0x8A53";
        c.Update(0, -1);
        return c;
    }

    [Fact]
    public void SignedBitfieldShowsAndWritesOnlyItsOwnBits()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        var c = LoadBitfields(t, lv);
        // hi holds 0x8, which is -8 in four signed bits.
        Assert.Equal(new[] { "3", "-8", "10" }, new[] { Value(lv, 2), Value(lv, 3), Value(lv, 4) });
        // -1 in four signed bits is 0xF, so only the low nibble changes: 0x8A53 becomes 0x8A5F,
        // shown as 35423.
        c.ItemByRowIndex(2).Value = "-1";
        c.Update(0, -1);
        Assert.Equal((0x8A5F).ToString(), Value(lv, 0));
    }

    [Fact]
    public void BinaryValueOnABitfieldKeepsTheOtherFields()
    {
        using var t = new TestDevice(expertMode: true);
        var lv = new ListView();
        var c = LoadBitfields(t, lv);
        // 0b0101 = 5 goes into bits 8-11 only: 0x8A53 becomes 0x8553, and lo and hi stay as they
        // were.
        c.ItemByRowIndex(4).Value = "0b0101";
        c.Update(0, -1);
        Assert.Equal((0x8553).ToString(), Value(lv, 0));
    }

    // CryptoStream, which reads the debug symbol file, as a unit.
    [Fact]
    public void CryptoStreamWritingLessLeavesNothingOfTheEarlierContent()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<CC-FW_Script version=\"2.0\"></CC-FW_Script>");
        // Opened for writing, the stream writes 3 bytes over a file that held more.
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
        // An exclusive open only succeeds if Close released the stream's handle; otherwise it
        // throws an IOException.
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        File.Delete(file);
    }
}
