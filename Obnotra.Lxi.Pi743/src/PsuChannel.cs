namespace Obnotra.Lxi.Pi743
{
    #region Using

    using System;

    #endregion

    /// <summary>
    /// This class is represent power supply output (channel) control.
    /// </summary>
    public sealed class PsuChannel
    {
        #region Fields

        /// <summary>
        /// The channel keeps a reference to its owning card and goes through it for the open check
        /// and the handle on every call.
        /// </summary>
        private PsuCard card;               

        #endregion

        #region Constructor of the class
        internal PsuChannel(PsuCard card)
        {
            this.card = card;
        }
        #endregion

        #region Output methods

        /// <summary>
        /// Clears the Over Current Status.
        /// </summary>
        /// <remarks>
        /// Available for PSU cards with hardware revision 'Revision F'.
        /// </remarks>
        /// <exception cref="PsuException">\n - PsuManager.InvalidResource </exception>
        /// <exception cref="Exception"/>
        public void ClearOverCurrentStatus()
        {
            // Every channel method checks that the card is open before it touches the driver, so a
            // closed card always throws PsuException with CardIsNotOpened.
            this.card.PreAction();
            this.card.PsuManager.ClearOverCurrentStatus((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets measured output current.
        /// </summary>
        /// <returns>Measured current (actual load current).</returns>
        /// <exception cref="Exception"/>
        public double GetMeasuredOutputCurrent()
        {            
            this.card.PreAction();
            return this.card.PsuManager.GetMeasuredOutputCurrent((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets measured output voltage.
        /// </summary>
        /// <returns>Measured voltage (actual load voltage).</returns>
        /// <exception cref="Exception"/>
        public double GetMeasuredOutputVoltage()
        {            
            this.card.PreAction();
            return this.card.PsuManager.GetMeasuredOutputVoltage((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets maximum power.
        /// </summary>
        /// <returns>Actual maximum power value.</returns>
        public double GetMaximumPower()
        {
            this.card.PreAction();
            return this.card.PsuManager.ReadMaximumPower((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets all output options for this channel.
        /// </summary>
        /// <param name="voltage">Actual OUTPUT voltage.</param>
        /// <param name="currentLimit">Actual CURRENT LIMIT value.</param>
        /// <param name="maximumPower">Actual MAXIMUM POWER value.</param>
        /// <param name="connection">Actual CONNECTION status.</param>
        /// <exception cref="Exception"/>
        public void GetOutputAll(out double voltage, out double currentLimit, out double maximumPower, out ConnectionStatus connection)
        {
            // The driver returns the connection as a raw uint; it is cast to ConnectionStatus
            // without checking, so an unknown value gives an undefined enum value.
            uint con;
            this.card.PreAction();
            card.PsuManager.GetOutputAll((uint)this.card.Info.Id, out voltage, out currentLimit, out maximumPower, out con);
            connection = (ConnectionStatus)con;
        }

        /// <summary>
        /// Gets channel connection status.
        /// </summary>
        /// <returns>Connection status (connected or disconnected).</returns>
        /// <exception cref="Exception"/>
        public ConnectionStatus GetOutputConnection()
        {
            this.card.PreAction();
            return card.PsuManager.GetOutputConnection((uint)this.card.Info.Id);
        }

        /// <summary>
        ///  Gets actual  OUTPUT CURRENT LIMIT value.
        /// </summary>
        /// <returns>Actual OUTPUT CURRENT LIMIT value.</returns>
        /// <exception cref="Exception"/>
        public double GetOutputCurrentLimit()
        {
            this.card.PreAction();
            return this.card.PsuManager.GetOutputCurrentLimit((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets actual OUTPUT VOLTAGE value.
        /// </summary>
        /// <returns>Actual OUTPUT VOLTAGE value.</returns>
        /// <exception cref="Exception"/>
        public double GetOutputVoltage()
        {
            this.card.PreAction();
            return this.card.PsuManager.GetOutputVoltage((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets Over Current Status.
        /// </summary>
        /// <returns>Over Current Status value (normal or overcurrent).</returns>
        /// <remarks>
        /// Available for PSU cards with hardware revision 'Revision F'.
        /// </remarks>
        /// <exception cref="NotSupportedException">Function not supported for this card.</exception>
        /// <exception cref="Exception"/>
        public OvercurrentStatus GetOverCurrentStatus()
        {            
            this.card.PreAction();
            return this.card.PsuManager.GetOverCurrentStatus((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Gets PowerSupply status. Status "2" (PowerSupplyStatus.Overload) indicates than
        /// Maximum power or maximum current limits have been exceeded.
        /// </summary>
        /// <returns>Channel status value (nornal or overload).</returns>
        /// <exception cref="Exception"/>
        public PowerSupplyStatus GetPowerSuppyStatus()
        {
            this.card.PreAction();
            return this.card.PsuManager.GetPowerSupplyStatus((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Checks whether a channel's signal is stabilized or not.
        /// </summary>
        /// <returns>True if output signal is stabilized, in other words, output voltage has been reached its configured value, otherwise false.</returns>
        /// <exception cref="Exception"/>
        public bool IsStabilized()
        {
            this.card.PreAction();
            return this.card.PsuManager.IsStabilized((uint)this.card.Info.Id);
        }

        /// <summary>
        /// Sets all output options for this channel.
        /// </summary>
        /// <param name="voltage">OUTPUT voltage.</param>
        /// <param name="currentLimit">CURRENT LIMIT value.</param>
        /// <param name="maximumPower">MAXIMUM POWER value.</param>
        /// <param name="connection">CONNECTION status.</param>
        /// <exception cref="Exception"/>
        public void SetOutputAll(double voltage, double currentLimit, double maximumPower, ConnectionStatus connection)
        {
            this.card.PreAction();
            // The enum is sent as its underlying number, so ConnectionStatus values must match the
            // driver's codes.
            this.card.PsuManager.SetOutputAll((uint)this.card.Info.Id, voltage, currentLimit, maximumPower, (uint)connection);
        }

        /// <summary>
        /// Sets channel connection.
        /// </summary>
        /// <param name="connection">Connection status (connected or disconnected).</param>
        /// <exception cref="Exception"/>
        public void SetOutputConnection(ConnectionStatus connection)
        {
            this.card.PreAction();
            this.card.PsuManager.SetOutputConnection((uint)this.card.Info.Id, (uint)connection);
        }

        /// <summary>
        /// Sets output current limit.
        /// </summary>
        /// <param name="currentLimit">Value, which has to be set.</param>
        /// <remarks>
        /// The Output Current Limit setting indicates the value that the power sypply has been set 
        /// to deliver to the load or receive from the load, and it limits the trigger Output Current.
        /// Every card type have it own bounds.
        /// </remarks>
        /// <exception cref="PsuException">\n - Parameter2 - Wrong parameter value. Over PSU limit.</exception>
        /// <exception cref="Exception"/>
        public void SetOutputCurrentLimit(double currentLimit)
        {
            this.card.PreAction();
            this.card.PsuManager.SetOutputCurrentLimit((uint)this.card.Info.Id, currentLimit);
        }

        /// <summary>
        /// Sets output voltage.
        /// </summary>
        /// <param name="voltage">Value of the voltage, which has to be set.</param>
        /// <remarks> 
        /// The Output Voltage setting indicates the value that the power supply has been set to deliver to the 
        /// load or receive from the load, and it limits the trigger Output Voltage. 
        /// Maximum output voltage is depends of the card version.
        /// </remarks>
        /// <exception cref="PsuException">\n - Parameter2 - Wrong parameter value. Over PSU limit.</exception>
        /// <exception cref="Exception"/>
        public void SetOutputVoltage(double voltage)
        {
            this.card.PreAction();
            this.card.PsuManager.SetOutputVoltage((uint)this.card.Info.Id, voltage);
        }

        /// <summary>
        /// Sets maximum power.
        /// </summary>
        /// <param name="maximumPower">Maximum power value.</param>
        public void SetMaximumPower(double maximumPower)
        {
            this.card.PreAction();
            this.card.PsuManager.WriteMaximumPower((uint)this.card.Info.Id, maximumPower);
        }

        /// <summary>
        /// Sets power supply status.
        /// </summary>
        /// <param name="status">Power supply status (normal or overload).</param>
        /// <exception cref="Exception"/>
        public void SetPowerSupplyStatus(PowerSupplyStatus status)
        {
            this.card.PreAction();
            // The status is sent as its numeric value; the summary of GetPowerSuppyStatus gives 2
            // as Overload.
            this.card.PsuManager.SetPowerSupplyStatus((uint)this.card.Info.Id, (uint)status);
        }

        /// <summary>
        /// Waits for a channel's signal is stabilized or not. Stabilized means output voltage
        /// has been reached its configured value. 
        /// If timeout has not occured and stabilized signal was observed no any extra actions.
        /// If timeout has occured soon then output signal has not stabilized PsuException exception will be thrown:
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds.</param>
        /// <exception cref="PsuException">\n - SettleTimeOut - Settle timeout.</exception>
        /// <exception cref="Exception"/>
        public void WaitForStabilized(int timeout)
        {            
            this.card.PreAction();
            // A negative timeout becomes a very large uint after the cast, e.g. -1 turns into
            // 4294967295 ms.
            this.card.PsuManager.WaitForStabilized((uint)this.card.Info.Id, (uint)timeout);
        }
        #endregion
    }
}
