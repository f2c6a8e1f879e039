/*
 * Declares the managed bindings for a native device library. It has StdCall imports that each
 * return a CS_STATUS, delegates the library calls back through, and the enums and structs whose
 * layouts are copied across the boundary. GetNumDevices, GetDeviceInfo, WriteFTDIeeprom and
 * InitialLoad work without a handle. Open writes a handle that the status, parameter-set,
 * variable, raw-memory and flash-logging imports take as csHandle, and that Close takes at the
 * end. Returned codes are classified by the CS_SUCCESS/CS_*ERROR helpers, which test category
 * bits. Fixed-size text fields in returned structs arrive as raw bytes, and the
 * FixedCharArrayToString overloads turn them into strings cut at the first NUL.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PriviDex
{
    namespace ValnedorIntLib
    {
        /// <summary>
        /// Static P/Invoke wrapper over ValnedorInt.dll. Every import returns a CS_STATUS and uses
        /// StdCall, so each signature and struct layout here must match the native declaration byte
        /// for byte.
        /// </summary>
        public class ValnedorInt
        {
            /// <summary>
            /// Name of Dynamic Link Library containing LanbezaCommunicationLibrary
            /// </summary>
            private const string _DRIVER_FILENAME = "ValnedorInt.dll";

            /// <summary>
            /// Use to check success of DLL functions
            /// </summary>
            public static bool CS_SUCCESS(CS_STATUS status)
            {
                // Only the exact value CC_OK (0) counts as success. Every other code, whatever its
                // category bit, makes this false.
                return (status == CS_STATUS.CC_OK);
            }

            /// <summary>
            /// Use to check for errors in DLL functions
            /// </summary>
            public static bool CS_COMMERROR(CS_STATUS status)
            {
                // Each category is one bit (0x100, 0x200, 0x400, 0x800, 0x1000), and every code in
                // the enum adds an offset below 0x100 to one category, so masking isolates the
                // category. Example: CC_ERR_CHECKSUM is 0x200 + 3 = 0x203, and 0x203 & 0x200 is
                // nonzero, so this returns true. Either the 0x100 or the 0x200 bit is enough.
                return (((status & CS_STATUS.ERRCAT_COMM) != 0) | ((status & CS_STATUS.ERRCAT_FTDI) != 0));
            }

            /// <summary>
            /// Use to check for errors in DLL functions
            /// </summary>
            public static bool CS_APPERROR(CS_STATUS status)
            {
                // Example: CC_ERR_FILEOPEN is 0x800 + 2 = 0x802, which keeps the 0x800 bit, so
                // this returns true. Codes in the 0x400 block (0x401 to 0x406) make this,
                // CS_COMMERROR and CS_DEVERROR all return false while CS_SUCCESS is also false.
                return ((status & CS_STATUS.ERRCAT_APP) != 0);
            }

            /// <summary>
            /// Use to check for errors in DLL functions
            /// </summary>
            public static bool CS_DEVERROR(CS_STATUS status)
            {
                // Example: CC_ERR_OUT_OF_RANGE is 0x1000 + 9 = 0x1009, which keeps the 0x1000 bit,
                // so this returns true. A logging code such as 0x830 returns false here, because
                // it carries the 0x800 bit instead.
                return ((status & CS_STATUS.ERRCAT_DEVELOPER) != 0);
            }

            // Convenience overload
            public static CS_STATUS WriteValueById(System.IntPtr csHandle, uint csVarId, ref CS_TypeUnion lpVarBuffer, CS_Type dwType)
            {
                // Overload resolution sends this six-argument call to the extern WriteValueById
                // below. It fixes accessFlag to PL_USER_READONLY and writeAccessFlag to false, so
                // only the four caller arguments vary.
                return WriteValueById(csHandle, csVarId, ref lpVarBuffer, dwType, ValnedorInt.PL_USER_DISP.PL_USER_READONLY, false);
            }

            /// <summary>
            /// Every callback delegate is declared StdCall to match the imports. Message arrives as
            /// a StringBuilder marshaled with the default Ansi character set.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public delegate void MessageCallback(IntPtr arg, System.Text.StringBuilder Message);
            /// <summary>
            /// SizeParamIndex=1 points at varCount, the second parameter counting from zero. Both
            /// arrays are therefore built with varCount elements: varCount 3 gives three ids and
            /// three unions. [In] means changes made by the handler are not copied back to native
            /// memory.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public delegate void LoggingCallback(IntPtr arg, uint varCount, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1), System.Runtime.InteropServices.In]uint[] varIds, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1), System.Runtime.InteropServices.In]CS_TypeUnion[] values);
            /// <summary>
            /// The value comes as a bare union beside its CS_Type tag. The handler must read the
            /// union field that matches type, because all three fields share the same four bytes.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public delegate void VariableReadCallback(IntPtr arg, CS_STATUS status, uint VarId, ValnedorInt.CS_TypeUnion value, CS_Type type);
            /// <summary>
            /// Each array's length comes from the parameter its SizeParamIndex names, counting from
            /// zero. varIds uses index 4 (varCount), TimeStamps index 6 (nr_of_timestamps) and
            /// values index 8 (nr_of_values), so the three lengths can differ. The bool result is
            /// marshaled as a 4-byte Win32 BOOL by default.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public delegate bool ReadFlashLoggingsetCallback(IntPtr arg, uint loggingsetId, OPERATION_STATUS_t status, uint progress, uint varCount, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex=4), System.Runtime.InteropServices.In]uint[] varIds, uint nr_of_timestamps, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex=6), System.Runtime.InteropServices.In]double[] TimeStamps, uint nr_of_values, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex=8), System.Runtime.InteropServices.In]CS_TypeUnion[] values);

            #region Getting Device Informations

            /// <summary>
            /// Takes no handle, so it can be called before any Open.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetNumDevices", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetNumDevices([System.Runtime.InteropServices.Out] out uint lpdwNumDevs);

            /// <summary>
            /// For StringBuilder arguments, the caller must create the builder with Capacity at
            /// least bufferSize; the native side may write up to that many bytes. IsCelDevice and
            /// IsConnected come back as uints, not bools.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetDeviceInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetDeviceInfo(uint csDevIndex, System.Text.StringBuilder cpBuffer, uint bufferSize, out uint IsCelDevice, out uint IsConnected);

            /// <summary>
            /// pHandle is passed by reference, so the native side writes the new handle into the
            /// caller's variable. That value is what every later csHandle parameter expects.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_Open", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS Open(uint deviceNumber, ref System.IntPtr pHandle);

            /// <summary>
            /// The handle is passed by value, so this call cannot reset the caller's variable; it
            /// still holds the old value after closing.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_Close", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS Close(System.IntPtr csHandle);

            /// <summary>
            /// The native side keeps only a function pointer to func. The delegate instance must
            /// stay referenced from managed code for as long as the registration may fire, or the
            /// garbage collector can reclaim it while native code still calls it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetAsyncErrorCallback", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetAsyncErrorCallback(System.IntPtr csHandle, MessageCallback func, System.IntPtr CallbackArgument);            

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetStreamingInterval", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetStreamingInterval(System.IntPtr csHandle, uint log_interval_ms);            

            #endregion

            #region Message Logging

            /// <summary>
            /// Same lifetime rule as SetAsyncErrorCallback: keep the LoggingCallback instance
            /// reachable for as long as it is registered.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetAsyncLoggingCallback", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetAsyncLoggingCallback(IntPtr csHandle, LoggingCallback func, IntPtr callbackArgument);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetAsyncLoggingMessageCallback", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetAsyncLoggingMessageCallback(IntPtr csHandle, MessageCallback func, IntPtr callbackArgument);

            /// <summary>
            /// EntryPoint must equal the exported name character for character, spelling included.
            /// If it differs, the lookup fails at runtime with EntryPointNotFoundException on first
            /// call.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_AddLoggingVariabe", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS AddLoggingVariabe(IntPtr csHandle, uint csAddress, CS_Type dwType, out uint csDummyId);

            #endregion


            #region Controlling Device Common

            /// <summary>
            /// The whole CS_SystemInfo is copied out by value. Its field order, fixed-array sizes
            /// and the padding that sequential layout inserts must match the native struct.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetSystemInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetSystemInfo(System.IntPtr csHandle, out CS_SystemInfo sysInfo);

            /// <param name="component">Range: [SYSTEMCOMP_MAIN ... SYSTEMCOMP_EXTBRD3]</param>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetSystemComponentInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetSystemComponentInfo(System.IntPtr csHandle, SYSTEM_COMPONENT component, out CS_SystemComponentInfo p_compInfo);

            /// <param name="component">Range: [SYSTEMCOMP_MAIN ... SYSTEMCOMP_EXTBRD3]</param>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetSystemComponentInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetSystemComponentInfo(System.IntPtr csHandle, SYSTEM_COMPONENT component, ref CS_SystemComponentInfo p_compInfo, out uint p_standardUpdate, out uint p_legacyUpdated);

            /// <returns>The status and type of firmware running on the frequency converter</returns>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetFirmwareInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetFirmwareInfo(IntPtr csHandle, out CS_FirmwareInfo fwInfo);

            /// <summary>
            /// DSP_STATUS_t and FW_CONDITION_FLAGS_t are ushort-backed, so the native side writes 2
            /// bytes into each. Error is a four-field CS_Error, not a single integer.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetStatus", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetStatus(System.IntPtr csHandle, out uint Status, out DSP_STATUS_t FWType, out CS_Error Error, out FW_CONDITION_FLAGS_t ConditionBits);

            /// <summary>
            /// Unlike GetStatus, every output here is a plain uint, including Error, which is one
            /// uint rather than a CS_Error struct.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetStatusMATLAB", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetStatusMATLAB(System.IntPtr csHandle, out uint Status, out uint Error, out uint ControlOverWrite);

            /// <summary>
            /// A C# bool parameter is marshaled as a 4-byte Win32 BOOL by default.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ControlOverwrite", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ControlOverwrite(System.IntPtr csHandle, bool Overwrite);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_AcknowledgeError", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS AcknowledgeError(System.IntPtr csHandle);

            /// <summary>
            /// The same buffer rule applies here: give Description a Capacity of at least
            /// BufferSize before the call.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetStatusDescription", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetStatusDescription(System.IntPtr csHandle, uint Status, System.Text.StringBuilder Description, uint BufferSize);

            /// <summary>
            /// CS_Error is passed by reference, as the four-uint struct that GetStatus writes.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetErrorDescription", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetErrorDescription(System.IntPtr csHandle, ref CS_Error Error, System.Text.StringBuilder Description, uint BufferSize);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetErrorCount", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetErrorCount(System.IntPtr csHandle, uint ErrorBitNr, out uint ErrorCount);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetEventHistoryInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetEventHistoryInfo(System.IntPtr csHandle, out uint lpdwHistorySize);

            /// <summary>
            /// Two outputs use marshaling defaults: IsError is a 4-byte BOOL, and Description is an
            /// Ansi buffer whose Capacity must cover BufferSize.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetEventHistoryEntry", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetEventHistoryEntry(System.IntPtr csHandle, uint HistoryIndex, out CS_EventHistoryEntry HistoryEntry, out bool IsError, System.Text.StringBuilder Description, uint BufferSize);
           
            /// <summary>
            /// Every output is a uint written by the native side, including the entry count that
            /// GetRunTimeEntry's dwIndex is paired with.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetRunTimeInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetRunTimeInfo(IntPtr csHandle, out uint lpdwPowerCycles, out uint lpdwTotalUpTime, out uint lpdwUpTime, out uint lpdwRunTime, out uint lpdwNrOfEntries);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetRunTimeEntry", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetRunTimeEntry(IntPtr csHandle, uint dwIndex, out uint lpdwRunTimeStep, out uint lpdwLowerSpeed, out uint lpdwUpperSpeed);

            /// <summary>
            /// CharSet.Unicode makes Path cross as UTF-16. Imports without a CharSet use the
            /// default Ansi marshaling for their StringBuilders.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_UpdateFirmware", CharSet=System.Runtime.InteropServices.CharSet.Unicode, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS UpdateFirmware(System.IntPtr csHandle, System.Text.StringBuilder Path);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_RestartFirmware", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS RestartFirmware(System.IntPtr csHandle);

            /// <summary>
            /// Addressed by an int device id instead of an open handle. Both strings use the
            /// default Ansi marshaling.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteFTDIeeprom", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteFTDIeeprom(int devId, System.Text.StringBuilder Description, System.Text.StringBuilder SerialNr);

            /// <summary>
            /// Writes Multi-S3 firmware update to flash.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_InitialLoad", CharSet=System.Runtime.InteropServices.CharSet.Unicode, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS InitialLoad(int devId, System.Text.StringBuilder Path);
            #endregion


            #region EEPROM Parameter sets

            /// <summary>
            /// SizeParamIndex = 4 makes dwBufferSize, the fifth parameter, the marshaled length of
            /// pBuffer. Because it is a UInt16, one call covers at most 65535 bytes.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadEEPROMPage", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadEEPROMPage(System.IntPtr csHandle, uint DeviceIndex, uint dwPage, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] pBuffer, UInt16 dwBufferSize);

            /// <summary>
            /// There is no length parameter here. The array is passed as a pointer to its first
            /// element, so its size must suit the page the native side writes from it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteEEPROMPage", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteEEPROMPage(System.IntPtr csHandle, uint DeviceIndex, uint dwPage, byte[] pBuffer);

            /// <summary>
            /// resetMask is a flags value, so several parts can be reset in one call. Example:
            /// RESET_RUNTIME | RESET_PARAM = 1 | 4 = 5.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ResetEEPROM", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ResetEEPROM(System.IntPtr csHandle, RESET_EEPROM resetMask);

            /// <summary>
            /// Path is UTF-16 here, because of CharSet.Unicode, as with LoadParameterSetFromFile
            /// below.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SaveParameterSetToFile", CharSet=System.Runtime.InteropServices.CharSet.Unicode, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SaveParameterSetToFile(System.IntPtr csHandle, System.Text.StringBuilder Path);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_LoadParameterSetFromFile", CharSet=System.Runtime.InteropServices.CharSet.Unicode, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS LoadParameterSetFromFile(System.IntPtr csHandle, System.Text.StringBuilder Path);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_StoreParameterSetInEEPROM", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS StoreParameterSetInEEPROM(IntPtr csHandle);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetNumberOfParameterSets", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetNumberOfParameterSets(System.IntPtr csHandle, out uint NumberOfParameterSets);

            /// <summary>
            /// Two indexes select the entry, a parameter set and a description within it. The name
            /// is returned in an Ansi buffer whose Capacity must cover bufferSize.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetParameterSetDescription", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetParameterSetDescription(System.IntPtr csHandle, uint ParamsetIndex, uint DescIndex, System.Text.StringBuilder cpParamsetName, uint bufferSize, out PS_FLAGS Flags);

            /// <summary>
            /// Here the StringBuilder carries input text to the native side. Flags is passed in
            /// rather than read back.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_SetParameterSetDescription", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS SetParameterSetDescription(IntPtr csHandle, uint ParamsetIndex, uint DescIndex, System.Text.StringBuilder cpParamsetName, PS_FLAGS Flags);

            #endregion

            #region Data-Access Functions

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetVariableCount", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetVariableCount(System.IntPtr csHandle, out uint VarCount);

            /// <summary>
            /// Addressed by position index, while the enum, access-flag, read and write calls below
            /// take csVarId. The returned CS_VarInfo carries an Id field.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetVarInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetVarInfo(System.IntPtr csHandle, uint index, out CS_VarInfo VarBuffer);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetVarEnumCount", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetVarEnumCount(IntPtr csHandle, uint csVarId, out uint dwEnumCount);

            /// <summary>
            /// enumValue is the numeric value, and cpEnumString gets its text in an Ansi buffer
            /// sized by BufferSize.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetVarEnum", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetVarEnum(IntPtr csHandle, uint csVarId, uint dwEnumIndex, out uint enumValue, System.Text.StringBuilder cpEnumString, uint BufferSize);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadUserAccessFlagById", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadUserAccessFlagById(IntPtr csHandle, uint csVarId, out PL_USER_DISP accessFlag);

            /// <summary>
            /// The type tag comes back with the value. Read the union field that matches lpdwType,
            /// because LInteger, ULInteger and FloatVal overlay the same four bytes.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadValueById", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadValueById(System.IntPtr csHandle, uint csVarId, out CS_TypeUnion lpVarBuffer, out CS_Type lpdwType);

            /// <summary>
            /// [In, Out] copies the native writes back into the managed array. lpdwBufferSize is
            /// passed by reference, so the native side can change the caller's count.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadArrayById", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS CS_ReadArrayById(System.IntPtr csHandle, uint csVarId, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] CS_TypeUnion[] lpVarBuffer, ref uint lpdwBufferSize, out CS_Type lpdwType);

            /// <summary>
            /// The result arrives later through callbackfunction. Keep that delegate referenced
            /// until it has run, since the native side holds only its pointer.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadValueByIdAsync", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadValueByIdAsync(System.IntPtr csHandle, uint csVarId, VariableReadCallback callbackfunction, System.IntPtr callbackArgument);

            /// <summary>
            /// Six-argument native write. The four-argument overload above forwards here with fixed
            /// access arguments.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteValueById", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteValueById(IntPtr csHandle, uint csVarId, ref CS_TypeUnion lpVarBuffer, CS_Type dwType, PL_USER_DISP accessFlag, bool writeAccessFlag);

            #endregion

            #region Data-Access Functions (raw)

            /// <summary>
            /// The element type sets the width per element: short and ushort are 2 bytes, int, uint
            /// and float are 4. ArraySize is the element count, and csAddress is the raw address
            /// the transfer starts at.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] short[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadUInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadUInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ushort[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadLInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadLInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] int[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadULInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadULInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] uint[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadFloat", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadFloat(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] pBuffer, uint ArraySize, uint csAddress);

            /// <summary>
            /// The write imports also mark the buffer [In, Out], so any change the native side
            /// makes to it is copied back into the caller's array.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] short[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteUInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteUInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ushort[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteLInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteLInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] int[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteULInteger", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteULInteger(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] uint[] pBuffer, uint ArraySize, uint csAddress);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_WriteFloat", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS WriteFloat(System.IntPtr csHandle, uint csDevIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] pBuffer, uint ArraySize, uint csAddress);

            #endregion

            #region Flash Logging

            /// <summary>
            /// LOGGING_STATUS_t is ushort-backed, so the native side writes 2 bytes for
            /// loggingState.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetFlashLoggingInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetFlashLoggingInfo(System.IntPtr csHandle, out LOGGING_STATUS_t loggingState, out uint Progress, out uint NrOfLoggingSets, out uint LastLoggingSetId);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetFlashLoggingSetInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetFlashLoggingSetInfo(System.IntPtr csHandle, uint loggingSetId, out CS_LoggingSetInfo setInfo);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_StartStopFlashLogging", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS StartStopFlashLogging(System.IntPtr csHandle, uint status);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_EraseEntireLoggingFlash", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS EraseEntireLoggingFlash(System.IntPtr csHandle);

            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_GetFlashLoggingState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS GetFlashLoggingState(IntPtr csHandle, out LOGGING_STATUS_t loggingState, out uint Progress);

            /// <summary>
            /// Results are delivered through callback_func. As with the other callbacks, the
            /// delegate must stay referenced until the native side stops calling it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(_DRIVER_FILENAME, EntryPoint="CS_ReadFlashLoggingSet", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)] 
            public static extern CS_STATUS ReadFlashLoggingSet(IntPtr csHandle, uint loggingsetId, ReadFlashLoggingsetCallback callback_func, IntPtr callback_arg);

            #endregion


            /// <summary>
            /// Code page 28591 maps each byte to exactly one char, so a zero byte becomes '\0' and
            /// the terminator search below finds it. The whole array is decoded, then cut.
            /// </summary>
            public static string FixedCharArrayToString(byte[] array)
            {
                return auxTerminateString(System.Text.Encoding.GetEncoding(28591) /*Latin-1*/.GetString(array));
            }

            /// <summary>
            /// Decodes only the first size bytes. A size larger than the array makes GetString
            /// throw.
            /// </summary>
            public static string FixedCharArrayToString(byte[] array, int size)
            {
                return auxTerminateString(System.Text.Encoding.GetEncoding(28591) /*Latin-1*/.GetString(array, 0, size));
            }

            /// <summary>
            /// Requires an unsafe context. The caller must make sure size bytes are readable at
            /// array, for example the address of the FixedElementField of a fixed-size struct with
            /// that struct's byte size.
            /// </summary>
            public static unsafe string FixedCharArrayToString(byte* array, int size)
            {
                return auxTerminateString(System.Text.Encoding.GetEncoding(28591) /*Latin-1*/.GetString(array, size));
            }

            /// <summary>
            /// Cuts a decoded string at its first NUL. Examples: "AB\0xy" becomes "AB", a string
            /// starting with '\0' becomes null rather than an empty string, and a string with no
            /// NUL comes back unchanged.
            /// </summary>
            private static string auxTerminateString(string str)
            {
                int termIdx = str.IndexOf(char.MinValue);
                // Index 0 means the buffer held no text, and the result is null. Callers must
                // handle null, not only an empty string.
                if (termIdx == 0)
                    return null;
                else if (termIdx > 0)
                    return str.Substring(0, str.IndexOf(char.MinValue));

                // No NUL found: the full decoded length is kept.
                return str;
            }

            #region Auxiliary Structures

            /// <summary>
            /// Each member is a single bit, so values combine with | and test with &amp;. Bits 8,
            /// 32 and 128 are not assigned.
            /// </summary>
            [FlagsAttribute()]
            public enum VL_FLAGS : uint
            {
                /// <summary>
                /// Zero cannot be tested as a bit: a value equals VL_FLG_NONE only when no other
                /// bit is set, and HasFlag(VL_FLG_NONE) is true for every value.
                /// </summary>
                VL_FLG_NONE = 0,
                VL_FLG_READONLY = 1,
                VL_FLG_MONITOR = 2,
                VL_FLG_LOGGING = 4,
                VL_FLG_BASICCONTROL = 16,
                VL_FLG_STREAMING = 64,
                VL_FLG_VISIBLE = 256,
                /// <summary>
                /// Visible and hidden are separate bits, as are enabled (1024) and disabled (2048),
                /// so a value can carry both or neither of each pair.
                /// </summary>
                VL_FLG_HIDDEN = 512,
                VL_FLG_ENABLED = 1024,
                VL_FLG_DISABLED = 2048,
                VL_FLG_WRITE_ALWAYS = 4096,
                VL_FLG_NEEDS_RESET = 8192,
                VL_FLG_SD_LOGGING = 16384,
            }

            /// <summary>
            /// Corresponds to enum CS_STATUS in CommDll.h
            /// </summary>
            public enum CS_STATUS : uint
            {
                /// <summary>
                /// The only success code. The helpers above treat every nonzero value as
                /// non-success.
                /// </summary>
                CC_OK = 0,

                // Error Categories
                ERRCAT_FTDI = 0x100,
                /// <summary>
                /// The category values are distinct single bits, and every code below stays within
                /// 0xFF of its category, so the category bit alone tells which group a code is in.
                /// </summary>
                ERRCAT_COMM = 0x200,
                ERRCAT_CRITICAL = 0x400,
                ERRCAT_APP = 0x800,
                ERRCAT_DEVELOPER = 0x1000,

                // Communication Errors
                CC_ERR_NO_ANSWER = (ERRCAT_COMM + 1),
                /// <summary>
                /// Unassigned members count up from the previous one, which gives 0x202, 0x203 and
                /// 0x204 here.
                /// </summary>
                CC_ERR_UNEXPECTED_ANSWER, // = (ERRCAT_COMM + 2) 
                CC_ERR_CHECKSUM, // = (ERRCAT_COMM + 3) 
                CC_ERR_CHECKSUM_ANSWER, // = (ERRCAT_COMM + 4) 
                /// <summary>
                /// Offset 5 is skipped, so this is 0x206 and the following members run 0x207 to
                /// 0x20C.
                /// </summary>
                CC_ERR_UNKNOWN_COMM = ERRCAT_COMM + 6,
                CC_ERR_UNEXPECTED_BEHAVIOUR, // = (ERRCAT_COMM + 7) 
                CC_ERR_I2CFAULT, // = (ERRCAT_COMM + 8) 
                CC_ERR_MSGFORMAT, // = (ERRCAT_COMM + 9) 
                CC_ERR_ACKTIMEOUT, // = (ERRCAT_COMM + 10)
                CC_ERR_TXERROR, // = (ERRCAT_COMM + 11)
                CC_ERR_SPI_FAULT, // = (ERRCAT_COMM + 12)

                // Critical Errors
                CC_ERR_DLLVERSION = (ERRCAT_CRITICAL + 1),
                /// <summary>
                /// Implicit numbering continues from 0x401, ending at 0x406 for the last member of
                /// this block.
                /// </summary>
                CC_ERR_PILOTVERSION, // = (ERRCAT_CRITICAL + 2)
                CC_ERR_UNKNOWN_DSP, // = (ERRCAT_CRITICAL + 3)
                CC_ERR_EMPTY_FW, // = (ERRCAT_CRITICAL + 4)
                CC_ERR_BLUPDATE_REQUIRED, // = (ERRCAT_CRITICAL + 5)
                CC_ERR_FWUPDATE_REQUIRED, // = (ERRCAT_CRITICAL + 6)

                // Developer Errors
                CC_ERR_BUFFERSIZE = (ERRCAT_DEVELOPER + 1),
                /// <summary>
                /// Numbering continues from 0x1001, so this block ends at 0x1010.
                /// </summary>
                CC_ERR_UNKNOWN_DEVICE, // = (ERRCAT_DEVELOPER + 2) 
                CC_ERR_INVALID_HANDLE, // = (ERRCAT_DEVELOPER + 3) 
                CC_ERR_OUTOFINDEX, // = (ERRCAT_DEVELOPER + 4) 
                CC_ERR_INVALID_MEMORY, // = (ERRCAT_DEVELOPER + 5) 
                CC_ERR_NOT16BIT, // = (ERRCAT_DEVELOPER + 6) 
                CC_ERR_TYPE_MISMATCH, // = (ERRCAT_DEVELOPER + 7) 
                CC_ERR_READONLY, // = (ERRCAT_DEVELOPER + 8) 
                CC_ERR_OUT_OF_RANGE, // = (ERRCAT_DEVELOPER + 9)
                CC_ERR_CONFIGSIZE, // = (ERRCAT_DEVELOPER +10)
                CC_ERR_INVALIDARGUMENT, // = (ERRCAT_DEVELOPER +11)
                CC_ERR_DUTY_CYCLE_SAT, // = (ERRCAT_DEVELOPER +12)
                CC_ERR_DUTY_CYCLE_INVALID, // = (ERRCAT_DEVELOPER +13)
                CC_ERR_NULL_POINTER, // = (ERRCAT_DEVELOPER +14)
                CC_ERR_INVALID_ADDRESS, // = (ERRCAT_DEVELOPER +15)
                CC_ERR_NOT_IMPLEMENTED, // = (ERRCAT_DEVELOPER +16)

                // Application Errors
                CC_ERR_UNKNOWN = ERRCAT_APP + 1,
                /// <summary>
                /// Numbering continues from 0x801 and runs without gaps to 0x823 at the last flash
                /// member.
                /// </summary>
                CC_ERR_FILEOPEN, // = (ERRCAT_APP + 2)
                CC_ERR_FILEFORMAT, // = (ERRCAT_APP + 3)
                CC_ERR_NOTSUPPORTED, // = (ERRCAT_APP + 4)
                CC_ERR_INVALIDSTATE, // = (ERRCAT_APP + 5)
                CC_ERR_STARTSTOP, // = (ERRCAT_APP + 6)
                CC_ERR_SPEEDREF, // = (ERRCAT_APP + 7)
                CC_ERR_EEPROMCRC, // = (ERRCAT_APP + 8)
                CC_ERR_FLASH_WRITE, // = (ERRCAT_APP + 9)
                CC_ERR_FLASH_VERIFY, // = (ERRCAT_APP + 10)
                CC_ERR_FLASH_ERASE, // = (ERRCAT_APP + 11)
                CC_ERR_NO_FIRMWARE, // = (ERRCAT_APP + 12)
                CC_ERR_NOTRESPONDING, // = (ERRCAT_APP + 13)
                CC_ERR_DEVICE_NOTSUPPORTED, // = (ERRCAT_APP + 14)
                CC_ERR_USER_ABORT, // = (ERRCAT_APP + 15)
                CC_ERR_PENDING, // = (ERRCAT_APP + 16)
                CC_ERR_1WIRE_NOT_PRESENT, // = (ERRCAT_APP + 17)
                CC_ERR_1WIRE_CRC, // = (ERRCAT_APP + 18)
                CC_ERR_1WIRE_TIMEOUT, // = (ERRCAT_APP + 19)
                CC_ERR_1WIRE_INVALID_COMMAND, // = (ERRCAT_APP + 20)
                CC_ERR_1WIRE_INVALID_STATE, // = (ERRCAT_APP + 21)
                CC_ERR_1WIRE_EEPROM_CSI_FAIL, // = (ERRCAT_APP + 22)
                CC_ERR_1WIRE_EEPROM_CSI_NOT_VALID, // = (ERRCAT_APP + 23)
                CC_ERR_1WIRE_EEPROM_TX_FAIL, // = (ERRCAT_APP + 24)
                CC_ERR_1WIRE_EEPROM_TIMEOUT, // = (ERRCAT_APP + 25)
                CC_ERR_1WIRE_FORCED_TERMINATE, // = (ERRCAT_APP + 26)
                CC_ERR_1WIRE_SELF_CHECK, // = (ERRCAT_APP + 27)
                CC_ERR_MCP_342X_NOT_READY, // = (ERRCAT_APP + 28)
                CC_ERR_FLASH_IC_SPI, // = (ERRCAT_APP + 29)
                CC_ERR_FLASH_IC_NOT_READY, // = (ERRCAT_APP + 30)
                CC_ERR_FLASH_IC_ERASE, // = (ERRCAT_APP + 31)
                CC_ERR_FLASH_IC_PROGRAM, // = (ERRCAT_APP + 32)
                CC_ERR_FLASH_IC_READ, // = (ERRCAT_APP + 33)

                /// <summary>
                /// Follows 0x823 implicitly, so this member is 0x822 + 1... exactly 0x800 + 34 =
                /// 0x822, and the next one is 0x823.
                /// </summary>
                CC_ERR_FEATURE_NOT_AVAILABLE, // = (ERRCAT_APP + 34)
                CC_ERR_OPERATION_FAILED, // = (ERRCAT_APP + 35)

                // Logging Errors
                CC_ERR_LOGGING_NOT_READY = ERRCAT_APP + 48,
                /// <summary>
                /// The block restarts at an explicit 0x800 + 48 = 0x830, so this member is 0x831
                /// and the last logging code is 0x839.
                /// </summary>
                CC_ERR_LOGGING_TOO_FAST, // = (ERRCAT_APP + 49)
                CC_ERR_LOGGING_ERASE_TOO_LATE, // = (ERRCAT_APP + 50)
                CC_ERR_LOGGING_FREE_SECTOR_NOT_FOUND, // = (ERRCAT_APP + 51)
                CC_ERR_LOGGING_READ, // = (ERRCAT_APP + 52)
                CC_ERR_LOGGING_WRONG_OLDEST_ID, // = (ERRCAT_APP + 53)
                CC_ERR_LOGGING_WRONG_WORD_IDX, // = (ERRCAT_APP + 54)
                CC_ERR_LOGGING_TOO_BIG_WORD_IDX, // = (ERRCAT_APP + 55)
                CC_ERR_LOGGING_SAMPLE_BUG, // = (ERRCAT_APP + 56)
                CC_ERR_LOGGING_WRONG_DATASET_ID // = (ERRCAT_APP + 57)
            }

            /// <summary>
            /// All three fields start at offset 0, so the union is 4 bytes. Writing FloatVal and
            /// reading ULInteger gives the float's bit pattern, not a converted number.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)] 
            public struct CS_TypeUnion
            {
                [FieldOffset(0)] 
                public int LInteger;
                [FieldOffset(0)] 
                public uint ULInteger;
                [FieldOffset(0)] 
                public float FloatVal;

            }

            /// <summary>
            /// Without a StructLayout attribute the struct still marshals sequentially. Id is at 0,
            /// Name at 4 to 40, Unit at 40 to 51, one padding byte, Flags at 52, UserAccessbility
            /// at 56, Type (2 bytes) at 60, two padding bytes, Min at 64, Max at 68, then three
            /// uints. Marshal.SizeOf is 84.
            /// </summary>
            public struct CS_VarInfo
            {
                public uint Id;
                /// <summary>
                /// Thirty-six bytes of inline text. Take the address of Name.FixedElementField and
                /// pass it with 36 to the byte* FixedCharArrayToString overload.
                /// </summary>
                public FIXED_ELEMENT_ARRAY_of_byte Name;
                public FIXED_ELEMENT_ARRAY_of_byte1 Unit;
                public VL_FLAGS Flags;
                public PL_USER_DISP UserAccessbility;
                public CS_Type Type;
                public CS_TypeUnion Min;
                public CS_TypeUnion Max;
                public uint ArgumentId;
                public uint ArgumentVal;
                public uint IsParameter;

                /// <summary>
                /// Size = 36 makes the struct occupy 36 bytes although only its first byte is
                /// declared. The remaining bytes are reached only through a pointer to
                /// FixedElementField.
                /// </summary>
                [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 36)]
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte
                {
                    public byte FixedElementField;
                }

                [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 11)]
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte1
                {
                    public byte FixedElementField;
                }
            }

            /// <summary>
            /// Values run 0, 1, 2 in declaration order, stored as a 4-byte uint.
            /// </summary>
            public enum PL_USER_DISP : uint
            {
                PL_USER_HIDDEN,
                PL_USER_READONLY,
                PL_USER_READWRITE
            }

            /// <summary>
            /// The ushort backing means this tag is 2 bytes wide inside structs, which is what adds
            /// padding after Type in CS_VarInfo.
            /// </summary>
            public enum CS_Type : ushort
            {
                VL_NOTYPE,
                VL_INT16,
                VL_UINT16,
                VL_INT32,
                VL_UINT32,
                VL_FLOAT,
                VL_BOOL,
                VL_ENUM,

                /// <summary>
                /// Sits above every base type value (0 to 7), so OR-ing it with a base keeps both
                /// parts recoverable. Example: VL_FLOAT | VL_ARRAY_FLAG = 5 | 128 = 133.
                /// </summary>
                VL_ARRAY_FLAG = 128,

                VL_INVALID = 2989
            }

            /// <summary>
            /// Sequential layout: version_t fields are 4 bytes with 1-byte alignment. FwStatus is a
            /// 2-byte ushort at offset 20, followed by 2 padding bytes before the next uint at 24.
            /// Total size is 44.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)] 
            public struct CS_FirmwareInfo
            {
                public uint FwClassID;
                public uint FirmwareNr;
                public version_t FwVersion;
                public uint BootloaderNr;
                public version_t BlVersion;
                public FW_STATUS FwStatus;
                public uint SVNRevision;
                public uint ParamsetLayoutNr;
                public uint ExtBrdFwVersion;
                public uint ExtBrdBlVersion;
                public version_t MinPilotVersion;
            }

            /// <summary>
            /// Seven 4-byte members with no padding, 28 bytes in all.
            /// </summary>
            public struct CS_LoggingSetInfo
            {
                public version_t FwVersion;
                public uint FirmwareNr;
                public uint DatasetId;
                public uint SectorOffset;
                public uint LengthInBytes;
                public uint TimeStamp_s;
                public uint MaskSizeInBytes;
            }

            /// <summary>
            /// Four uints, 16 bytes, copied in and out by value through GetStatus and
            /// GetErrorDescription.
            /// </summary>
            public struct CS_Error
            {
                public uint indepError;
                public uint depError;
                public uint depWarning;
                public uint depInfo;

                /// <summary>
                /// Two errors are equal only when all four fields match. Any non-CS_Error argument,
                /// including null, gives false.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj is CS_Error)
                    {
                        CS_Error other = (CS_Error)obj;
                        return (indepError == other.indepError) && (depError == other.depError) && (depWarning == other.depWarning) && (depInfo == other.depInfo);
                    }
                    else
                        return false;
                }


                /// <summary>
                /// Both operators delegate to Equals, so == and != always agree with it.
                /// </summary>
                public static bool operator ==(CS_Error obj1, CS_Error obj2)
                {
                    return obj1.Equals(obj2);
                }

                public static bool operator !=(CS_Error obj1, CS_Error obj2)
                {
                    return !obj1.Equals(obj2);
                }

                public override int GetHashCode()
                {
                    // uint.GetHashCode returns the value itself, so the hash is the XOR of the
                    // four fields. Equal errors hash equally. Different ones can collide:
                    // {1,0,0,0} and {0,1,0,0} both hash to 1.
                    return indepError.GetHashCode() ^ depError.GetHashCode() ^ depWarning.GetHashCode() ^ depInfo.GetHashCode();
                }

            }


            /// <summary>
            /// Four uints at 0 to 16, the union at 16 and a 1-byte value_is_float at 20, padded to
            /// a size of 24 under sequential layout.
            /// </summary>
            public struct CS_EventHistoryEntry
            {
                public uint timestamp_s;
                public uint runtime_s;
                public uint timestamp_tick;
                public uint event_code;
                public CS_TypeUnion value;
                public byte value_is_float;
            }

            /// <summary>
            /// Description fills bytes 0 to 64 and SerialNr 64 to 85. Three padding bytes follow so
            /// ArticleNr starts at 88. The struct is 112 bytes.
            /// </summary>
            public struct CS_SystemComponentInfo
            {
                public FIXED_ELEMENT_ARRAY_of_byte Description;
                public FIXED_ELEMENT_ARRAY_of_byte1 SerialNr;
                public uint ArticleNr;
                public uint ArticleRevision;
                public uint FirmwareClassID;
                public uint AssemblyVariant;
                public uint LegacyPlatformId;
                public uint LegacyHwRevision;

                /// <summary>
                /// 64-byte inline text, decoded with the byte* FixedCharArrayToString overload and
                /// size 64.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Size = 64)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte1
                {
                    public byte FixedElementField;
                }
            }



            /// <summary>
            /// Sixty-four-byte description fields already keep 4-byte alignment. Each 21-byte
            /// serial field is followed by 3 padding bytes before the next uint.
            /// </summary>
            public struct CS_SystemInfo
            {

                public FIXED_ELEMENT_ARRAY_of_byte SystemDescription;
                public uint FirmwareClassID;
                public uint AssemblyVariant;
                /// <summary>
                /// Starts at offset 72 and ends at 93, so ConverterArticleNr sits at 96 after 3
                /// padding bytes.
                /// </summary>
                public FIXED_ELEMENT_ARRAY_of_byte2 ConverterSerialNr;
                public uint ConverterArticleNr;
                public uint ConverterRevision;
                public FIXED_ELEMENT_ARRAY_of_byte5 MotorSerialNr;
                public uint MotorArticleNr;
                public uint MotorRevision;
                public FIXED_ELEMENT_ARRAY_of_byte8 SystemSerialNr;
                public uint SystemArticleNr;
                public uint SystemRevision;
                public FIXED_ELEMENT_ARRAY_of_byte10 Extbrd1Description;
                public uint Extbrd1FwClassID;
                public uint Extbrd1AssemblyVariant;
                public FIXED_ELEMENT_ARRAY_of_byte13 Extbrd1SerialNr;
                public uint Extbrd1ArticleNr;
                public uint Extbrd1Revision;
                public FIXED_ELEMENT_ARRAY_of_byte15 Extbrd2Description;
                public uint Extbrd2FwClassID;
                public uint Extbrd2AssemblyVariant;
                public FIXED_ELEMENT_ARRAY_of_byte18 Extbrd2SerialNr;
                public uint Extbrd2ArticleNr;
                public uint Extbrd2Revision;
                public FIXED_ELEMENT_ARRAY_of_byte20 Extbrd3Description;
                public uint Extbrd3FwClassID;
                public uint Extbrd3AssemblyVariant;
                public FIXED_ELEMENT_ARRAY_of_byte23 Extbrd3SerialNr;
                public uint Extbrd3ArticleNr;
                public uint Extbrd3Revision;
                /// <summary>
                /// Both security fields are 4-byte SECURITY_STATUS_t values at the end of the
                /// struct.
                /// </summary>
                public SECURITY_STATUS_t SecurityStateZ1;
                public SECURITY_STATUS_t SecurityStateZ2;

                [StructLayout(LayoutKind.Sequential, Size = 64)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte2
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte5
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte8
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 64)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte10
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte13
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 64)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte15
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte18
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 64)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte20
                {
                    public byte FixedElementField;
                }

                [StructLayout(LayoutKind.Sequential, Size = 21)] 
                [System.Runtime.CompilerServices.UnsafeValueType]
                public struct FIXED_ELEMENT_ARRAY_of_byte23
                {
                    public byte FixedElementField;
                }
            }

            /// <summary>
            /// Four single bytes in declared order, 4 bytes with 1-byte alignment, so it adds no
            /// padding where it is embedded.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)] 
            public struct version_t
            {
                public byte MinMin;
                public byte MinMaj;
                public byte MajMin;
                public byte MajMaj;
            }

            #endregion

            #region Auxiliary Enums

            /// <summary>
            /// Corresponds to enum SYSTEM_COMPONENT in DeviceSettings.h
            /// </summary>
            public enum SYSTEM_COMPONENT : ushort
            {
                /// <summary>
                /// Values 0 to 5 are components, and the import comments give SYSTEMCOMP_MAIN to
                /// SYSTEMCOMP_EXTBRD3 as the valid range.
                /// </summary>
                SYSTEMCOMP_MAIN = 0,
                SYSTEMCOMP_SYSTEM = 1,
                SYSTEMCOMP_MOTOR = 2,
                SYSTEMCOMP_EXTBRD1 = 3,
                SYSTEMCOMP_EXTBRD2 = 4,
                SYSTEMCOMP_EXTBRD3 = 5,
                /// <summary>
                /// One past the last component. It is outside the range the component imports
                /// accept.
                /// </summary>
                SYSTEMCOMP_END = 6
            }

            /// <summary>
            /// Corresponds to enum SECURITY_STATUS_t in DeviceSettings.h
            /// </summary>
            public enum SECURITY_STATUS_t : uint
            {
                /// <summary>
                /// Zero means unsupported. The following members take 1 to 4 implicitly.
                /// </summary>
                CS_SS_UNSUPPORTED = 0,
                CS_SS_SECURE,
                CS_SS_UNSECURE,
                CS_SS_LOCKED,
                CS_SS_BLOCKED
            }

            /// <summary>
            /// The values are not in name order: EXT_DEVICE1 is 2 and EXT_DEVICE2 is 1. No member
            /// can be derived from another by arithmetic.
            /// </summary>
            private enum DEV_TYPE : ushort
            {
                MAIN_DEVICE = 0,
                EXT_DEVICE1 = 2,
                EXT_DEVICE2 = 1,
                EXT_DEVICE3 = 3
            }

            /// <summary>
            /// Corresponds to enum DSP_STATUS_t in ControlInt.h
            /// </summary>
            public enum DSP_STATUS_t : ushort
            {
                /// <summary>
                /// Firmware is 0 and bootloader is 99. The unassigned member after it becomes 100.
                /// </summary>
                DSP_STAT_FIRMWARE = 0,
                DSP_STAT_BOOTLOADER = 99,
                DSP_STAT_FWBOOTMODE
            }

            /// <summary>
            /// Corresponds to enum FW_CONDITION_FLAGS_t in ControlInt.h 
            /// </summary>
            [FlagsAttribute()]
            public enum FW_CONDITION_FLAGS_t : ushort
            {
                /// <summary>
                /// Zero means no condition bit is set. The other three members are separate bits
                /// that can combine, for example 1 | 2 = 3.
                /// </summary>
                CC_STAT_NONE = 0,
                CC_STAT_FWUPDATE_ALLOWED = 1,
                CC_STAT_PARAMETER_MOD_ALLOWED = 2,
                CC_STAT_SERVICEINTERFACE_ENABLED = 4
            }

            [FlagsAttribute()]
            public enum RESET_EEPROM : ushort
            {
                /// <summary>
                /// Single bits, so one ResetEEPROM call can clear several areas. All three together
                /// is 7.
                /// </summary>
                RESET_RUNTIME = 1,
                RESET_ERRORHISTORY = 2,
                RESET_PARAM = 4
            }

            [FlagsAttribute()]
            public enum PS_FLAGS : uint
            {
                /// <summary>
                /// PS_FLAG_VISIBLE is 0, so it is not a testable bit: a flags value counts as
                /// visible-only when neither bit 1 nor bit 2 is set.
                /// </summary>
                PS_FLAG_VISIBLE = 0,
                PS_FLAG_READONLY = 1,
                PS_FLAG_SERIAL_NR_BIND = 2
            }

            /// <summary>
            /// Corresponds to enum FW_STATUS in FwLoad.h 
            /// </summary>
            public enum FW_STATUS : ushort
            {
                /// <summary>
                /// ushort-backed, which is why FwStatus occupies 2 bytes in CS_FirmwareInfo.
                /// </summary>
                FW_STATUS_DEVELOPMENT = 0,
                FW_STATUS_RELEASECANDIDATE = 1,
                FW_STATUS_PRODUCTION = 2,
                FW_STATUS_INTERNAL = 3
            }

            public enum LOGGING_STATUS_t : ushort
            {
                /// <summary>
                /// Values run 0 to 4 in declaration order. The ushort backing matches the 2-byte
                /// outputs of the flash logging state imports.
                /// </summary>
                CC_LOGGING_STOPPED = 0,
                CC_LOGGING_PREPARING,
                CC_LOGGING_RUNNING,
                CC_LOGGING_ERASING,
                CS_LOGGING_CORRUPTED
            }

            /// <summary>
            /// Corresponds to enum OPERATION_STATUS_t in Xm1050sParameterSetState.h
            /// </summary>
            public enum OPERATION_STATUS_t : uint
            {
                /// <summary>
                /// Values run 0 to 3 in declaration order. It is 4 bytes wide, the size passed as
                /// status to ReadFlashLoggingsetCallback.
                /// </summary>
                OP_STAT_IDLE = 0,
                OP_STAT_INPROGRESS,
                OP_STAT_SUCCESS,
                OP_STAT_FAILED
            }


            #endregion
        }
    }
}
