/*
 * Declares the delegate signatures that events across SolmeMex and PilotControls are built on,
 * mostly a sender plus one payload such as a string, number, flag, status code, error object or
 * CS_TypeUnion value. Several signatures repeat with LanbezaDevice as the sender type, and the two
 * namespaces each declare their own VoidFunction with different parameters.
 */
using System;
using PriviDex.ValnedorIntLib;

namespace SolmeMex
{
   internal delegate void StringFunction(object sender, string value);
    /// <summary>
    /// Carries one logging sample: a time stamp together with a two-dimensional slice of double
    /// values.
    /// </summary>
    internal delegate void LoggingEventFunc(object sender, double TimeStamp, ArraySlice2D<double> Sample);
    /// <summary>
    /// Used by VariableCollection.evnt_Error, which passes a library status such as
    /// CC_ERR_OUTOFINDEX or the status of a failed native call.
    /// </summary>
    internal delegate void GenericErrorFunc(object sender, ValnedorInt.CS_STATUS status);
    internal delegate void DeviceErrorFunc(object sender, CError error);   
    internal delegate void XValueChangedFunc(Variable var, EventArgs e);
    internal delegate void VariableValueChangedFunc(Variable sender, ValnedorInt.CS_TypeUnion value);
    internal delegate void InverterVariableValueChangedFunc(InverterVariable sender, ValnedorInt.CS_TypeUnion value);
    internal delegate void DisplayControlModified(DisplayControl dp, bool Value);
    internal delegate void MonitorItemChanged(MonitorItem monItem, EventArgs e);

    /// <summary>
    /// VariableCollection.evnt_Logging uses this signature and always passes EventArgs.Empty.
    /// </summary>
    internal delegate void VoidFunction(object sender, EventArgs e);
    internal delegate void IntValueChangedFunc(object sender, int value);
    internal delegate void UIntValueChangedFunc(object sender, UInt32 value);
    internal delegate void BoolValueChangedFunc(object sender, bool value);
    internal delegate void BoolBoolValueChangedFunc(object sender, bool value1, bool value2);
    /// <summary>
    /// These variants pass the concrete LanbezaDevice as the sender, so handlers need no cast.
    /// </summary>
    internal delegate void CelDeviceVoidFunction(LanbezaDevice sender, EventArgs e);
    internal delegate void CelDeviceIntValueChangedFunc(LanbezaDevice sender, int value);
    internal delegate void CelDeviceUIntValueChangedFunc(LanbezaDevice sender, UInt32 value);
    internal delegate void CelDeviceBoolValueChangedFunc(LanbezaDevice sender, bool value);
    internal delegate void CelDeviceBoolBoolValueChangedFunc(LanbezaDevice sender, bool value1, bool value2);
    internal delegate void CelDeviceErrorFunc(LanbezaDevice sender, CError error);
    internal delegate void CelDeviceGenericErrorFunc(LanbezaDevice sender, ValnedorInt.CS_STATUS status);
   
    /// <summary>
    /// Reports the new connected state together with the connection type it applies to.
    /// </summary>
    internal delegate void CelDeviceConnectedFunc(LanbezaDevice sender, bool Connected, LanbezaDevice.CONNECTIONTYPES Type);

   
    internal delegate void DebugMessageFunction(object sender, DebugMessage DbgMsg);
}

namespace PilotControls
{
    /// <summary>
    /// This namespace has its own VoidFunction, with no parameters, which is distinct from
    /// SolmeMex.VoidFunction.
    /// </summary>
    internal delegate void VoidFunction();
    /// <summary>
    /// Public, unlike the internal delegates declared above.
    /// </summary>
    public delegate void ValueChangedHandler(int Value);
}
