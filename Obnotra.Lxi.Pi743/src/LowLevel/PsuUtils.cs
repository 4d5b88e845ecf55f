namespace Obnotra.Lxi.Pi743.LowLevel
{
#pragma warning disable 1591, 1573

    #region Using

    using System;

    #endregion

    /// <summary>
    /// This API includes methods for direct low level card access, allocating memory for variables and cleaning allocated memory after.
    /// </summary>
    /// <conditionalFilter_Visibility/> 
    /// <conditionalFilter_CLS_Compiance/> 
    [System.CLSCompliant(false)]
    public class PsuUtils
    {
        private PsuCard psu;       

        #region Class constructor
        /// <summary>
        /// This constructor is used internaly with plug-n-play logic.
        /// </summary>
        /// <param name="card">Card object.</param>
        public PsuUtils(object card)
        {
            // Accepts object so it can be built generically; anything other than a PsuCard is
            // rejected at once, so every later call can use psu without a null check.
            this.psu = card as PsuCard;
            if (this.psu == null)
            {
                throw new ArgumentNullException(card?.ToString() ?? nameof(card), "Wrong object");
            }            
        }
        #endregion

        #region ID

        /// <summary>
        /// Writes the ID.
        /// </summary>
        /// <param name="id">The id value.</param>
        public void WriteId(uint id)
        {
            // These low-level calls skip PreAction, so they reach the driver even when the card is
            // closed.
            psu.PsuManager.WriteID((uint)this.psu.Info.Id, id);
        }
        #endregion

        #region Register

        /// <summary>
        /// Writes the register.
        /// </summary>
        /// <param name="offset">The offset value.</param>
        /// <param name="data">The data value.</param>
        public void WriteRegister(uint offset, uint data)
        {
            psu.PsuManager.WriteRegister((uint)this.psu.Info.Id, offset, data);
        }
        #endregion

        #region Memory

        /// <summary>
        /// Writes the memory (flash).
        /// </summary>
        /// <param name="data">Data array which has to be writen into memory.</param>
        /// <exception cref="Exception"/>
        public void WriteMemory(uint[] data)
        {
            // The data array is passed as is; its length and content are not checked here.
            this.psu.PsuManager.WriteMemory((uint)this.psu.Info.Id, data);
        }
        #endregion

        #region DAC

        /// <summary>
        /// Writes the output dac.
        /// </summary>
        /// <param name="data">The output data.</param>
        public void WriteOutputDac(uint data)
        {
            psu.PsuManager.WriteOutputDac((uint)this.psu.Info.Id, data);
        }
        
        /// <summary>
        /// Writes the current dac.
        /// </summary>
        /// <param name="data">The current data.</param>
        public void WriteCurrentDac(uint data)
        {
            psu.PsuManager.WriteCurrentDac((uint)this.psu.Info.Id, data);
        }
        #endregion

        #region EEPROM

        /// <summary>
        /// Writes to EEPROM.
        /// </summary>
        /// <param name="address">The write address.</param>
        /// <param name="data">The write data.</param>
        public void WriteEeprom(uint address, uint data)
        {
            psu.PsuManager.WriteEeprom((uint)this.psu.Info.Id, address, data);
        }
        #endregion

        #region Register

        /// <summary>
        /// Reads the Register.
        /// </summary>
        /// <param name="offset">The offset value.</param>
        /// <returns>Data, stored in register.</returns>
        public uint ReadRegister(uint offset)
        {
            return psu.PsuManager.ReadRegister((uint)this.psu.Info.Id, offset);
        }
        #endregion

        #region EEPROM

        /// <summary>
        /// Reads from the EEPROM.
        /// </summary>
        /// <param name="address">The read address.</param>
        /// <returns>Data from the cell with current address.</returns>
        public uint ReadEeprom(uint address)
        {
            return psu.PsuManager.ReadEeprom((uint)this.psu.Info.Id, address);
        }
        #endregion

        #region DAC

        /// <summary>
        /// Reads the dac value.
        /// </summary>
        /// <returns> Dac data.</returns>
        public uint ReadOutputDac()
        {
            return psu.PsuManager.ReadOutputDac((uint)this.psu.Info.Id);
        }

        /// <summary>
        /// Reads the current dac value.
        /// </summary>
        /// <returns>Current dac data.</returns>
        public uint ReadCurrentDac()
        {
            return psu.PsuManager.ReadCurrentDac((uint)this.psu.Info.Id);
        }
        #endregion

        #region ID

        /// <summary>
        /// Reads the ID.
        /// </summary>
        /// <returns>Value, stored in ID register.</returns>
        public uint ReadId()
        {
            return psu.PsuManager.ReadID((uint)this.psu.Info.Id);
        }
        #endregion
    }
}
