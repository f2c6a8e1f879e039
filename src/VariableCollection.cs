/*
 * Wraps a device's variable list, read through the ValnedorInt native library via the device
 * handle, and streams logged values into it. The list loads lazily on the first accessor call,
 * with _count at -1 meaning not loaded, and condition variables are linked after loading.
 * EnableLogging starts a managed event thread and registers a native callback. The callback maps
 * reported ids to Variable objects under _loggingMutex, pushes the values and signals mLogEvent,
 * and the thread turns each signal, or each 100 ms timeout, into evnt_Logging. Native failures and
 * per-variable errors both surface through evnt_Error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using PriviDex.ValnedorIntLib;
namespace SolmeMex
{
    internal class VariableCollection : IDisposable
    {
        /// <summary>
        /// Owning device; its Handle is cached in csHandle at construction and passed to every
        /// native call.
        /// </summary>
        private LanbezaDevice _celDevice;
        private IntPtr csHandle;
        /// <summary>
        /// Counts only variables loaded by loadVariables; a GetVarInfo failure sets it back to -1,
        /// so the next accessor loads again.
        /// </summary>
        private int _count; // = -1 if not initialized

        private List<Variable> _variables = new List<Variable>();
        /// <summary>
        /// Non-streaming variables that PeriodicUpdate polls.
        /// </summary>
        private List<Variable> _periodicUpdateVars = new List<Variable>();

        /// <summary>
        /// Guards _variables additions against the native callback, which looks up and walks lists
        /// on its own thread.
        /// </summary>
        private Mutex _loggingMutex = new Mutex();
        /// <summary>
        /// Set by the callback after each batch; waited on by the event thread.
        /// </summary>
        AutoResetEvent mLogEvent = new AutoResetEvent(false);
        Thread thEventThread;
        /// <summary>
        /// Nonzero tells the event thread to leave its loop; it is checked only after each wait and
        /// handler call.
        /// </summary>
        long mMustQuit;

        /// <summary>
        /// Held in a field so the delegate passed to native code stays referenced and is not
        /// garbage-collected while registered.
        /// </summary>
        private ValnedorInt.LoggingCallback logCallbackDel;
        private List<Variable> _logVars = new List<Variable>();
        private uint _prevLogCount;
        /// <summary>
        /// The id set from the previous callback; it decides whether _logVars must be rebuilt.
        /// </summary>
        private uint[] _prevLogIds = new uint[0];

        public event VoidFunction evnt_Logging;
        public event GenericErrorFunc evnt_Error;
    
        public VariableCollection(LanbezaDevice celDevice)
        {
            _celDevice = celDevice;
            csHandle = celDevice.Handle;
            _count = -1;
            _prevLogCount = 0;
            logCallbackDel = loggingAsyncCallBack;
        }

        /// <summary>
        /// Only logs and hands the object to DisposeObject.
        /// </summary>
        ~VariableCollection()
        {
            LanbezaDevice.Log("Destruct variable collection");
            LanbezaDevice.DisposeObject(this);
        }

        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose variable collection.");
            // The callback is unregistered before the thread is stopped, so no new batch signals
            // the thread while it is being joined.
            DisableLogging();
            ValnedorInt.SetAsyncLoggingCallback(csHandle,null,IntPtr.Zero);
            _variables.Clear();
            StopLoggingEventThread();
            // The mutex and event are disposed only after the thread has been joined, because the
            // thread waits on mLogEvent.
            _loggingMutex.Dispose();
            mLogEvent.Dispose();
            LanbezaDevice.Log("Dispose variable collection done.");
        }

        /// <summary>
        /// Runs on a native logging thread. The variable list is rebuilt when the reported count
        /// or any of the ids changes.
        /// </summary>
        private void loggingAsyncCallBack(IntPtr arg ,uint varCount, uint[] varIds, ValnedorInt.CS_TypeUnion[] values)
        {
            _loggingMutex.WaitOne();
            // The rebuild runs only when the set changes: ids {5,7} followed again by {5,7} reuse
            // _logVars, while {5,9} rebuild it.
            if (varCount != _prevLogCount || (varCount > 0 && !varIds.SequenceEqual(_prevLogIds)))
            {
                _logVars.Clear();
                for (int i = 0; i < varCount; i++)
                {
                    // An unknown id adds null, which keeps _logVars indices aligned with values;
                    // the null entries are skipped below.
                    Variable v = _variables.FirstOrDefault(x => x.Id == varIds[i]);
                    _logVars.Add(v);
                }
                _prevLogCount= varCount;
                _prevLogIds = varIds;
            }
            for (int i = 0; i < varCount; i++)
            {
                _logVars[i]?.Updated(values[i]);
            }
            _loggingMutex.ReleaseMutex();
            // Signalled after the mutex is released, so the handler runs without holding it.
            mLogEvent.Set();
        }
    

        private void StartLoggingEventThread()
        {
            // Any running thread is stopped first, so at most one event thread exists.
            StopLoggingEventThread();
            LanbezaDevice.Log("Start logging event thread");
            mMustQuit = 0;
            thEventThread  = new Thread(LoggingEventThreadWork);
            thEventThread.Start();
        }

        private void StopLoggingEventThread()
        {
            if (thEventThread != null)
            {
                LanbezaDevice.Log("Stop logging event thread");
                Interlocked.Exchange(ref mMustQuit, 1);
                // Blocks until the loop sees the flag, which can take up to one 100 ms wait plus a
                // handler call.
                thEventThread.Join();
                thEventThread = null;
            }
        }

        private void LoggingEventThreadWork()
        {
            do
            {
                // Both branches raise the event, so handlers run about every 100 ms even when no
                // data arrives; continue jumps to the quit check.
                if (mLogEvent.WaitOne(100, false))
                {
                    evnt_Logging?.Invoke(this,EventArgs.Empty);
                    continue;
                }
                else
                {
                    evnt_Logging?.Invoke(this, EventArgs.Empty); // with an event timeout of 100 ms - just as if an event has been send
                }
            } while (mMustQuit== 0);
        }

        public int Count
        {
            get
            {
                if (_count == -1)
                {
                    loadVariables();
                }
                return _count;
            }
        }

        public Variable Item(uint index)
        {
            if (_count == -1)
            {
                loadVariables();
            }

            // If loading failed, _count is -1 and every index fails this test, so the method
            // raises the error and returns null.
            if (index < _count)
                return _variables[(int)index];

            evnt_Error?.Invoke(this,ValnedorInt.CS_STATUS.CC_ERR_OUTOFINDEX);
            return null;
        }

        /// <summary>
        /// Returns null silently, whereas ItemById also raises CC_ERR_OUTOFINDEX.
        /// </summary>
        public Variable TryItemById(uint Id)
        {
            if (_count == -1)
            {
                loadVariables();
            }
            return _variables.FirstOrDefault(x => x.Id == Id);
        }

        private Variable ItemById(uint Id)
        {
            if (_count == -1)
            {
                loadVariables();
            }
            Variable v = _variables.FirstOrDefault(x => x.Id == Id);
            if (v != null)
                return v;

            evnt_Error?.Invoke(this, ValnedorInt.CS_STATUS.CC_ERR_OUTOFINDEX);
            return null;
        }

        /// <summary>
        /// Does not trigger loading; it polls only variables registered through
        /// addVariableForUpdate.
        /// </summary>
        public void PeriodicUpdate()
        {
            // Check Variabels
            foreach (Variable var in _periodicUpdateVars)
            {
                var.Update();
            }
        }

        public void addVariableForUpdate(Variable var)
        {
            // Streaming variables are left out, and adding the same variable twice has no effect.
            if ((var.Flags & ValnedorInt.VL_FLAGS.VL_FLG_STREAMING) == 0)
            {
                if (!_periodicUpdateVars.Contains(var))
                    _periodicUpdateVars.Add(var);
            }
        }

        public List<Variable> ParameterCollection()
        {
            if (_count == -1)
            {
                loadVariables();
            }
            List<Variable> param = new List<Variable>();
            foreach (Variable var in _variables)
            {
                if (var.IsParameter)
                    param.Add(var);
            }
            return param;
        }

        public List<Variable> VarCollection()
        {
            if (_count == -1)
            {
                loadVariables();
            }
            List<Variable> vars = new List<Variable>();
            foreach (Variable var in _variables)
            {
                if (!var.IsParameter)
                    vars.Add(var);
            }
            return vars;
        }

        /// <summary>
        /// A variable matches if it shares any bit with Flags: with Flags set to A|B, a parameter
        /// that has only B is included.
        /// </summary>
        public List<Variable> ParameterCollection(ValnedorInt.VL_FLAGS Flags)
        {
            if (_count == -1)
            {
                loadVariables();
            }
            List<Variable> param = new List<Variable>();
            foreach (Variable var in _variables)
            {
                if (var.IsParameter && (var.Flags & Flags) != 0)
                    param.Add(var);
            }
            return param;
        }

        public List<Variable> VarCollection(ValnedorInt.VL_FLAGS Flags)
        {
            if (_count == -1)
            {
                loadVariables();
            }
            List<Variable> vars = new List<Variable>();
            foreach (Variable var in _variables)
            {
                if (!var.IsParameter && (var.Flags & Flags) != 0)
                    vars.Add(var);
            }
            return vars;
        }

        /// <summary>
        /// The thread is already waiting before the first native batch can arrive; csHandle also
        /// goes back to the callback as its arg.
        /// </summary>
        public void EnableLogging()
        {
            StartLoggingEventThread();
            ValnedorInt.SetAsyncLoggingCallback(csHandle, logCallbackDel, csHandle);
        }

        public void DisableLogging()
        {
            ValnedorInt.SetAsyncLoggingCallback(csHandle, null, IntPtr.Zero);
            StopLoggingEventThread();
        }

        /// <summary>
        /// The variable is appended without changing _count, so Count and Item(index) don't reach
        /// it, while TryItemById and the logging callback do.
        /// </summary>
        public void AddExpertVariable(DebugVariable var)
        {
            uint varid;
            // On failure no variable is added and the status is raised through evnt_Error.
            var status = ValnedorInt.AddLoggingVariabe(csHandle, var.Address, var.Type, out varid);
            if (status == ValnedorInt.CS_STATUS.CC_OK)
            {
              // now add variable
                Variable v = var.getVariableObject(ref _celDevice,varid);
                // Under the logging mutex: the logging callback walks the list on its own thread.
                _loggingMutex.WaitOne();
                _variables.Add(v);
                _loggingMutex.ReleaseMutex();
            }
            else
                evnt_Error?.Invoke(this, status);
        }

        private void loadVariables()
        {
            // If GetVariableCount fails, _count stays 0, so no error is raised and later accessors
            // don't load again.
            _count = 0;
            ValnedorInt.CS_STATUS status;
            uint varCount;
            status = ValnedorInt.GetVariableCount(csHandle, out varCount);
            if (status == ValnedorInt.CS_STATUS.CC_OK)
            {
                for (uint varN = 0; varN < varCount; varN++)
                {
                    ValnedorInt.CS_VarInfo VarInfo;
                    status = ValnedorInt.GetVarInfo(csHandle, (UInt16)varN, out VarInfo);
                    if (status == ValnedorInt.CS_STATUS.CC_OK)
                    {
                        Variable v = new Variable(_celDevice,VarInfo);
                        // Errors from each variable are re-raised through this collection's
                        // evnt_Error.
                        v.evnt_ErrorEvent += evnthndl_ErrorEventHandler;
                        _loggingMutex.WaitOne();
                        _variables.Add(v);
                        _loggingMutex.ReleaseMutex();
                        _count++;
                    }
                    else
                    {
                        _count = -1;
                        evnt_Error?.Invoke(this, status);
                        break;
                    }
                }
            }
                  
            // Check Variables with Condition Variables
            foreach (Variable var in _variables)
            {
                // A ConditionVarId of 0 means no condition; when the id is not found, the variable
                // stays unlinked.
                if (var.ConditionVarId != 0)
                {
                    // Looked up in the list itself: after a failed load _count is -1, and
                    // TryItemById would reload while this loop walks the list.
                    Variable cV = _variables.FirstOrDefault(x => x.Id == var.ConditionVarId);
                    if (cV != null)
                        var.SetConditionVar(cV);
                }
            }
        }

        /// <summary>
        /// Replaces the variable as sender with this collection.
        /// </summary>
        private void evnthndl_ErrorEventHandler(object sender, ValnedorInt.CS_STATUS ErrCode)
        {
            evnt_Error?.Invoke(this, ErrCode);
        }
    }
}
