namespace Obnotra.Lxi.Pi743
{
  /// <summary>
  /// Defines the fault codes for this instrument driver
  /// </summary>
  public enum PsuErrorCode
  {
    /// <summary>
    /// An operation completed with no detected errors.
    /// </summary>
    Success = 0,

    /// <summary>
    /// An operation tried to execute a hardware function when the card is not actually open.
    /// </summary>
    CardIsNotOpened = 1000,

    /// <summary>
    /// A call to malloc or calloc failed to obtain memory.
    /// </summary>
    MemoryAllocation = -1074001663,

    /// <summary>
    /// The card handle is invalid
    /// </summary>
    InvalidCardHandle = -1074001662,

    /// <summary>
    /// An operation timed out waiting for a BUSY bit to clear on the card eeprom.
    /// </summary>
    EepromTimeout = -1074001661,

    /// <summary>
    /// An operation timed out waiting for a BUSY bit to clear on the card ADC.
    /// </summary>
    AdcTimeout = -1074001660,

    /// <summary>
    /// The voltage calibrtion failed, usually because the card is disconnected.
    /// </summary>
    VoltageCalibration = -1074001659,

    /// <summary>
    /// The current calibrtion failed, usually because the card is disconnected.
    /// </summary>
    CurrentCalibration = -1074001658,

    /// <summary>
    /// An internal error with the driver or underlying DLL or DLL interface.
    /// </summary>
    Driver = -1074001657,

    /// <summary>
    /// A wrong pattern was found in the memory test.
    /// </summary>
    MemoryTest = -1074001656,

    /// <summary>
    /// A slot location passed to initialize by the end user led to no card instances.
    /// </summary>
    InvalidResource = -1074001655,

    /// <summary>
    /// A download operation timed out waiting for a BUSY bit to clear on the card.
    /// </summary>
    SettleTimeout = -1074001654,

    /// <inheritdoc />
    Parameter1 = -521983,

    /// <inheritdoc />
    Parameter2 = -521982,

    /// <inheritdoc />
    Parameter3 = -521981,

    /// <inheritdoc />
    Parameter4 = -521980,

    /// <inheritdoc />
    Parameter5 = -521979,

    /// <summary>
    /// The card was initialized with ID query has failed.
    /// </summary>
    EepromCheck = 1073481985,
    
    /// <summary>
    /// The hardware does not support a reset function.
    /// </summary>
    ResetNotSupported = 1073481986,
    
    /// <summary>
    /// The hardware does not support a self-test function.
    /// </summary>
    SelfTestNotSupported = 1073481987,
    
    /// <summary>
    /// The hardware does not support an error query function.
    /// </summary>
    ErrorQueryNotSupported = 1073481988,
    
    /// <summary>
    /// The hardware does not support a revision query function.
    /// </summary>
    RevisionQueryNotSupported = 1073481989
  }
}
