namespace Obnotra.Lxi.Pi743
{
    #region Using

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Module's error codes (Internal API).
    /// </summary>
    [Serializable]
    internal static class PsuErrors
    {
        /// <summary>
        /// Built once when the type is first used; the messages are read from resources at that
        /// moment in the then-current culture.
        /// </summary>
        private static IDictionary<int, string> errors = GetPsuErrors();

        /// <summary>
        /// Method contains error codes and descriptions.
        /// </summary>
        /// <returns/>
        private static IDictionary<int, string> GetPsuErrors()
        {
            // Dictionary.Add throws on a duplicate key, so every PsuErrorCode value listed here
            // must be distinct or type initialization fails.
            var dic = new Dictionary<int, string>();
            dic.Add((int)PsuErrorCode.MemoryAllocation, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorMemoryAllocation /*Memory allocation Error*/);
            dic.Add((int)PsuErrorCode.InvalidCardHandle, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorCardHandle /*Card handle is invalid. */);
            dic.Add((int)PsuErrorCode.EepromTimeout, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorEepromTimeout /*Timeout occurred during EEPROM reading.*/);
            dic.Add((int)PsuErrorCode.AdcTimeout, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorAdcTimeout /*Error while timeout occurred due voltage or current reading.*/);
            dic.Add((int)PsuErrorCode.VoltageCalibration, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorAdcVoltage /*Error occurred while voltage or current measuring.*/);
            dic.Add((int)PsuErrorCode.CurrentCalibration, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorAdcCurrent /*Error occurred while voltage or current measuring.*/);
            dic.Add((int)PsuErrorCode.Driver, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorDriver /*Something goes wrong.*/);
            dic.Add((int)PsuErrorCode.MemoryTest, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorMemoryTest /*Data in memory was changed*/);
            dic.Add((int)PsuErrorCode.InvalidResource, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorInvalidResource /*Card does not support function you've attempted to use.*/);
            dic.Add((int)PsuErrorCode.SettleTimeout, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorSettleTime /*Settle timeout.*/);
            dic.Add((int)PsuErrorCode.Parameter1, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorParameter1 /*Memory allocation failed.*/);
            dic.Add((int)PsuErrorCode.Parameter2, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorParameter2 /*Internal driver logic error.*/);
            dic.Add((int)PsuErrorCode.Parameter3, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorParameter3 /*Wrong parameter value. */);
            dic.Add((int)PsuErrorCode.Parameter4, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorParameter4 /*Wrong parameter value. */);
            dic.Add((int)PsuErrorCode.Parameter5, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorParameter5 /*Wrong parameter value. */);
            dic.Add((int)PsuErrorCode.EepromCheck, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorEepromCheck /*Error occurred due correction after EEPROM reading.*/);
            // Four separate codes share the same not-supported message, so callers that need to
            // tell them apart must compare codes, not text.
            dic.Add((int)PsuErrorCode.ResetNotSupported, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorFunctionIsNotSupported /*Function IS NOT supported for this card*/);
            dic.Add((int)PsuErrorCode.SelfTestNotSupported, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorFunctionIsNotSupported /*Function IS NOT supported for this card*/);
            dic.Add((int)PsuErrorCode.ErrorQueryNotSupported, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorFunctionIsNotSupported /*Function IS NOT supported for this card*/);
            dic.Add((int)PsuErrorCode.RevisionQueryNotSupported, Obnotra.Lxi.Pi743.Properties.Resources.ResErrorFunctionIsNotSupported /*Function IS NOT supported for this card*/);
            
            return dic;
        }

        /// <summary>
        /// Returns description of the error according to the error code.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <returns>Error description.</returns>
        /// <conditionalFilter_Visibility/> 
        public static string GetMessage(int code)
        {
            string message;
            // Codes not in the table get the default message instead of null, so the result is
            // never a missing entry.
            if (!errors.TryGetValue(code, out message))
            {
                message = Obnotra.Lxi.Pi743.Properties.Resources.ResErrorDefault;
            }

            return message;
        }

        /// <summary>
        /// Returns description of the error according to the error code.
        /// </summary>
        /// <param name="code">Error code (See <see cref="PsuErrorCode">Errors</see> for details).</param>
        /// <returns>Error description.</returns>
        public static string GetMessage(PsuErrorCode code) { return GetMessage((int)code); }

        /// <summary>
        /// Checks whether code is error.
        /// </summary>
        /// <param name="code">Code code.</param>
        /// <returns>True- card code, False - not a code.</returns>
        /// <conditionalFilter_Visibility/>  
        public static bool IsError(int code)
        {
            // Only whether the lookup succeeds matters, so codes missing from the table are not
            // treated as errors.
            string message;
            return errors.TryGetValue(code, out message);
        }
    }
}
