/*
 * Mirrors one device variable, identified by an id and a handle, reading and writing through
 * ValnedorInt. When the stored value changes, it raises a change event on the thread pool. Typed
 * setters clamp to the min/max limits and then call the union Set. That Set learns the variable's
 * type by a read if needed, writes, and on success caches the value. Get(out CS_TypeUnion) reads
 * the device and stores the value and type through ValueUpdated. The GetCache overloads return the
 * stored value once a type is known.
 */
using PriviDex.ValnedorIntLib;
using System;
using System.Threading;

namespace SolmeMex
{
    class InverterVariable
    {
        /// <summary>
        /// Handlers run on a thread-pool thread with the new value, not on the thread that read or
        /// wrote it.
        /// </summary>
        public event InverterVariableValueChangedFunc? Evnt_ValueChangedEvent = null;

        private ValnedorInt.CS_TypeUnion _value = new();
        /// <summary>
        /// Stays VL_INVALID until a read succeeds; GetCache and Set check it to decide whether to
        /// query the device first.
        /// </summary>
        private ValnedorInt.CS_Type _dwType = ValnedorInt.CS_Type.VL_INVALID;
        private readonly uint _id;
        private readonly IntPtr _csHandle;
        private ValnedorInt.CS_TypeUnion _minVal;
        private ValnedorInt.CS_TypeUnion _maxVal;
        readonly object _changedLock = new();

        /// <summary>
        /// Number of queued change-event workers, changed with Interlocked both by the queuing
        /// thread and by the workers.
        /// </summary>
        private long _threadWorkers_ts;
        /// <summary>
        /// Set by the finalizer so that no further change events are queued.
        /// </summary>
        private volatile bool _destructing;

        public InverterVariable(IntPtr csHandle, uint Id,
            ValnedorInt.CS_TypeUnion MinVal, ValnedorInt.CS_TypeUnion MaxVal)
        {
            _id = Id;
            _csHandle = csHandle;
            _minVal = MinVal;
            _maxVal = MaxVal;
            _value = new ValnedorInt.CS_TypeUnion();
            _threadWorkers_ts = 0;
        }

        ~InverterVariable()
        {
            LanbezaDevice.Log("Destruct inverter variable.");
            _destructing = true;
        }

        public ValnedorInt.CS_STATUS Set(bool val, ValnedorInt.PL_USER_DISP? access)
        {
            ValnedorInt.CS_TypeUnion pVal = new()
            {
                ULInteger = val ? 1U : 0U
            };

            // True becomes 1 and false 0, then both are clamped against the unsigned view of the
            // limits, so a max of 0 turns true into 0.
            if (pVal.ULInteger < this._minVal.ULInteger) pVal.ULInteger = _minVal.ULInteger;
            if (pVal.ULInteger > this._maxVal.ULInteger) pVal.ULInteger = _maxVal.ULInteger;

            return Set(pVal, access);
        }
        public ValnedorInt.CS_STATUS Set(int val, ValnedorInt.PL_USER_DISP? access)
        {
            ValnedorInt.CS_TypeUnion pVal = new();

            // The signed view of the limits is used; with min -10 and max 10, an input of 25 is
            // written as 10.
            if (val < this._minVal.LInteger) val = _minVal.LInteger;
            if (val > this._maxVal.LInteger) val = _maxVal.LInteger;
            pVal.LInteger = val;

            return Set(pVal, access);
        }

        public ValnedorInt.CS_STATUS Set(uint val, ValnedorInt.PL_USER_DISP? access)
        {
            ValnedorInt.CS_TypeUnion pVal = new();

            if (val < this._minVal.ULInteger) val = _minVal.ULInteger;
            if (val > this._maxVal.ULInteger) val = _maxVal.ULInteger;
            pVal.ULInteger = val;

            return Set(pVal, access);
        }

        public ValnedorInt.CS_STATUS Set(float val, ValnedorInt.PL_USER_DISP? access)
        {
            ValnedorInt.CS_TypeUnion pVal = new();

            if (val < this._minVal.FloatVal) val = _minVal.FloatVal;
            if (val > this._maxVal.FloatVal) val = _maxVal.FloatVal;
            pVal.FloatVal = val;

            return Set(pVal, access);
        }

        public ValnedorInt.CS_STATUS Get(out int locValue)
        {
            var iRetVal = Get(out ValnedorInt.CS_TypeUnion CSvalue);
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK) { locValue = CSvalue.LInteger; return iRetVal; }

            // After a failed read, the last cached value is returned with the failing status, so
            // callers must check the status, not the value.
            locValue = _value.LInteger;
            return iRetVal;
        }
        public ValnedorInt.CS_STATUS Get(out uint locValue)
        {
            var iRetVal = Get(out ValnedorInt.CS_TypeUnion CSvalue);
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK) { locValue = CSvalue.ULInteger; return iRetVal; }

            locValue = _value.ULInteger;
            return iRetVal;
        }

        public ValnedorInt.CS_STATUS Get(out float locValue)
        {
            var iRetVal = Get(out ValnedorInt.CS_TypeUnion CSvalue);
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK) { locValue = CSvalue.FloatVal; return iRetVal; }

            locValue = _value.FloatVal;
            return iRetVal;
        }

        public ValnedorInt.CS_STATUS GetCache(out float val)
        {
            // VL_INVALID means no read has succeeded yet, so nothing is cached and a device read
            // is made instead.
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                return Get(out val);
            }
            val = _value.FloatVal;
            return ValnedorInt.CS_STATUS.CC_OK;
        }

        public ValnedorInt.CS_STATUS GetCache(out int val)
        {
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                return Get(out val);
            }
            val = _value.LInteger;
            return ValnedorInt.CS_STATUS.CC_OK;
        }

        public ValnedorInt.CS_STATUS GetCache(out uint val)
        {
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                return Get(out val);
            }
            val = _value.ULInteger;
            return ValnedorInt.CS_STATUS.CC_OK;
        }

        public ValnedorInt.CS_STATUS GetCache(out bool val)
        {
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                return Get(out val);
            }
            val = _value.ULInteger != 0;
            return ValnedorInt.CS_STATUS.CC_OK;
        }

        private ValnedorInt.CS_STATUS Get(out bool locValue)
        {
            var iRetVal = Get(out ValnedorInt.CS_TypeUnion CSvalue);
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK) { locValue = CSvalue.ULInteger != 0; return iRetVal; }

            locValue = _value.ULInteger != 0;
            return iRetVal;
        }

        private void updateThreadWork(object? arg)
        {
            // arg is the value captured when the work item was queued; the counter drops only
            // after all handlers return.
            Evnt_ValueChangedEvent?.Invoke(this, (ValnedorInt.CS_TypeUnion)arg!);
            Interlocked.Decrement(ref _threadWorkers_ts);
        }

        private void startValueChangedThread()
        {
            if (!_destructing)
            {
                // Waits up to three 1 ms sleeps for earlier workers to finish; this runs inside
                // ValueUpdated's lock, so other updates block meanwhile.
                for (var i = 3; Interlocked.Read(ref _threadWorkers_ts) != 0 && i > 0; --i)
                    Thread.Sleep(1);
                // If workers are still pending, the event is queued anyway after logging, so
                // handlers may run concurrently.
                if (Interlocked.Read(ref _threadWorkers_ts) != 0)
                    LanbezaDevice.Log(_id + " - Multiple update thread - " + _threadWorkers_ts + ": " + _value.ULInteger);
                if (ThreadPool.QueueUserWorkItem(updateThreadWork, _value))
                {
                    // Counted only when queuing succeeded; a rejected work item raises no event.
                    Interlocked.Increment(ref _threadWorkers_ts);
                }
            }
        }

        public void ValueUpdated(ValnedorInt.CS_TypeUnion val, ValnedorInt.CS_Type type)
        {
            lock (_changedLock)
            {
                // For 16-bit variables the low 16 bits are sign-extended, so an LInteger of 65535
                // becomes -1.
                if (type == ValnedorInt.CS_Type.VL_INT16)
                    val.LInteger = (short)val.LInteger;
                this._dwType = type;
                // Change is detected on the unsigned view, so a read with the same bits raises no
                // event, though the type is still updated.
                if (val.ULInteger != _value.ULInteger)
                {
                    _value = val;
                    startValueChangedThread();
                }
            }
        }

        public void ValueUpdated(ValnedorInt.CS_TypeUnion val)
        {
            // Keeps the type learned earlier; used after a write, which reports no type.
            ValueUpdated(val, this._dwType);
        }

        public ValnedorInt.CS_STATUS Get(out ValnedorInt.CS_TypeUnion val)
        {
            var iRetVal = ValnedorInt.ReadValueById(_csHandle, this._id, out val, out var dwType);

            // A successful read refreshes the cache and type and may raise the change event.
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK) { ValueUpdated(val, dwType); }
            return iRetVal;
        }

        public ValnedorInt.CS_STATUS GetCache(out ValnedorInt.CS_TypeUnion val)
        {
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                return Get(out val);
            }
            val = _value;
            return ValnedorInt.CS_STATUS.CC_OK;
        }

        public ValnedorInt.CS_STATUS getUserAccessLevel(out ValnedorInt.PL_USER_DISP level)
        {
            return ValnedorInt.ReadUserAccessFlagById(_csHandle, _id, out level);
        }

        public ValnedorInt.CS_STATUS Set(ValnedorInt.CS_TypeUnion val, ValnedorInt.PL_USER_DISP? access)
        {
            ValnedorInt.CS_STATUS iRetVal = ValnedorInt.CS_STATUS.CC_OK;
            // A write needs the variable's type, so an unknown type is first learned with a read;
            // if that read fails, nothing is written.
            if (_dwType == ValnedorInt.CS_Type.VL_INVALID)
            {
                iRetVal = Get(out ValnedorInt.CS_TypeUnion _);
                if (iRetVal != ValnedorInt.CS_STATUS.CC_OK)
                {
                    return iRetVal;
                }
            }
            if (access.HasValue)
            {
                iRetVal = ValnedorInt.WriteValueById(_csHandle, _id, ref val, _dwType, access.Value, true);
            }
            else
            {
                iRetVal = ValnedorInt.WriteValueById(_csHandle, _id, ref val, _dwType,
                        ValnedorInt.PL_USER_DISP.PL_USER_HIDDEN, false);
            }
            
            // An out-of-range result is turned into CC_OK, so the caller sees success and the
            // passed value is cached and may raise the change event.
            if (iRetVal == ValnedorInt.CS_STATUS.CC_ERR_OUT_OF_RANGE)
            {
                // Don't do anything if it's funky.
                iRetVal = ValnedorInt.CS_STATUS.CC_OK;
            }
            // The cache takes the value that was sent rather than re-reading the device.
            if (iRetVal == ValnedorInt.CS_STATUS.CC_OK)
                ValueUpdated(val);
            return iRetVal;
        }
    }
}
