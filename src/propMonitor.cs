/*
 * Builds one MonitorItem for each variable flagged VL_FLG_MONITOR and registers each one for
 * updates. CreateView places the items on a panel and keeps the controls that activeItemChanged
 * and tb_BigView_DoubleClick use, so it has to run before any item is activated. At most one item
 * is shown in the big text box at a time. Activating another item deactivates the previous one,
 * and a double-click on the box closes it. Disposal runs on the panel's thread when needed.
 */
using PriviDex;
using PriviDex.ValnedorIntLib;

using System.Runtime.CompilerServices;

namespace SolmeMex;

internal class propMonitor : IDisposable
{
	MonitorItem[] _monItems;

	System.Windows.Forms.Panel? _pnl_monitor;
	System.Windows.Forms.TextBox? _tb_bigView;
	System.Windows.Forms.ListView? _lv_Faults;
	System.Windows.Forms.Label? _lab_errors;
	System.Windows.Forms.Button? _b_ackFailure;

	MonitorItem? _activeBigView;

	public propMonitor(VariableCollection varCollection)
	{
		List<Variable> vl = varCollection.VarCollection(ValnedorInt.VL_FLAGS.VL_FLG_MONITOR);

		_activeBigView = null;

		_monItems = new MonitorItem[vl.Count];
		int i = 0;
		foreach (Variable v in vl)
		{

			_monItems[i] = new MonitorItem(v);
			_monItems[i].evnt_VisibleChanged += UpdateView;
			_monItems[i].evnt_Activated += activeItemChanged;

			varCollection.addVariableForUpdate(v);
			i++;

		}
	}
	~propMonitor()
	{
		LanbezaDevice.Log("Destruct monitor properties");
		LanbezaDevice.DisposeObject(this);
	}
	/// <summary>
	/// Off the UI thread the cleanup is marshalled through Invoke. On the UI thread any exception
	/// from it is swallowed.
	/// </summary>
	void IDisposable.Dispose()
	{
		LanbezaDevice.Log("Dispose monitor properties.");
		if (_pnl_monitor != null && _pnl_monitor.InvokeRequired)
		{
			_pnl_monitor.Invoke(new System.Windows.Forms.MethodInvoker(DisposeFunc), null);
		}
		else
		{
			try
			{
				DisposeFunc();
			}
			catch { }
		}
		LanbezaDevice.Log("Dispose monitor properties done.");
	}

	void DisposeFunc()
	{
		if (_tb_bigView != null)
		{
			_tb_bigView.Visible = false;
			_tb_bigView.DoubleClick -= tb_BigView_DoubleClick;
		}

		if (_monItems != null)
		{
			foreach (MonitorItem m in _monItems)
			{
				LanbezaDevice.DisposeObject(m);
			}
			_monItems = null!;
		}
	}

	void activeItemChanged(MonitorItem monItem, EventArgs e)
	{
		if (_activeBigView != null)
			_activeBigView.Deactivate();
		_activeBigView = monItem;
		_tb_bigView!.Visible = true;
	}
	void tb_BigView_DoubleClick(object? sender, EventArgs e)
	{
		if (_activeBigView != null)
			_activeBigView.Deactivate();
		_activeBigView = null;
		_tb_bigView!.Visible = false;
	}

	/// <summary>
	/// Stacks visible items 26 px apart in collection order and leaves hidden ones out. For
	/// example, with the second of three items hidden, the others get Top 0 and 26.
	/// </summary>
	void UpdateView(object? sender, bool dummy)
	{
		int pos = 0;

		foreach (MonitorItem m in _monItems)
		{
			if (m.Visible)
			{
				m.Top = pos;
				pos += 26;

			}
		}
	}

	public void ManualUpdate()
	{
		foreach (MonitorItem m in _monItems)
		{
			m.CheckManualUpdate();
		}
	}

	public void CreateView(System.Windows.Forms.TextBox tb_bigView, System.Windows.Forms.Panel varPanel, System.Windows.Forms.ListView lv_Faults, System.Windows.Forms.Label lab_errors, System.Windows.Forms.Button b_ackFailure)
	{
		_pnl_monitor = varPanel;

		_tb_bigView = tb_bigView;
		_tb_bigView.DoubleClick += tb_BigView_DoubleClick;
		_lv_Faults = lv_Faults;
		_lab_errors = lab_errors;
		_b_ackFailure = b_ackFailure;
		// Scrolled back to the top, so the Top values set by UpdateView count from the first row.
		varPanel.VerticalScroll.Value = 0;
		foreach (MonitorItem m in _monItems)
		{
			m.AddToView(varPanel, tb_bigView);
		}
		UpdateView(this, true);
	}


}
