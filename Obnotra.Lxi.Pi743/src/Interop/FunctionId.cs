/*
 * Lists numeric identifiers for the driver's operations, with one member for each native entry
 * point plus a few extended operations. None is zero, and the other members count up by one from
 * 196608 in the order they are declared.
 */
using System;

namespace Obnotra.Lxi.Pi743.Interop
{
  [Serializable]
  internal enum FunctionId
  {
    None,
    /// <summary>
    /// Each later member takes the previous value plus one, so ClearTriggerStatus is 196609 and
    /// Close is 196610; adding, removing or reordering a member changes the value of every member
    /// after it.
    /// </summary>
    ClearOverCurrentStatus = 196608,
    ClearTriggerStatus,
    Close,
    ErrorMessage,
    GetAddressCounter,
    GetClockDivider,
    GetMeasuredOutputCurrent,
    GetMeasuredOutputVoltage,
    GetOutputAll,
    GetOutputConnection,
    GetOutputCurrentLimit,
    GetOutputVoltage,
    GetOverCurrentStatus,
    GetPowerSupplyStatus,
    GetTrigger,
    GetTriggerCurrent,
    GetTriggerStatus,
    GetTriggerVoltage,
    Init,
    MemoryTest,
    ReadCapturedCurrent,
    ReadCapturedVoltage,
    ReadCurrentCalValues,
    ReadID,
    ReadMaximumPower,
    ReadVoltageCalValues,
    Reset,
    SelfTest,
    SetAddressCounter,
    SetClockDivider,
    SetOutputAll,
    SetOutputConnection,
    SetOutputCurrentLimit,
    SetOutputVoltage,
    SetPowerSupplyStatus,
    SetSoftwareTrigger,
    SetTrigger,
    SetTriggerCurrent,
    SetTriggerVoltage,
    StoreCurrentCalValues,
    StoreVoltageCalValues,
    WriteMaximumPower,
    FindInstruments,
    FindInstrumentsRsrc,
    IsStabilized,
    WaitForStabilized,
    WriteId,
    WriteMemory,
    ReadAdc,
    ReadCurrentDac,
    ReadEeprom,
    ReadOutputDac,
    ReadRegister,
    WriteCurrentDac,
    WriteEeprom,
    WriteOutputDac,
    WriteRegister,
    GetVersion,

    // Functions from the extended interface
    InitCardForRead,
    /// <summary>
    /// With the run counting up from ClearOverCurrentStatus, GetVersion is 196665, InitCardForRead
    /// 196666 and InitCardsForRead 196667.
    /// </summary>
    InitCardsForRead,    
  }
}
