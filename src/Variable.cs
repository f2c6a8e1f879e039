/*
 * Wraps one device variable. It keeps the variable's metadata (type, range, flags, access level)
 * and hands reads, writes and cache access to an InverterVariable created in the constructor,
 * whose value-changed event is raised again as evnt_ValueChanged. SetConditionVar links another
 * Variable, and each value change of that variable (and each virtual change, while VirtualChange
 * is on) updates ConditionalVisible and ConditionalEnabled by comparing the value with _condVal.
 * Update starts an asynchronous read whose callback pushes the result into the InverterVariable. A
 * virtual value set through VirtualUIntValue is returned by the cache getters until any read,
 * write or Update clears it. Status codes other than CC_OK are reported through evnt_ErrorEvent
 * instead of exceptions.
 */
using PriviDex.ValnedorIntLib;

namespace SolmeMex;

/// <summary>
/// Implement variable class in ValnedorInt to support on changed event.
/// </summary>
internal class Variable
{
    /// <summary>
    /// Ids of header, section and subsection variables, which are always visible and enabled for the user.
    /// </summary>
    public static uint SubSectionId = 0;
    /// <summary>
    /// These ids are static, so every Variable shares them. UserVisible and UserEnabled return true
    /// for any variable whose Id matches one of them. All three start at 0, so a variable with Id 0
    /// gets this treatment until the ids are assigned.
    /// </summary>
    public static uint SectionId = 0;
    public static uint HeaderId = 0;

    /// <summary>
    /// The device's Handle is copied into _csHandle once, at construction. It is passed to the
    /// enumeration queries and to the asynchronous read.
    /// </summary>
    public readonly LanbezaDevice CelDevice;
    private nint _csHandle;
    /// <summary>
    /// Holds the actual value and cache. Every value getter and setter, and every write, goes
    /// through this object.
    /// </summary>
    private InverterVariable _invVar;
    public uint Id { get; private set; }
    public string Unit { get; private set; }
    /// <summary>
    /// Starts true and is changed only by evnthndl_ArgValChanged, which raises
    /// evnt_ConditionalVisibleChanged when the value flips.
    /// </summary>
    public bool ConditionalVisible { get; private set; }

    /// <summary>
    /// When true, Name appends "@" and the device's current name to the stored name.
    /// </summary>
    public bool FullName { get; set; } = false;

    public PriviDex.ValnedorIntLib.ValnedorInt.CS_Type VarType { get; private set; }
    public PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS Flags { get; private set; }
    public bool ConditionalEnabled { get; private set; }
    /// <summary>
    /// Stored as double whatever the variable type. The constructors fill it from the union field
    /// that matches VarType.
    /// </summary>
    public double Maximum { get; private set; }
    public double Minimum { get; private set; }
    private string _name;
    private string[] _enumStrs;
    private uint[] _enumVals;
    /// <summary>
    /// Only the CS_VarInfo constructor can set this to true; the explicit-field constructor leaves
    /// it false.
    /// </summary>
    public readonly bool IsParameter;

    /// <summary>
    /// Never holds a level above PL_USER_READWRITE; both constructors and RefreshUserAccessibility
    /// clamp to it.
    /// </summary>
    private PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP _userAccessLevel;
    public uint ConditionVarId { get { return _condVarId; } }
    /// <summary>
    /// Id and comparison value of the condition variable. The Variable object itself is attached
    /// later through SetConditionVar and stays null until then.
    /// </summary>
    private uint _condVarId;
    private uint _condVal;
    private Variable? _condVar;
    /// <summary>
    /// False until UpdateEnum succeeds. Each enum accessor checks it and loads the enumeration on
    /// first use.
    /// </summary>
    private bool _enumUpToDate;
    public event VariableValueChangedFunc? evnt_ValueChanged, evnt_VirtualValueChanged;
    public event BoolValueChangedFunc? evnt_ConditionalVisibleChanged, evnt_ConditionalEnabledChanged;
    public event GenericErrorFunc? evnt_ErrorEvent;
    public event VoidFunction? evnt_Destructing;
    /// <summary>
    /// A single delegate instance, created once and reused by every Update call, so the same object
    /// is passed each time.
    /// </summary>
    private PriviDex.ValnedorIntLib.ValnedorInt.VariableReadCallback callbackDel;
    /// <summary>
    /// _virtualChange decides whether this variable also reacts to virtual value changes of its
    /// condition variable. _virtualVal and _virtualValSet hold a local value that overrides the
    /// cache until it is cleared.
    /// </summary>
    private bool _virtualChange;
    private PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion _virtualVal;
    private bool _virtualValSet;

    /// <summary>
    /// Contruct Variable.
    /// </summary>
    /// <param name="id">Variable-ID</param>
    /// <param name="Name">Name</param>
    /// <param name="Unit">Measurement unit</param>
    /// <param name="Type">Type of variable</param>
    /// <param name="Flags">Variable flags</param>
    /// <param name="UserAccessLevel">User access level</param>
    /// <param name="MinVal">Minimal (Float) value</param>
    /// <param name="MaxVal">Maximal (Float) value</param>
    public Variable(LanbezaDevice celDevice, uint id, string Name, string Unit, PriviDex.ValnedorIntLib.ValnedorInt.CS_Type Type, PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS Flags, PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP UserAccessLevel, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion MinVal, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion MaxVal)
    {
        CelDevice = celDevice;
        _csHandle = celDevice.Handle;

        Id = id;
        this.Flags = Flags;
        // Access levels above PL_USER_READWRITE are stored as PL_USER_READWRITE, so UserVisible
        // and UserEnabled only ever see that level or a lower one.
        if ((UserAccessLevel > PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE))
        {
            _userAccessLevel = PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE;
        }
        else
        {
            _userAccessLevel = UserAccessLevel;
        }
        _name = Name;
        this.Unit = Unit;
        VarType = Type;
        // The range is read from the union field that matches the type: FloatVal for float,
        // LInteger for the 16- and 32-bit signed types, and ULInteger for every other type.
        switch (VarType)
        {
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                Maximum = MaxVal.FloatVal;
                Minimum = MinVal.FloatVal;
                break;
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                Maximum = MaxVal.LInteger;
                Minimum = MinVal.LInteger;
                break;
            default:                                                // also is VL_UNIT
                Maximum = MaxVal.ULInteger;
                Minimum = MinVal.ULInteger;
                break;
        }
        // This constructor takes no condition data, so the condition id and value stay 0.
        _condVarId = 0;
        _condVal = 0;
        _condVar = null;
        _invVar = new InverterVariable(_csHandle, Id, MinVal, MaxVal);
        // Subscribing here means every value change reported by the InverterVariable is raised
        // again to this Variable's listeners.
        _invVar.Evnt_ValueChangedEvent += new InverterVariableValueChangedFunc(evnthndl_ValChanged);
        ConditionalVisible = true;
        ConditionalEnabled = true;
        _virtualChange = false;
        callbackDel = new PriviDex.ValnedorIntLib.ValnedorInt.VariableReadCallback(varReadAsyncCallBack);
        _enumUpToDate = false;
        _virtualValSet = false;
        _enumStrs = new string[0];
        _enumVals = new uint[0];
        // Enumeration arrays start empty and _enumUpToDate starts false, so the first enum access
        // queries the device.
        IsParameter = false;
    }

    /// <summary>
    /// Construct Variable.
    /// </summary>
    /// <param name="varBuffer">Struct holding information give by CelcomInt.dll</param>
    public unsafe Variable(LanbezaDevice celDevice, PriviDex.ValnedorIntLib.ValnedorInt.CS_VarInfo varBuffer)
    {
        CelDevice = celDevice;
        _csHandle = celDevice.Handle;

        Id = varBuffer.Id;
        // Any nonzero IsParameter in the buffer counts as true.
        IsParameter = (varBuffer.IsParameter != 0);
        Flags = varBuffer.Flags;
        if ((varBuffer.UserAccessbility > PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE))
        {
            _userAccessLevel = PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE;
        }
        else
        {
            _userAccessLevel = varBuffer.UserAccessbility;
        }
        // Name and Unit are fixed-size character fields in the buffer and are turned into strings
        // by the library helper.
        _name = PriviDex.ValnedorIntLib.ValnedorInt.FixedCharArrayToString(&varBuffer.Name.FixedElementField, 36);
        Unit = PriviDex.ValnedorIntLib.ValnedorInt.FixedCharArrayToString(&varBuffer.Unit.FixedElementField, 11);
        VarType = varBuffer.Type;
        switch (VarType)
        {
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                Maximum = varBuffer.Max.FloatVal;
                Minimum = varBuffer.Min.FloatVal;
                break;
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                Maximum = varBuffer.Max.LInteger;
                Minimum = varBuffer.Min.LInteger;
                break;
            default:
                Maximum = varBuffer.Max.ULInteger;
                Minimum = varBuffer.Min.ULInteger;
                break;
        }
        // ArgumentId and ArgumentVal from the buffer become the condition id and value. The caller
        // must still look up that variable and pass it to SetConditionVar.
        _condVarId = varBuffer.ArgumentId;
        _condVal = varBuffer.ArgumentVal;
        _condVar = null;
        _invVar = new InverterVariable(_csHandle, varBuffer.Id, varBuffer.Min, varBuffer.Max);
        _invVar.Evnt_ValueChangedEvent += new InverterVariableValueChangedFunc(evnthndl_ValChanged);
        ConditionalVisible = true;
        ConditionalEnabled = true;
        _virtualChange = false;
        callbackDel = new PriviDex.ValnedorIntLib.ValnedorInt.VariableReadCallback(varReadAsyncCallBack);
        _enumUpToDate = false;
        _virtualValSet = false;
        _enumStrs = new string[0];
        _enumVals = new uint[0];
    }

    /// <summary>
    /// Class destructor. Need to release InverterVariable and remove its event handler.
    /// </summary>
    ~Variable()
    {
        // Raises evnt_Destructing so listeners can drop the object, then clears the references it
        // holds.
        LanbezaDevice.Log("Destruct Variable.");
        // send destructing event
        evnt_Destructing?.Invoke(this, System.EventArgs.Empty);
        _invVar = null;
        _name = null;
        callbackDel = null;
        _enumStrs = null;
        _enumVals = null;
        LanbezaDevice.Log("Destruct Variable done.");
    }

    /// <summary>
    /// Sets Variable Argument for coditional visibility/enabledness
    /// </summary>
    /// <param name="conditionVar"></param>
    public void SetConditionVar(Variable conditionVar)
    {
        // A variable passed as its own condition is ignored, so it never subscribes to its own
        // events.
        if (this == conditionVar)
        {
            return;
        }
        _condVar = conditionVar;
        // The real value event is always subscribed. The virtual event is also subscribed when
        // VirtualChange is already on, which matches what the VirtualChange setter does later.
        _condVar!.evnt_ValueChanged += new VariableValueChangedFunc(evnthndl_ArgValChanged);
        if (_virtualChange)
        {
            _condVar.evnt_VirtualValueChanged += new VariableValueChangedFunc(evnthndl_ArgValChanged);
        }
        // Runs the check once right away with the condition variable's current CacheValue, which
        // may be its virtual value. This sets the flags before any change event arrives.
        evnthndl_ArgValChanged(_condVar, _condVar.CacheValue);
    }

    /// <summary>
    /// Reads the access level again through the InverterVariable and clamps it in the same way as
    /// the constructors.
    /// </summary>
    public void RefreshUserAccessibility()
    {
        PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP tmp;
        checkError(_invVar.getUserAccessLevel(out tmp));
        if (tmp > PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE)
        {
            _userAccessLevel = PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE;
        }
        else
        {
            _userAccessLevel = tmp;
        }
    }

    /// <summary>
    /// Implementation of Argument eventform for conditional visibility.
    /// </summary>
    /// <param name="variable">Buffer for Variable.</param>
    /// <param name="value">Value read from device.</param>
    private void evnthndl_ArgValChanged(Variable variable, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value)
    {
        // Both values start at their current state, so a flag group that is not set leaves that
        // state unchanged.
        bool newVisibleVal = ConditionalVisible;
        bool newEnabledVal = ConditionalEnabled;

        // VL_FLG_VISIBLE makes the variable visible when the condition value equals _condVal.
        // VL_FLG_HIDDEN alone makes it visible when the value differs. For example, with _condVal
        // 2 and VISIBLE set, 2 shows it and 3 hides it. When both flags are set, VISIBLE wins.
        if ((Flags & (PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_VISIBLE | PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_HIDDEN)) != 0)
        {
            if ((Flags & PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_VISIBLE) != 0)
            {
                // The comparison always uses the ULInteger field of the union, whatever the
                // condition variable's type.
                newVisibleVal = (value.ULInteger == _condVal);
            }
            else
            {
                newVisibleVal = (value.ULInteger != _condVal);
            }
            // The event is raised only when the state actually changes, so repeated equal values
            // cause no extra notifications.
            if (ConditionalVisible != newVisibleVal)
            {
                ConditionalVisible = newVisibleVal;
                evnt_ConditionalVisibleChanged?.Invoke(this, ConditionalVisible);
            }
        }

        // Enabled state follows the same rule: VL_FLG_ENABLED means enabled on equality,
        // VL_FLG_DISABLED alone means enabled on inequality.
        if ((Flags & (PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_ENABLED | PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_DISABLED)) != 0)
        {
            if ((Flags & PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_ENABLED) != 0)
            {
                newEnabledVal = (value.ULInteger == _condVal);
            }
            else
            {
                newEnabledVal = (value.ULInteger != _condVal);
            }
            if (ConditionalEnabled != newEnabledVal)
            {
                ConditionalEnabled = newEnabledVal;
                evnt_ConditionalEnabledChanged?.Invoke(this, ConditionalEnabled);
            }
        }
    }

    /// <summary>
    /// Asynchronous Callback function for Variable Read starter in celcommInt.dll
    /// </summary>
    /// <param name="callBackArg">Additional Information to use realtime variables</param>
    /// <param name="status">Returnvalue from CelcomInt.dll (should only be CS_OK) if something fails, error event is send.</param>
    /// <param name="VarId">VariableId which is updated.</param>
    /// <param name="value">Value of Variable read from device.</param>
    /// <param name="type">Type of variable value.</param>
    private void varReadAsyncCallBack(nint arg, PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS status, uint VarId, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value, PriviDex.ValnedorIntLib.ValnedorInt.CS_Type type)
    {
        // This is the completion of the read started in Update. On success the value goes into the
        // InverterVariable, which may then raise evnt_ValueChanged through evnthndl_ValChanged.
        // Otherwise the status is sent to evnt_ErrorEvent.
        if (status == PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
        {
            _invVar.ValueUpdated(value, type);
        }
        else
        {
            evnthndl_ErrorEventHandler(this, status);
        }
    }

    /// <summary>
    /// Ask eventform class variable for enumeration.
    /// </summary>
    private void UpdateEnum()
    {
        // Only VL_ENUM and VL_BOOL variables query the device. Any other type is marked up to date
        // with empty arrays.
        if ((VarType == PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_ENUM) || (VarType == PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_BOOL))
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS ret;
            uint num;
            // If the count query fails, ret keeps the error and the arrays stay as they were. The
            // cache is not marked up to date, so the next enum access tries again.
            if (checkError(ret = PriviDex.ValnedorIntLib.ValnedorInt.GetVarEnumCount(_csHandle, Id, out num))) 
            {
                // A count of 0 leaves both arrays empty with ret CC_OK, so the cache counts as up
                // to date.
                _enumStrs = new string[num];
                _enumVals = new uint[num];
                for (uint i = 0; i < num; i++)
                {
                    // Each entry name is read into a 100-character buffer, the same size passed to
                    // GetVarEnum.
                    System.Text.StringBuilder sbTxt = new System.Text.StringBuilder(100);
                    uint val;
                    // On a failed entry the loop stops and the arrays keep only the entries read
                    // so far; ret keeps the error so the cache is not marked up to date.
                    if (!checkError(ret = PriviDex.ValnedorIntLib.ValnedorInt.GetVarEnum(_csHandle, Id, i, out val, sbTxt, 100))) 
                    {
                        // Cuts both arrays down to the i entries already filled. For example, a
                        // failure at i = 3 keeps entries 0 to 2.
                        System.Array.Resize(ref _enumStrs, (int)i);
                        System.Array.Resize(ref _enumVals, (int)i);
                        break;
                    }
                    _enumStrs[i] = sbTxt.ToString();
                    _enumVals[i] = val;
                }
            }
            if (ret == PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK)
            {
                _enumUpToDate = true;
            }
        }
        else
        {
            _enumUpToDate = true;
        }
    }

    /// <summary>
    /// Gets and sets virtual changes on/off.
    /// </summary>
    public bool VirtualChange {
        get { return _virtualChange; }
        // Subscribing or unsubscribing the condition variable's virtual event follows the flag.
        // Removal works because a new delegate for the same method and target counts as equal. The
        // flag is stored only while a condition variable is attached, and SetConditionVar reads it
        // when attaching.
        set
        {
            if (value != _virtualChange)
            {
                if (_condVar != null)
                {
                    if (value)
                    {
                        _condVar.evnt_VirtualValueChanged += new VariableValueChangedFunc(evnthndl_ArgValChanged);
                    }
                    else
                    {
                        _condVar.evnt_VirtualValueChanged -= new VariableValueChangedFunc(evnthndl_ArgValChanged);
                    }
                    _virtualChange = value;
                }
            }
        }
    }
    /// <summary>
    /// CacheValue of variable in float format.
    /// </summary>
    public float CacheFltValue
    {
        // Reads the InverterVariable cache, not the virtual value, and turns the field chosen by
        // VarType into a float. If GetCache fails, the error event is raised and tmp is still
        // converted and returned.
        get
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;

            checkError(_invVar.GetCache(out tmp));
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return tmp.LInteger;
                default:
                    return tmp.ULInteger;
            }
        }
    }
    /// <summary>
    /// CacheValue of Variable in int format.
    /// </summary>
    public int CacheIntValue
    {
        // Float values are cut toward zero, so 2.7 gives 2. In the default unchecked context a
        // ULInteger above int.MaxValue wraps, so 4294967295 gives -1.
        get
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;
            checkError(_invVar.GetCache(out tmp));
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return (int)tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return tmp.LInteger;
                default:
                    return (int)tmp.ULInteger;
            }
        }
    }
    /// <summary>
    /// CacheValue of Variable in uint format.
    /// </summary>
    public uint CacheUIntValue
    {
        // Signed and float values are cast to uint. In the default unchecked context a LInteger of
        // -1 becomes 4294967295.
        get
        {
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;
            checkError(_invVar.GetCache(out tmp));
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return (uint)tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return (uint)tmp.LInteger;
                default:
                    return tmp.ULInteger;
            }
        }
    }

    /// <summary>
    /// CacheValue of Variable in bool format.
    /// </summary>
    private bool CacheBoolValue
    {
        get
        {
            // True for any nonzero cached value, taken through CacheUIntValue's type conversion.
            return (this.CacheUIntValue != 0);
        }
    }

    /// <summary>
    /// Sets VirtualValue.
    /// </summary>
    public uint VirtualUIntValue
    {
        set
        {
            // Only the ULInteger field is written. CacheValue and getCacheValue return this value
            // until a read, write or Update clears _virtualValSet. The event lets dependent
            // Variables with VirtualChange on check their conditions again.
            _virtualValSet = true;
            _virtualVal.ULInteger = value;
            evnt_VirtualValueChanged?.Invoke(this, _virtualVal);
        }
    }
    /// <summary>
    /// Gets and sets float value of variable.
    /// </summary>
    public float FltValue
    {
        get
        {
            // Every typed value getter clears the virtual value first and then reads through
            // _invVar.Get, unlike the Cache getters, which use GetCache.
            _virtualValSet = false;
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;

            checkError(_invVar.Get(out tmp));
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return tmp.LInteger;
                default:
                    return (float)tmp.ULInteger;
            }
        }
        set
        {
            _virtualValSet = false;
            // The float is stored in the field for VarType. Integer types cut it toward zero, so
            // 3.9 gives 3. Set is called with null access, which is also true of the other
            // property setters.
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    tmp.FloatVal = value;
                    break;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    tmp.LInteger = (int)value;
                    break;
                default:
                    tmp.ULInteger = (uint)value;
                    break;
            }
            checkError(_invVar.Set(tmp, null));
        }
    }
    /// <summary>
    /// Gets and sets int value of variable.
    /// </summary>
    public int IntValue
    {
        get
        {
            _virtualValSet = false;
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;

            checkError(_invVar.Get(out tmp));

            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return (int)tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return tmp.LInteger;
                default:
                    return (int)tmp.ULInteger;
            }
        }
        set
        {
            _virtualValSet = false;
            // For float variables the int is widened to float, so very large values may lose
            // precision.
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    tmp.FloatVal = value;
                    break;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    tmp.LInteger = value;
                    break;
                default:
                    tmp.ULInteger = (uint)value;
                    break;

            }
            checkError(_invVar.Set(tmp, null));
        }
    }
    /// <summary>
    /// Gets and sets uint value of variable.
    /// </summary>
    public uint UIntValue
    {
        get
        {
            _virtualValSet = false;
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;

            checkError(_invVar.Get(out tmp));
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    return (uint)tmp.FloatVal;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    return (uint)tmp.LInteger;
                default:
                    return tmp.ULInteger;
            }
        }
        set
        {
            _virtualValSet = false;
            // Uint input for a signed type is cast to int, and in the unchecked context values
            // above int.MaxValue wrap to negative numbers.
            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp = new PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion();
            switch (VarType)
            {
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                    tmp.FloatVal = (float)value;
                    break;
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
                case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                    tmp.LInteger = (int)value;
                    break;
                default:
                    tmp.ULInteger = value;
                    break;

            }
            checkError(_invVar.Set(tmp, null));
        }
    }
    /// <summary>
    /// Gets and sets bool value of variable.
    /// </summary>
    private bool BoolValue
    {
        get
        {
            // Goes through UIntValue, so it also clears the virtual value and reads through Get.
            return (UIntValue != 0);
        }
        set
        {
            // Writes 1 for true and 0 for false through the UIntValue setter.
            UIntValue = (uint)(value ? 1 : 0);
        }
    }
    /// <summary>
    /// Gets name of variable.
    /// </summary>
    public string Name
    {
        get
        {
            // With FullName set, "Speed" on a device whose current name is "A" returns "Speed@A".
            if (FullName)
            {
                return _name + "@" + CelDevice.getActualDeviceName();
            }
            return _name;
        }
    }
    public PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP UserAccessLevel { get { return _userAccessLevel; } }
    /// <summary>
    /// Gets if write access is granted.
    /// </summary>
    public bool ReadOnly
    {
        get
        {
            // Taken only from the VL_FLG_READONLY bit of Flags, not from the user access level.
            return (0 != ((int)Flags & (int)PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_READONLY));
        }
    }
    /// <summary>
    /// Gets if variable generates a log. 
    /// </summary>
    private bool Logging
    {
        get
        {
            return (0 != ((int)Flags & (int)PriviDex.ValnedorIntLib.ValnedorInt.VL_FLAGS.VL_FLG_LOGGING));
        }
    }
    /// <summary>
    /// Gets if variable is visible by user.
    /// </summary>
    public bool UserVisible
    {
        get
        {
            // The header, section and subsection ids are visible whatever their access level. Any
            // other variable is visible at PL_USER_READONLY or PL_USER_READWRITE.
            if ((Id == HeaderId) || (Id == SectionId) || (Id == SubSectionId))
            {
                return true;
            }
            return ((_userAccessLevel == PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READONLY) || (_userAccessLevel == PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE));
        }
    }
    /// <summary>
    /// Gets if variable is enabled for user.
    /// </summary>
    public bool UserEnabled
    {
        get
        {
            if ((Id == HeaderId) || (Id == SectionId) || (Id == SubSectionId))
            {
                return true;
            }
            // Outside the three shared ids, only PL_USER_READWRITE counts as enabled.
            return (_userAccessLevel == PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP.PL_USER_READWRITE);
        }
    }
    /// <summary>
    /// Gets enumeration of varaible as an array of string.
    /// </summary>
    public string[] EnumArray
    {
        get
        {
            // Returns the internal array itself, so changes made by a caller change the cached
            // enumeration.
            if (!_enumUpToDate)
            {
                UpdateEnum();
            }
            return _enumStrs;
        }
    }

    /// <summary>
    /// Gets value of enumeration entry from its name.
    /// </summary>
    /// <param name="name">Name of enumeration entry.</param>
    /// <returns>Value of enumeration entry.</returns>
    private uint getValForName(string name)
    {
        // If no name matches, ind stays 0 and the first entry's value is returned. An empty
        // enumeration returns 0. CompareTo uses the current culture's string comparison.
        int ind = 0;

        if (!_enumUpToDate)
        {
            UpdateEnum();
        }
        for (int i = 0; i < _enumStrs.Length; i++)
        {
            if (_enumStrs[i].CompareTo(name) == 0)
            {
                ind = i;
                break;
            }
        }
        if (_enumVals.Length != 0)
        {
            return _enumVals[ind];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Gets name of enumeration entry from its value.
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public string getNameForVal(uint val)
    {
        // If no value matches, the first entry's name is returned. An empty enumeration returns a
        // fixed message instead of a name.
        int ind = 0;
        if (!_enumUpToDate)
        {
            UpdateEnum();
        }
        for (int i = 0; i < _enumVals.Length; i++)
        {
            if (_enumVals[i] == val)
            {
                ind = i;
                break;
            }
        }
        if (_enumStrs.Length != 0)
        {
            return _enumStrs[ind];
        }
        else
        {
            return "Check FW: Missing Enumeration?";
        }
    }

    /// <summary>
    /// Gets index value of enumeration entry from its value.
    /// </summary>
    /// <param name="val">Value of entry.</param>
    /// <returns>Index of enumeration array from input value.</returns>
    public int getIndexForVal(uint val)
    {
        if (!_enumUpToDate)
        {
            UpdateEnum();
        }
        // Returns the position of the first matching value, or 0 when none matches or the
        // enumeration is empty.
        for (int i = 0; (i < _enumVals.Length); i++)
        {
            if ((_enumVals[i] == val))
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Gets value of enumeration entry from its index.
    /// </summary>
    /// <param name="ind">Index of enumeration strings array.</param>
    /// <returns>Value from index in enumeration array.</returns>
    public uint getValForIndex(int ind)
    {
        if (!_enumUpToDate)
        {
            UpdateEnum();
        }
        // An index at or past the end returns 0 instead of an entry.
        if (ind < _enumVals.Length)
        {
            return _enumVals[ind];
        }
        return 0;
    }

    /// <summary>
    /// Update Variable, triggers ReadVariable Async function from CelcomInt.dll.
    /// </summary>
    public void Update()
    {
        // Drops the virtual value so later cache reads show device data. The read returns at once,
        // and its result arrives later in varReadAsyncCallBack.
        _virtualValSet = false;

        PriviDex.ValnedorIntLib.ValnedorInt.ReadValueByIdAsync(_csHandle, Id, callbackDel, _csHandle);

        // The condition variable is updated as well, so its dependents get a fresh argument. A
        // chain of conditions is updated one after another.
        _condVar?.Update();
    }

    /// <summary>
    /// Pushes a value straight into the InverterVariable without a status check, for callers that
    /// already hold the value.
    /// </summary>
    public void Updated(PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value)
    {
        _invVar.ValueUpdated(value);
    }

    /// <summary>
    /// Writes value to parameter variable in inverter.
    /// </summary>
    /// <param name="val">New value</param>
    /// <param name="access">New value</param>
    public void WriteParameterValue(double val, PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP? access)
    {
        // Converts the value to all three types up front and writes the one that matches VarType.
        // For example, 2.6 is written as 2.6f for float and as 2 for the integer types. The access
        // level is passed through to Set.
        float tmpFlt = (float)val;
        int tmpInt = (int)val;
        uint tmpUInt = (uint)val;
        _virtualValSet = false;
        switch (VarType)
        {
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                checkError(_invVar.Set(tmpFlt, access));
                break;
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                checkError(_invVar.Set(tmpInt, access));
                break;
            default:                                        // also is VL_UNIT
                checkError(_invVar.Set(tmpUInt, access));
                break;
        }
    }
    /// <summary>
    /// Writes value to parameter variable in inverter.
    /// </summary>
    /// <param name="val">New value</param>
    /// <param name="access">New value</param>
    public void WriteParameterValue(uint value, PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP? access)
    {
        // There is no VarType conversion here; the uint goes unchanged to the uint overload of
        // Set. The int overload below does the same with an int.
        _virtualValSet = false;
        checkError(_invVar.Set(value, access));
    }

    public void WriteParameterValue(int value, PriviDex.ValnedorIntLib.ValnedorInt.PL_USER_DISP? access)
    {
        _virtualValSet = false;
        checkError(_invVar.Set(value, access));
    }

    /// <summary>
    /// Returns the virtual value while one is set, and otherwise the InverterVariable cache.
    /// SetConditionVar uses this for its first check.
    /// </summary>
    public PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion CacheValue
    {
        get
        {
            if (_virtualValSet)
            {
                return _virtualVal;
            }

            PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion tmp;
            checkError(_invVar.GetCache(out tmp));
            return tmp;
        }
    }

    /// <summary>
    /// VL_NOTYPE returns 0 without touching the InverterVariable. Other types return the virtual
    /// field for their type when set, and otherwise a typed GetCache result widened to double.
    /// </summary>
    public double getCacheValue()
    {
        float tmpFlt = 0;
        int tmpInt = 0;
        uint tmpUInt = 0;
        switch (VarType)
        {
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_NOTYPE:
                return 0;
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                if (_virtualValSet)
                {
                    return _virtualVal.FloatVal;
                }
                else
                {
                    checkError(_invVar.GetCache(out tmpFlt));
                    return tmpFlt;
                }
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                if (_virtualValSet)
                {
                    return _virtualVal.LInteger;
                }
                else
                {
                    checkError(_invVar.GetCache(out tmpInt));
                    return tmpInt;
                }
            default: // also is VL_UNIT
                if (_virtualValSet)
                {
                    return _virtualVal.ULInteger;
                }
                else
                {
                    checkError(_invVar.GetCache(out tmpUInt));
                    return tmpUInt;
                }
        }
    }

    /// <summary>
    /// Implements ToString, and returns Variable as string, in either name as string or value as string.
    /// </summary>
    /// <returns>Byte array as name or value as string.</returns>
    public override string ToString()
    {
        // The default form uses the one-decimal float format.
        return ToString(false);
    }

    /// <summary>
    /// Implements ToString, and returns Variable as string, in either name as string or value as string.
    /// </summary>
    /// <returns>Byte array as name or value as string.</returns>
    public string ToString(bool fullFloat)
    {
        // Uses cached values only. Float gives full precision or one decimal ("F1", so 12.345
        // becomes "12.3" in the current culture's format). Enums give the entry name and may load
        // the enumeration first. Every other type, bool included, prints the unsigned number.
        switch (VarType)
        {
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_FLOAT:
                if (fullFloat)
                {
                    return CacheFltValue.ToString();
                }
                else
                {
                    return CacheFltValue.ToString("F1");
                }
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT16:
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_INT32:
                return CacheIntValue.ToString();
            case PriviDex.ValnedorIntLib.ValnedorInt.CS_Type.VL_ENUM:
                return getNameForVal(CacheUIntValue);
            default:
                return CacheUIntValue.ToString();
        }
    }

    /// <summary>
    /// The sender argument is ignored, and listeners always receive this Variable as the source.
    /// </summary>
    private void evnthndl_ErrorEventHandler(object? sender, PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS ErrCode)
    {
        evnt_ErrorEvent?.Invoke(this, ErrCode);
    }

    /// <summary>
    /// Returns true only for CC_OK. Otherwise it raises evnt_ErrorEvent and returns false. Most
    /// callers ignore the result, so a failure shows up only through the event, and the getters
    /// still return whatever the failed call left in its out value.
    /// </summary>
    private bool checkError(PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS status)
    {
        if ((status != PriviDex.ValnedorIntLib.ValnedorInt.CS_STATUS.CC_OK))
        {
            evnt_ErrorEvent?.Invoke(this, status);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Raises the event again with this Variable as sender, so subscribers see the wrapper and not
    /// the InverterVariable.
    /// </summary>
    private void evnthndl_ValChanged(InverterVariable invVar, PriviDex.ValnedorIntLib.ValnedorInt.CS_TypeUnion value)
    {
        evnt_ValueChanged?.Invoke(this, value);
    }
}
