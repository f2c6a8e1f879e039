/*
 * Reads the device's runtime statistics through its handle and caches them. Every property first
 * calls Update while no successful read is cached, so a failed read is retried on the next access.
 * Update fetches the summary counters and then each entry by index. The time counters are in
 * seconds and are returned as TimeSpan values.
 */
using System;
using System.Windows.Forms;
using PriviDex.ValnedorIntLib;
using static PriviDex.ValnedorIntLib.ValnedorInt;


namespace SolmeMex
{
  class propRuntime
  {
    private IntPtr   csHandle;
    private uint _powerCycles;
    private uint _totalUpTime;
    private uint _upTime;
    private uint _totalRunTime;
    private uint _nr_of_entries;
    private runtimeStep[] _RunTimeSteps;
    /// <summary>
    /// Becomes true after a fully successful Update and stays true, so later values are read again
    /// only when Update is called directly.
    /// </summary>
    private bool _updated;

    public event GenericErrorFunc evnt_Error;

    public propRuntime(IntPtr csHandle)
    {
      this.csHandle = csHandle;
      _updated = false;
    }

    /// <summary>
    /// Filled through out arguments of GetRunTimeEntry, which is why its members are fields rather
    /// than properties.
    /// </summary>
    public class runtimeStep
    {
      public runtimeStep(){}
      public uint Hours;
      public uint LowerSpeedKrpm;
      public uint UpperSpeedKrpm;
    }

    public void Update()
    {
      CS_STATUS res = GetRunTimeInfo(csHandle, out _powerCycles, out _totalUpTime, out _upTime, out _totalRunTime, out _nr_of_entries);
      if (res == CS_STATUS.CC_OK)
      {
        _RunTimeSteps = new runtimeStep[_nr_of_entries];
        // Entries are read one by one; the first failure stops the loop and leaves res holding the
        // failed status.
        for (UInt16 i = 0; i < _nr_of_entries; i++)
        {
          _RunTimeSteps[i] = new runtimeStep();
          res = GetRunTimeEntry(csHandle, i, out _RunTimeSteps[i].Hours, out _RunTimeSteps[i].LowerSpeedKrpm, out _RunTimeSteps[i].UpperSpeedKrpm);
          if (res != CS_STATUS.CC_OK)
            break;
        }
      }
      // On failure (of the summary or of an entry) all counters read as zero and the next property
      // access tries again.
      if (res != CS_STATUS.CC_OK)
      {
        _powerCycles = 0;
        _totalUpTime = 0;
        _upTime = 0;
        _totalRunTime = 0;
        _RunTimeSteps = null;

        _updated = false;
        evnt_Error?.Invoke(this, res);
      }
      else
      {
        _updated = true;
      }

    }

    public UInt32 PowerCycles
    {
      get
      {
        if (!_updated)
          Update();
        return _powerCycles;
      }

    }

    public TimeSpan TotalRuntime
    {
      get
      {
        if (!_updated)
          Update();
        // For example, 7265 seconds yield 2 hours, 1 minute and 5 seconds.
        return TimeSpan.FromSeconds(_totalRunTime);
      }

    }

    public TimeSpan TotalUptime
    {
      get
      {
        if (!_updated)
          Update();
        return TimeSpan.FromSeconds(_totalUpTime);
      }

    }

    public TimeSpan Uptime
    {
      get
      {
        if (!_updated)
          Update();
        return TimeSpan.FromSeconds(_upTime);
      }
    }

    public int SpeedStepCount
    {
      get
      {
        if (!_updated)
          Update();
        // Reads as zero when no entries were read.
        return _RunTimeSteps?.Length ?? 0;
      }
    }

    public runtimeStep SpeedStep(int index)
    {
      if (!_updated)
        Update();
      // An index out of range, or missing data, gives a fresh step with every field 0 rather than
      // null.
      if ((_RunTimeSteps != null) && (index >= 0) && (index < _RunTimeSteps.Length))
        return _RunTimeSteps[index];
      else
        return new runtimeStep();
    }

  } // class propRuntime
}
