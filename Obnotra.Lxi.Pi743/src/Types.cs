using System;

namespace Obnotra.Lxi.Pi743
{
  /// <summary>
  /// Indicates the connection status of the specified card.
  /// </summary>
  [Serializable]
  public enum ConnectionStatus
  {
    /// <summary>
    /// The values run 0, 1, 2 in declaration order, matching the UInt32 connection passed to the
    /// native connection methods, so the order must not change.
    /// </summary>
    Disconnect,

    Internal2Wire,

    External4Wire
  }

  /// <summary>
  /// Values 0 to 3 follow declaration order; LatchedPending is 3, which equals Pending (1) OR
  /// Latched (2) when read as bits. The type has no Flags attribute.
  /// </summary>
  [Serializable]
  public enum OvercurrentStatus
  {
    None,

    Pending,

    Latched,

    LatchedPending
  }

  [Serializable]
  public enum PowerSupplyStatus
  {
    /// <summary>
    /// 0 is disabled and 1 is enabled, by declaration order; these are the values passed as the
    /// UInt32 psstatus in the native power-supply status calls.
    /// </summary>
    DisabledDCConverter,

    EnableDCConverter
  }


  /// <summary>
  /// Specifies the action that occurs when a trigger event is detected.
  /// </summary>
  [Serializable]
  public enum TriggerAction
  {
    /// <summary>
    /// Specifies that an explicit call to SetTriggerVoltage or SetTriggerCurrent will update the output as well as the trigger setting.
    /// </summary>
    None,

    /// <summary>
    /// Specifies that a trigger will update the voltage and current outputs to the stored trigger settings.
    /// </summary>
    VoltageCurrentUpdate,

    /// <summary>
    /// Specifies that a trigger will push a captured voltage measurement onto the card's internal FIFO.
    /// </summary>
    VoltageCapture,

    /// <summary>
    /// Specifies that a trigger will push captured current measurements onto the card's internal FIFO.
    /// </summary>
    CurrentCapture,

    /// <summary>
    /// Specifies that a trigger will both update the voltage output with the stored trigger voltage setting and capture the voltage measurement onto the card's internal FIFO.
    /// </summary>
    VoltageUpdateCapture,

    /// <summary>
    /// Specifies that a trigger will both update the current output with the stored trigger current setting and capture the current measurement onto the card's internal FIFO.
    /// </summary>
    CurrentUpdateCapture
  }

  /// <summary>
  /// Specifies the polarity of a trigger event.
  /// </summary>
  /// <remarks>
  /// <para>
  /// If the <see cref="TriggerMode"/> is set to <see cref="TriggerMode.Edge"/>, a trigger event is detected on the edge (Low-to-High or High-to-Low) of a signal.
  /// </para>
  /// <para>
  /// If the <see cref="TriggerMode"/> is set to <see cref="TriggerMode.Level"/>, the signal must stay at the specified logic level for at least 50 uS to assert the trigger.
  /// </para>
  /// </remarks>
  [Serializable]
  public enum TriggerLevel
  {
    /// <summary>
    /// Specifies that a trigger event is detected when the level of the signal transitions from logic low to logic high or stays at the low logic level for 50 uS, depending on the setting of <see cref="TriggerMode"/>.
    /// </summary>
    Low,

    /// <summary>
    /// Specifies that a trigger event is detected when the level of the signal transitions from logic high to logic low or stays at the high logic level for 50 uS, depending on the setting of <see cref="TriggerMode"/>.
    /// </summary>
    High
  }

  /// <summary>
  /// Specifies the type of trigger event that is detected.
  /// </summary>
  [Serializable]
  public enum TriggerMode
  {
    /// <summary>
    /// Specifies detection of a trigger event when the level of the signal transitions from high-to-low or low-to-high.
    /// </summary>
    Edge,

    /// <summary>
    /// Specifies that a trigger event is detected when the signal level remains for at least 50 uS.
    /// </summary>
    Level
  }

  /// <summary>
  /// Specifies the source of the trigger input signal.
  /// </summary>
  [Serializable]
  public enum TriggerSource
  {
    /// <summary>
    /// Specifies that the configured destinations will never route a trigger to the instrument.
    /// </summary>
    None,

    /// <summary>
    /// Specifies the instrument detects trigger events from the front panel trigger input signal.
    /// </summary>
    Front,

    /// <summary>
    /// Specifies that the configured destinations will receive a soft trigger command when <see cref="M:Ivi.Pi743.Pi743.SetSoftwareTrigger"/> is called.
    /// </summary>
    Software,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI0,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI1,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI2,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI3,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI4,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI5,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI6,

    /// <summary>
    /// Specifies the instrument detects trigger events from the specified PXI trigger signal.
    /// </summary>
    PXI7,

    /// <summary>
    /// Specifies the instrument detects trigger events from the PXI Trigger Bus segment 7 connected to Star trigger lines on each slot.
    /// </summary>
    PXIStar
  }
}
