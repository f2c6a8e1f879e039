/*
 * The helpers find a row that can really be edited, show it, change it through its own control and
 * then read the value straight from the device with ReadValueById, so that the UI and the device
 * can each be checked. A row on the parameters page only marks its section for download, and the
 * device changes on DownloadCurrentSection; a basic-control row writes at once. Each test makes
 * its own TestDevice and a fresh panel on its owner form.
 */
using PriviDex.ValnedorIntLib;

namespace SolmeMex.Tests;

/// <summary>
/// DisplayControl rows as the program places them: through propParameters on the parameters page
/// and propDefault in the basic-control panel, against the device stand-in. Rows are driven through
/// their own WinForms controls, found in the panel by the variable's name.
/// </summary>
public class DisplayControlTests
{
    /// <summary>
    /// The text is set first, then the control's protected OnKeyDown is raised through
    /// TestDevice.Raise, as the key press would arrive.
    /// </summary>
    static void TypeAndPress(Control tb, string text, Keys key)
    {
        tb.Text = text;
        TestDevice.Raise(tb, "OnKeyDown", new KeyEventArgs(key));
    }

    /// <summary>Chooses an entry as the keyboard does: the selection changes, nothing else is raised.</summary>
    static void Choose(ComboBox cb, int index) => cb.SelectedIndex = index;

    static double DeviceValue(TestDevice t, Variable v)
    {
        // Reads the device itself, not the Variable's cache, and requires CC_OK.
        Assert.Equal(ValnedorInt.CS_STATUS.CC_OK, ValnedorInt.ReadValueById(t.Device.Handle, v.Id, out var u, out _));
        // The union field follows the type: float gives FloatVal, 16- and 32-bit signed give
        // LInteger and any other type gives ULInteger.
        return v.VarType == ValnedorInt.CS_Type.VL_FLOAT ? u.FloatVal
            : v.VarType is ValnedorInt.CS_Type.VL_INT16 or ValnedorInt.CS_Type.VL_INT32 ? u.LInteger : u.ULInteger;
    }

    static Panel ShownPanel(TestDevice t)
    {
        var panel = new Panel { Dock = DockStyle.Fill };
        t.Owner.Controls.Add(panel);
        // The owner is shown because a WinForms control reports Visible as false while its parent
        // is hidden, and the conditional-row test reads Visible.
        t.Owner.Show();
        return panel;
    }

    /// <summary>Selects the parameters page node that holds the variable's row; returns the row's input.</summary>
    static Control ShowParameter(TestDevice t, Panel panel, Variable v)
    {
        var p = t.Device.Parameters;
        p.Panel = panel;
        using var g = panel.CreateGraphics();
        // Walks the header tree in order: a top node, then each child b, then each grandchild c;
        // -1 stands for the node itself, and c passes -1 only when b is -1. The order is
        // (0,-1,-1), (0,0,-1), (0,0,0)… and the first node whose displayed rows include one named
        // after the variable wins.
        for (int a = 0; p.Header(a) != null; a++)
            for (int b = -1; b < 0 || p.Header(a, b) != null; b++)
                for (int c = -1; c < 0 || (b >= 0 && p.Header(a, b, c) != null); c++)
                {
                    p.SelectAndDisplayHeader(a, b, c, g);
                    if (panel.Controls.ContainsKey(v.Name))
                        return panel.Controls[v.Name];
                }
        throw new Xunit.Sdk.XunitException("no node shows " + v.Name);
    }

    /// <summary>
    /// Picks the first writable, enabled and visible int32, uint32 or float parameter that needs no
    /// reset and whose range holds at least two values.
    /// </summary>
    static Variable EditableNumber(IEnumerable<Variable> vars) => vars.First(v =>
        v.VarType is ValnedorInt.CS_Type.VL_INT32 or ValnedorInt.CS_Type.VL_UINT32 or ValnedorInt.CS_Type.VL_FLOAT
        && !v.ReadOnly && v.UserEnabled && v.ConditionalVisible && v.ConditionalEnabled && v.Maximum - v.Minimum >= 2
        && (v.Flags & ValnedorInt.VL_FLAGS.VL_FLG_NEEDS_RESET) == 0);

    /// <summary>
    /// mid = floor((min + max) / 2), and if the current value is already mid, min is used instead;
    /// with min 0 and max 10, current 5 gives 0 and current 3 gives 5. A range of at least 2 puts
    /// mid above min, so the result always differs from the current value.
    /// </summary>
    static double OtherValue(double current, Variable v) =>
        current == Math.Floor((v.Minimum + v.Maximum) / 2) ? v.Minimum : Math.Floor((v.Minimum + v.Maximum) / 2);

    [Fact]
    public void EditedParameterIsWrittenWhenTheSectionIsDownloaded()
    {
        using var t = new TestDevice();
        var panel = ShownPanel(t);
        var v = EditableNumber(t.Device.VarCollection.ParameterCollection());
        var input = ShowParameter(t, panel, v);
        Assert.True(input.Enabled);
        // The device value before the edit is kept to show that leaving the field does not write
        // it yet.
        double before = DeviceValue(t, v), value = OtherValue(before, v);

        input.Text = value.ToString();
        TestDevice.Raise(input, "OnLeave", EventArgs.Empty);   // ValidateOnLeave: leaving the field commits

        // Leaving the field marks the section for download but leaves the device unchanged.
        Assert.True(t.Device.Parameters.DownloadEnabled);
        Assert.Equal(before, DeviceValue(t, v));
        // Only the download writes the value; after it, nothing is pending, and the field shows
        // the value in the same format.
        t.Device.Parameters.DownloadCurrentSection();
        Assert.Equal(value, DeviceValue(t, v));
        Assert.False(t.Device.Parameters.DownloadEnabled);
        Assert.Equal(value.ToString(), input.Text);
    }

    [Fact]
    public void DownloadingARowThatNeedsARestartRestartsTheStoppedConverter()
    {
        using var t = new TestDevice();
        var panel = ShownPanel(t);
        // The first parameter carrying the needs-reset flag, whatever its type.
        var v = t.Device.VarCollection.ParameterCollection().First(x => (x.Flags & ValnedorInt.VL_FLAGS.VL_FLG_NEEDS_RESET) != 0);
        var input = ShowParameter(t, panel, v);
        // The power-cycle count before the download; after RunTime.Update it must be one higher.
        uint cycles = t.Device.RunTime.PowerCycles;
        double before = DeviceValue(t, v);

        input.Text = OtherValue(before, v).ToString();
        TestDevice.Raise(input, "OnLeave", EventArgs.Empty);
        t.Device.Parameters.DownloadCurrentSection();

        t.Device.RunTime.Update();
        Assert.Equal(cycles + 1, t.Device.RunTime.PowerCycles);
        // put back and restarted, so that later tests find no restart pending (it shows as a device error)
        v.IntValue = (int)before;
        t.Device.Restart();
    }

    [Fact]
    public void ValueOutOfRangeOrNotANumberIsRefused()
    {
        using var t = new TestDevice();
        var panel = ShownPanel(t);
        var v = EditableNumber(t.Device.VarCollection.ParameterCollection());
        var input = ShowParameter(t, panel, v);
        double before = DeviceValue(t, v);

        // One above the maximum, one below the minimum and text that is not a number are each
        // entered with Enter.
        foreach (string refused in new[] { (v.Maximum + 1).ToString(), (v.Minimum - 1).ToString(), "abc" })
        {
            TypeAndPress(input, refused, Keys.Enter);
            // Each refused entry puts the field back to the device value, and nothing is marked
            // for download.
            Assert.Equal(before.ToString(), input.Text);
            Assert.False(t.Device.Parameters.DownloadEnabled);
        }
        // A download now leaves the device value as it was.
        t.Device.Parameters.DownloadCurrentSection();
        Assert.Equal(before, DeviceValue(t, v));
    }

    [Fact]
    public void ConditionalRowShowsAndHidesWithTheValueItDependsOn()
    {
        using var t = new TestDevice();
        var panel = ShownPanel(t);
        var vars = t.Device.VarCollection;
        // A parameter that depends on another one and carries the visible or hidden flag, so its
        // row can change with that value.
        var dependent = vars.ParameterCollection().First(v => v.ConditionVarId != 0
            && (v.Flags & (ValnedorInt.VL_FLAGS.VL_FLG_VISIBLE | ValnedorInt.VL_FLAGS.VL_FLG_HIDDEN)) != 0);
        var condition = vars.TryItemById(dependent.ConditionVarId);
        // The condition variable's row is a combo box, and showing its node also puts the
        // dependent row in the panel.
        var cb = (ComboBox)ShowParameter(t, panel, condition);
        var row = panel.Controls[dependent.Name];
        double deviceValue = DeviceValue(t, condition);
        int original = cb.SelectedIndex;
        bool shown = row.Visible;

        // Some other entry flips the dependent row before anything is written to the device.
        int flip = Enumerable.Range(0, cb.Items.Count).First(i => { Choose(cb, i); return row.Visible != shown; });
        // Only choosing entries, with no download, already changed the dependent row while the
        // device value stayed the same.
        Assert.Equal(deviceValue, DeviceValue(t, condition));
        Choose(cb, original);
        Assert.Equal(shown, row.Visible);

        // Choosing the flipping entry and downloading changes the device value.
        Choose(cb, flip);
        t.Device.Parameters.DownloadCurrentSection();
        Assert.NotEqual(deviceValue, DeviceValue(t, condition));
        // The node is shown again and the row looked up anew by name; it must now have the
        // visibility that the first choice of the flipping entry gave.
        ShowParameter(t, panel, condition);
        Assert.Equal(!shown, panel.Controls[dependent.Name].Visible);
    }

    [Fact]
    public void BasicControlEditedInTheBasicPanelIsWrittenAtOnce()
    {
        using var t = new TestDevice();
        var panel = ShownPanel(t);
        // addBasicPanel puts the basic-control rows on the panel, named after their variables.
        t.Device.Default.addBasicPanel(panel);
        var v = EditableNumber(t.Device.VarCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_BASICCONTROL));
        var input = panel.Controls[v.Name];
        // The rows follow the device's control permission, set from the polling thread.
        Assert.True(TestDevice.WaitFor(() => input.Enabled));
        double value = OtherValue(DeviceValue(t, v), v);

        // Enter on a basic row writes at once, with no download step.
        TypeAndPress(input, value.ToString(), Keys.Enter);

        Assert.Equal(value, DeviceValue(t, v));
    }
}
