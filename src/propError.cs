using PriviDex;
using PriviDex.ValnedorIntLib;

using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace SolmeMex;



/// <summary>
/// Reads the drive's event history and per-bit error counts on a background thread and raises
/// events as each entry arrives. Readers call Update lazily while the data is not up to date.
/// </summary>
internal class propError
{
	IntPtr csHandle;
	uint _HistLength;
	ErrorHistoryItem[] _errorHistory;
	uint[] _ErrorCountFull;
	bool _upToDate;

	Thread? _updateThread;
	long _updateThreadAbort;

	public event GenericErrorFunc? evnt_Error;
	public event EventHandler<ErrorHistoryItem>? evnt_NewErrorHistoryItem;
	public event ErrorCountFunc? evnt_NewErrorCountItem;

	internal delegate void ErrorCountFunc(object sender, uint errorBit, uint ErrorCount);

	public propError(IntPtr csHandle)
	{
		this.csHandle = csHandle;
		_HistLength = 0;
		_errorHistory = new ErrorHistoryItem[_HistLength];
		_upToDate = false;
		_ErrorCountFull = new uint[64];
	}


	void StartUpdateThread(uint histLength)
	{
		// Signals any running worker to stop before a new one is started. The worker checks this
		// flag between entries.
		Interlocked.Exchange(ref _updateThreadAbort, 1);
		if (_updateThread != null)
		{
			_updateThread.Join(); // wait for the thread to stop, so that it never runs alongside the new one
		}
		// The length is set only after the old worker has stopped, so it never reads a length
		// larger than its own array.
		_HistLength = histLength;
		_updateThreadAbort = 0;
		_updateThread = new Thread(UpdateThreadWork);
		_updateThread.Start();
	}


	void UpdateThreadWork()
	{
		// empty line to start gui update.
		evnt_NewErrorHistoryItem?.Invoke(this, null!);
		evnt_NewErrorCountItem?.Invoke(this, 0xFFFFu, 0);

		// The array is sized from the length read in Update. That length shrinks below if a read
		// fails, so readers must bound by _HistLength, not by the array length.
		_errorHistory = new ErrorHistoryItem[_HistLength];

		for (ushort i = 0; i < _HistLength; i++)
		{
			StringBuilder sb = new StringBuilder(100);
			ValnedorInt.CS_EventHistoryEntry event_item;
			bool info_valid;
			ValnedorInt.CS_STATUS status = ValnedorInt.GetEventHistoryEntry(csHandle, i, out event_item, out info_valid, sb, 100u);

			if (status != ValnedorInt.CS_STATUS.CC_OK)
			{
				// Truncates the history at the first failing entry. For example, if entry 3 of 10
				// fails, HistoryCount reports 3.
				_HistLength = i;
				break;
			}
			_errorHistory[i] = new ErrorHistoryItem(event_item, info_valid, sb.ToString());

			if (Interlocked.Read(ref _updateThreadAbort) != 0)
				return;

			evnt_NewErrorHistoryItem?.Invoke(this, _errorHistory[i]);
		}

		// 64 slots, one per error bit, matching the size of _ErrorCountFull.
		for (uint i = 0; i < 64; i++)
		{
			ValnedorInt.CS_STATUS status = ValnedorInt.GetErrorCount(csHandle, i, out uint cnt);
			if (status != ValnedorInt.CS_STATUS.CC_OK)
			{
				break;
			}
			_ErrorCountFull[i] = cnt;
			if (Interlocked.Read(ref _updateThreadAbort) != 0)
				return;
			// Only non-zero counts are reported to subscribers. Zero counts are stored silently.
			if (cnt > 0)
				evnt_NewErrorCountItem?.Invoke(this, i, cnt);
		}

		// This is reached only when no abort was seen, so an aborted run leaves _upToDate false
		// and the next read triggers a refresh.
		_upToDate = true;
	}
	public bool UpdateDone { get => _updateThread == null || !_updateThread.IsAlive; }

	public void Update()
	{
		// The history length is handed to the new worker. When the call fails, the previous
		// snapshot is kept and no thread is started.
		ValnedorInt.CS_STATUS status = ValnedorInt.GetEventHistoryInfo(csHandle, out uint histLength);
		if (status != ValnedorInt.CS_STATUS.CC_OK)
			return;

		_upToDate = false;
		StartUpdateThread(histLength);
	}

	public ErrorHistoryItem History(uint Index)
	{
		// Update only starts the worker; a running worker is not started again, and is waited for
		// so that no entry is read before it is filled.
		if (!_upToDate && UpdateDone)
			Update();
		_updateThread?.Join();
		if (Index >= _HistLength)
		{
			evnt_Error?.Invoke(this, ValnedorInt.CS_STATUS.CC_ERR_OUTOFINDEX);
			return new ErrorHistoryItem();
		}
		return _errorHistory[Index];
	}

	public uint HistoryCount
	{
		get
		{
			if (!_upToDate && UpdateDone)
				Update();
			_updateThread?.Join();
			return _HistLength;
		}
	}

	public uint ErrorCount(CError ErrorCode)
	{
		if (!_upToDate && UpdateDone)
			Update();
		_updateThread?.Join();
		for (uint i = 0; i < 64; i++)
		{
			// Returns the count of the lowest bit the code matches. An empty code gives 0.
			if (ErrorCode.ErrorBitNr(i))
				return _ErrorCountFull[i];
		}
		return 0;
	}


	public string getErrorDescription(CError ErrorCode)
	{
		if (ErrorCode.isEmpty)
			return "OK";
		StringBuilder sb = new StringBuilder(100);
		ValnedorInt.CS_Error er = ErrorCode.CS_Error;
		ValnedorInt.CS_STATUS statusError = ValnedorInt.GetErrorDescription(csHandle, ref er, sb, 100u);


		if (statusError == ValnedorInt.CS_STATUS.CC_OK)
		{
			return sb.ToString();
		}
		else if (statusError == ValnedorInt.CS_STATUS.CC_ERR_OUTOFINDEX)
		{
			return "unknown error";
		}

		// Any status other than OK or out-of-index returns an empty string.
		return "";
	}

}
