/*
 * Declares the platform-invoke bindings into the native pi743 library, one static extern method
 * per exported function. Each entry point returns an Int32 status that callers compare with
 * STATUS_OK. Init writes out the card handle, and the other per-card calls take that handle as
 * their first argument. Values come back through out and ref parameters or through buffers and
 * arrays that the caller allocates before the call, so sizing those buffers is the caller's job.
 * The class holds no state of its own.
 */
#region Usings
using System;
using System.Runtime.InteropServices;
using System.Text;
#endregion Usings

namespace Obnotra.Lxi.Pi743.Interop
{
  /// <summary>
  /// Provides the native methods (external entry points) for the specified instrument library.
  /// </summary>
  internal sealed class NativeMethods
  {
    #region Constants
    /// <summary>
    /// The library is located by the platform's normal DLL search when the first entry point is
    /// called. If it cannot be found, the failure shows up then as a DllNotFoundException and not
    /// when the class is loaded.
    /// </summary>
    private const string LIBRARYNAME = "pi743.dll";
    /// <summary>
    /// Each EntryPoint is this prefix joined to a suffix, and exported names are matched with their
    /// exact case. For example, Close binds to "pi743_close" while Reset binds to "pi743_Reset", so
    /// any new declaration must copy the export's spelling exactly.
    /// </summary>
    private const string FUNCPREFIX = "pi743_";
    /// <summary>
    /// The status that every entry point returns when the call succeeded.
    /// </summary>
    internal const Int32 STATUS_OK = 0;
    #endregion Constants
    #region External Library Methods
    /// <summary>
    /// CallingConvention.Winapi selects the platform's default convention, which is stdcall on
    /// 32-bit Windows. Every declaration here uses the same setting, so a new binding must match it
    /// or the stack will be unbalanced on that platform.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ClearOverCurrentStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ClearOverCurrentStatus(UInt32 cardHandle);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ClearTriggerStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ClearTriggerStatus(UInt32 cardHandle);

    /// <summary>
    /// The suffix here is lower case, unlike most entry points, so renaming it to match the method
    /// name would fail to bind.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "close", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 Close(UInt32 cardHandle);

    /// <summary>
    /// The StringBuilder is marshaled as a buffer sized by its capacity, and the native text is
    /// copied back into it after the call. The caller must therefore set a capacity large enough
    /// for the message before calling.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "error_message", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ErrorMessage(UInt32 cardHandle, Int32 statusCode, StringBuilder errorMsg);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetAddressCounter", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetAddressCounter(UInt32 cardHandle, out UInt32 addresscounter);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetClockDivider", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetClockDivider(UInt32 cardHandle, out UInt32 divider);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetMeasuredOutputCurrent", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetMeasuredOutputCurrent(UInt32 cardHandle, out Double current);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetMeasuredOutputVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetMeasuredOutputVoltage(UInt32 cardHandle, out Double voltage);

    /// <summary>
    /// Returns voltage, current, power and connection in a single call, in the same order that
    /// SetOutputAll accepts them.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetOutputAll", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetOutputAll(UInt32 cardHandle, out Double voltage, out Double current, out Double power, out UInt32 connection);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetOutputConnection", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetOutputConnection(UInt32 cardHandle, out UInt32 connection);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetOutputCurrentLimit", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetOutputCurrentLimit(UInt32 cardHandle, out Double current);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetOutputVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetOutputVoltage(UInt32 cardHandle, out Double voltage);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetOverCurrentStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetOverCurrentStatus(UInt32 cardHandle, out UInt32 overcurrent);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetPowerSupplyStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetPowerSupplyStatus(UInt32 cardHandle, out UInt32 psstatus);

    /// <summary>
    /// The four values come back in the same order that SetTrigger takes them: source, action,
    /// level, mode.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetTrigger", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetTrigger(UInt32 cardHandle, out UInt32 source, out UInt32 action, out UInt32 level, out UInt32 mode);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetTriggerCurrent", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetTriggerCurrent(UInt32 cardHandle, out Double current);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetTriggerStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetTriggerStatus(UInt32 cardHandle, out UInt32 status);

    /// <summary>
    /// The resource string is marshaled as ANSI, which is the C# default for DllImport. The card
    /// handle is written out as Int32, while every other call takes it as UInt32, so callers
    /// convert it before passing it on. IDQuery and reset are passed as 16-bit values.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "init", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 Init(String resource, UInt16 IDQuery, UInt16 reset, out Int32 cardHandle);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "GetTriggerVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 GetTriggerVoltage(UInt32 cardHandle, out Double voltage);

    /// <summary>
    /// The caller allocates the three arrays. [In, Out] makes sure the driver's writes are visible
    /// in them after the call, and the driver updates foundErrors through the ref parameter, which
    /// also carries the caller's starting value in.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "MemoryTest", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 MemoryTest(UInt32 cardHandle, UInt32 logSize,
                                            [In, Out] UInt32[] errorAddress,
                                            [In, Out] UInt32[] errorData,
                                            [In, Out] UInt32[] expectedData,
                                            ref UInt32 foundErrors);

    /// <summary>
    /// The native side receives only a pointer to the array, so the array must hold at least count
    /// elements. ReadCapturedVoltage below follows the same rule.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadCapturedCurrent", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadCapturedCurrent(UInt32 cardHandle, [In, Out] Double[] current, UInt32 count);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadCapturedVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadCapturedVoltage(UInt32 cardHandle, [In, Out] Double[] voltage, UInt32 count);

    /// <summary>
    /// The four calibration outputs have the same types and order (Double, Double, UInt32, UInt32)
    /// that StoreCurrentCalValues takes.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadCurrentCalValues", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadCurrentCalValues(UInt32 cardHandle, out Double offsetcdac, out Double gaincdac, out UInt32 offsetcodecadc, out UInt32 gaincodecadc);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadID", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadID(UInt32 cardHandle, out UInt32 id);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadMaximumPower", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadMaximumPower(UInt32 cardHandle, out Double power);

    /// <summary>
    /// The layout matches StoreVoltageCalValues in the same way that the current values match their
    /// store call.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadVoltageCalValues", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadVoltageCalValues(UInt32 cardHandle, out Double offsetvdac, out Double gainvdac, out UInt32 offsetcodevadc, out UInt32 gaincodevadc);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "Reset", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 Reset(UInt32 cardHandle);

    /// <summary>
    /// The export name is lower case with an underscore. As with ErrorMessage, the StringBuilder's
    /// capacity must be set by the caller, and testResult is returned separately from the call
    /// status.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "self_test", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SelfTest(UInt32 cardHandle, out Int32 testResult, StringBuilder errorMessage);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetAddressCounter", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetAddressCounter(UInt32 cardHandle, UInt32 addresscounter);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetClockDivider", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetClockDivider(UInt32 cardHandle, UInt32 divider);

    /// <summary>
    /// The parameters are the setter counterpart of GetOutputAll, taken in the same order.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetOutputAll", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetOutputAll(UInt32 cardHandle, Double voltage, Double current, Double power, UInt32 connection);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetOutputConnection", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetOutputConnection(UInt32 cardHandle, UInt32 connection);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetOutputCurrentLimit", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetOutputCurrentLimit(UInt32 cardHandle, Double current);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetOutputVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetOutputVoltage(UInt32 cardHandle, Double voltage);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetPowerSupplyStatus", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetPowerSupplyStatus(UInt32 cardHandle, UInt32 psstatus);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetSoftwareTrigger", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetSoftwareTrigger(UInt32 cardHandle);

    /// <summary>
    /// The order source, action, level, mode must match GetTrigger. Each value is passed as a raw
    /// UInt32.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetTrigger", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetTrigger(UInt32 cardHandle, UInt32 source, UInt32 action, UInt32 level, UInt32 mode);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetTriggerCurrent", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetTriggerCurrent(UInt32 cardHandle, Double current);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "SetTriggerVoltage", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 SetTriggerVoltage(UInt32 cardHandle, Double voltage);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "StoreCurrentCalValues", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 StoreCurrentCalValues(UInt32 cardHandle, Double offsetcdac, Double gaincdac, UInt32 offsetcode, UInt32 gaincode);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "StoreVoltageCalValues", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 StoreVoltageCalValues(UInt32 cardHandle, Double offsetvdac, Double gainvdac, UInt32 offsetcode, UInt32 gaincode);

    /// <summary>
    /// Takes a timeout and returns only a status. IsStabilized below instead reports the state once
    /// through settled.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WaitForStabilized", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WaitForStabilized(UInt32 cardHandle, UInt32 timeout);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteID", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteID(UInt32 cardHandle, UInt32 id);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteMaximumPower", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteMaximumPower(UInt32 cardHandle, Double power);

    /// <summary>
    /// The caller allocates buslist and devicelist. count is passed by ref, so it carries a value
    /// into the driver and receives the driver's value back; both arrays must be at least as long
    /// as the count passed in.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "FindInstruments", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 FindInstruments([In, Out] UInt32[] buslist,
                                                 [In, Out] UInt32[] devicelist,
                                                 ref UInt32 count);

    /// <summary>
    /// The marshaler cannot pass an array of StringBuilder, so rsrclist holds the caller's own
    /// native buffers, one per resource, which the driver fills in place.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "FindInstrumentsRscs", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 FindInstrumentsRscs([In] IntPtr[] rsrclist);

    /// <summary>
    /// settled is an Int32 written by the driver; the returned status only reports whether the call
    /// itself succeeded.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "IsStabilized", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 IsStabilized(UInt32 cardHandle, out Int32 settled);

    /// <summary>
    /// select and averages go to the driver unchanged, and the reading comes back through data.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadAdc", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadAdc(UInt32 cardHandle, UInt32 select, UInt32 averages, out UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadCurrentDac", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadCurrentDac(UInt32 cardHandle, out UInt32 data);

    /// <summary>
    /// address is passed unchanged to the driver. WriteEeprom below takes the same address form.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadEeprom", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadEeprom(UInt32 cardHandle, UInt32 address, out UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadOutputDac", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadOutputDac(UInt32 cardHandle, out UInt32 data);

    /// <summary>
    /// offset is passed unchanged, and WriteRegister uses the same offset form for writes.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "ReadRegister", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 ReadRegister(UInt32 cardHandle, UInt32 offset, out UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteCurrentDac", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteCurrentDac(UInt32 cardHandle, UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteEeprom", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteEeprom(UInt32 cardHandle, UInt32 address, UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteOutputDac", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteOutputDac(UInt32 cardHandle, UInt32 data);

    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteRegister", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteRegister(UInt32 cardHandle, UInt32 offset, UInt32 data);

    /// <summary>
    /// The array has no [In, Out] attribute, so it is only marshaled inward. The driver sees just a
    /// pointer, so length must not exceed memoryData.Length.
    /// </summary>
    [DllImport(LIBRARYNAME, EntryPoint = FUNCPREFIX + "WriteMemory", CallingConvention = CallingConvention.Winapi)]
    internal static extern Int32 WriteMemory(UInt32 cardHandle, UInt32[] memoryData, UInt32 length);
    #endregion External Library Methods
  }
}
