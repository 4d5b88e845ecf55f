using System;

namespace Obnotra.Lxi.Pi743
{
    /// <summary>
    /// Provides support for the eeprom, dac and adc Calibration functions
    /// </summary>
    public sealed class PsuCalibration
    {
        /// <summary>
        /// Back-reference to the owning card; all calibration and converter access goes through its
        /// PsuManager by card Id.
        /// </summary>
        PsuCard card;

        /// <summary>
        /// Internal so that only the card creates this helper; callers reach calibration through
        /// the card rather than building their own instance.
        /// </summary>
        internal PsuCalibration(PsuCard card)
        {
            this.card = card;
        }

        /// <summary>
        /// Reads back the current calibration parameter values
        /// </summary>
        /// <param name="offsetCurrentDac">The offset value of the current DAC bit-stream (Q7.9)</param>
        /// <param name="gainCurrentDac">The gain of the current value of the current DAC bit-stream</param>
        /// <param name="offsetCodeDac">The offset code of the current DAC bit-stream</param>
        /// <param name="gainCodeDac">The gain code value of the current DAC bit-stream</param>
        public void ReadCurrentCalibrationValues(ref double offsetCurrentDac, ref double gainCurrentDac, ref int offsetCodeDac, ref int gainCodeDac)
        {
            // The manager returns the codes as UInt32 while the public API exposes int, so the
            // codes are received into locals and converted afterwards.
            UInt32 offsetCode;
            UInt32 gainCode;
            card.PsuManager.ReadCurrentCalValues((UInt32)card.Info.Id, out offsetCurrentDac, out gainCurrentDac, out offsetCode, out gainCode);
            // Unchecked cast: a code above Int32.MaxValue comes back negative instead of throwing
            // an exception.
            offsetCodeDac = (int)offsetCode;
            gainCodeDac = (int)gainCode;
        }

        /// <summary>
        /// Reads back the voltage calibration parameter values
        /// </summary>
        /// <param name="offsetVoltageDac">The offset value of the voltage DAC bit-stream (Q7.9)</param>
        /// <param name="gainVoltageDac">The gain value of the voltage DAC bit-stream (Q6.10)</param>
        /// <param name="offsetCodeDac">The offset code value of the voltage DAC bit-stream</param>
        /// <param name="gainCodeDac">The gain code of the voltage DAC bit-stream</param>
        public void ReadVoltageCalibrationValues(ref double offsetVoltageDac, ref double gainVoltageDac, ref int offsetCodeDac, ref int gainCodeDac)
        {
            UInt32 offsetCode;
            UInt32 gainCode;
            // The doubles are written straight into the caller's ref parameters as out arguments,
            // so whatever values they held on entry are overwritten.
            card.PsuManager.ReadVoltageCalValues((UInt32)card.Info.Id, out offsetVoltageDac, out gainVoltageDac, out offsetCode, out gainCode);
            // Unchecked cast: a code above Int32.MaxValue comes back negative instead of throwing
            // an exception.
            offsetCodeDac = (int)offsetCode;
            gainCodeDac = (int)gainCode;
        }

        /// <summary>
        /// Saves the current calibration values
        /// </summary>
        /// <param name="offsetCurrentDac">The offset value of the current DAC bit-stream (Q7.9)</param>
        /// <param name="gainCurrentDac">The gain of the current value of the current DAC bit-stream</param>
        /// <param name="offsetCodeDac">The offset code of the current DAC bit-stream</param>
        /// <param name="gainCodeDac">The gain code value of the current DAC bit-stream</param>
        public void WriteCurrentCalibrationValues(double offsetCurrentDac, double gainCurrentDac, int offsetCodeDac, int gainCodeDac)
        {
            // Negative codes become large unsigned values after the UInt32 cast; for example, -1
            // is stored as 4294967295.
            card.PsuManager.StoreCurrentCalValues((UInt32)card.Info.Id, offsetCurrentDac, gainCurrentDac, (UInt32)offsetCodeDac, (UInt32)gainCodeDac);
        }

        /// <summary>
        /// Saves the voltage calibration parameter values
        /// </summary>
        /// <param name="offsetVoltageDac">The offset value of the voltage DAC bit-stream (Q7.9)</param>
        /// <param name="gainVoltageDac">The gain value of the voltage DAC bit-stream (Q6.10)</param>
        /// <param name="offsetCodeDac">The offset code value of the voltage DAC bit-stream</param>
        /// <param name="gainCodeDac">The gain code of the voltage DAC bit-stream</param>
        public void WriteVoltageCalibrationValues(double offsetVoltageDac, double gainVoltageDac, int offsetCodeDac, int gainCodeDac)
        {
            // The same unchecked int-to-UInt32 cast as the current write applies here, so negative
            // codes are stored as large unsigned values.
            card.PsuManager.StoreVoltageCalValues((UInt32)card.Info.Id, offsetVoltageDac, gainVoltageDac, (UInt32)offsetCodeDac, (UInt32)gainCodeDac);
        }

        /// <summary>
        /// Configures the Vo DAC with the data supplied
        /// </summary>
        /// <param name="data">The data to write to the output DAC</param>
        public void WriteOutputDac(int data)
        {
            // This writes the raw code straight to the voltage DAC and does not go through the
            // trigger or calibration settings.
            card.PsuManager.WriteOutputDac((UInt32)card.Info.Id, (UInt32)data);
        }

        /// <summary>
        /// Configures the Io DAC with the data supplied
        /// </summary>
        /// <param name="data">The data to write to the output DAC</param>
        public void WriteCurrentDac(int data)
        {
            card.PsuManager.WriteCurrentDac((UInt32)card.Info.Id, (UInt32)data);
        }

        /// <summary>
        /// Reads back the current output DAC code
        /// </summary>
        /// <returns>The current output DAC code</returns>
        public int ReadOutputDac()
        {
            // The DAC code comes back as UInt32 and is cast to int unchecked, so a code above
            // Int32.MaxValue would read as negative.
            return (int)card.PsuManager.ReadOutputDac((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Reads back the current output Current DAC code
        /// </summary>
        /// <returns>The current output Current DAC code</returns>
        public int ReadCurrentDac()
        {
            return (int)card.PsuManager.ReadCurrentDac((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Reads the loopback Adc signals from the supplied Triangle channel
        /// </summary>
        /// <param name="select">	
        /// 0 – Output Voltage EDAC Triangle (-6V to +6V)       
        /// 1 – Output Voltage PRBDAC Triangle (-6V to +6V)     
        /// 2 – Output Current EDAC Triangle (-6V to +6V)       
        /// 3 – Output Current PRBDAC Triangle (-6V to +6V)
	    /// </param>
        /// <param name="averages">The number of averages measurements to perfrom</param>
        /// <returns>The loopback ADC data</returns>
        public int ReadAdc(int select, int averages)
        {
            // Both select and averages are passed through unchecked, so a select value outside 0
            // to 3 or a negative averages count reaches the manager as a large unsigned value.
            return (int)card.PsuManager.ReadAdc((UInt32)card.Info.Id, (UInt32)select, (UInt32)averages);
        }
    }
}
