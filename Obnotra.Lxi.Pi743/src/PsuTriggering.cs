using System;

namespace Obnotra.Lxi.Pi743
{
    /// <summary>
    /// Provides support for high-speed PSU triggering using a buffered
    /// round-Robin memory
    /// </summary>
    public sealed class PsuTriggering
    {
        /// <summary>
        /// Back-reference to the owning card; every call is routed through its PsuManager using the
        /// card's Id, so this object never outlives or switches cards.
        /// </summary>
        PsuCard card;

        /// <summary>
        /// Internal so that only the card creates this helper; callers reach triggering through the
        /// card rather than building their own instance.
        /// </summary>
        internal PsuTriggering(PsuCard card)
        {
            this.card = card;
        }

        /// <summary>
        /// Returns the current setting of the trigger voltage parameter
        /// </summary>
        /// <returns>The voltage to set when the trigger occurs</returns>
        public double GetTriggerVoltage()
        {
            // The card Id is narrowed to UInt32 for the manager call; every method in this class
            // addresses the card the same way.
            return card.PsuManager.GetTriggerVoltage((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Start the triggered output if software trigger is armed
        /// </summary>
        public void SetSoftwareTrigger()
        {
            card.PsuManager.SetSoftwareTrigger((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Configures the trigger action and trigger source
        /// </summary>
        /// <param name="source">The source of the trigger</param>
        /// <param name="action">The action that is going to occur from the trigger</param>
        /// <param name="level">Arm a software, hardware or timer based trigger or disable the trigger</param>
        /// <param name="mode">Trigger just once or once per dwell</param>
        public void SetTrigger(TriggerSource source, TriggerAction action, TriggerLevel level, TriggerMode mode)
        {
            card.PsuManager.SetTrigger((UInt32)card.Info.Id, source, action, level, mode);
        }

        /// <summary>
        /// Sets the current limit to be setup when the trigger occurs
        /// </summary>
        /// <param name="current">The current to limit to when trigger occurs</param>
        public void SetTriggerCurrentLimit(double current)
        {
            card.PsuManager.SetTriggerCurrent((UInt32)card.Info.Id, current);
        }

        /// <summary>
        /// Sets the output voltage to be set to when a trigger occurs
        /// </summary>
        /// <param name="voltage">The voltage to set when the trigger occurs</param>
        public void SetTriggerVoltage(double voltage)
        {
            card.PsuManager.SetTriggerVoltage((UInt32)card.Info.Id, voltage);
        }

        /// <summary>
        /// Determines if a software trigger has occurred or is currently pending
        /// </summary>
        /// <returns>True if a software trigger has occurred or is currently pending</returns>
        public bool GetSoftwareTriggerStatus()
        {
            // Any nonzero status counts as triggered or pending, so the exact status code is
            // folded into a bool and lost.
            return card.PsuManager.GetTriggerStatus((UInt32)card.Info.Id) != 0;
        }

        /// <summary>
        /// Reads back the trigger current to limit to when a trigger occurs
        /// </summary>
        /// <returns>The current to limit to when trigger occurs</returns>
        public double GetTriggerCurrentLimit()
        {
            return card.PsuManager.GetTriggerCurrent((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Read back information about the current trigger settings
        /// </summary>
        /// <param name="source">Returns the trigger source of the trigger</param>
        /// <param name="action">Returns the trigger action that is going to occur from the trigger</param>
        /// <param name="level">Returns if a software, hardware or timer based trigger has been armed or the trigger disabled</param>
        /// <param name="mode">Returns if the resource has been set to trigger just once or once per dwell</param>
        public void GetTrigger(out TriggerSource source, out TriggerAction action, out TriggerLevel level, out TriggerMode mode)
        {
            card.PsuManager.GetTrigger((UInt32)card.Info.Id, out source, out action, out level, out mode);
        }

        /// <summary>
        /// Clears the software trigger state to allow another software trigger
        /// </summary>
        public void ClearSoftwareTrigger()
        {
            // Call this after a software trigger has been seen, so that GetSoftwareTriggerStatus
            // reports a new one instead of the old one.
            card.PsuManager.ClearTriggerStatus((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Reads the buffered output voltage samples
        /// </summary>
        /// <param name="data">The buffer that receives the samples</param>
        public void ReadCapturedVoltage(ref double[] data)
        {
            // The whole array length is requested, so a null array throws here, and an empty array
            // asks for zero samples.
            card.PsuManager.ReadCapturedVoltage((UInt32)card.Info.Id, (UInt32)(data.Length), ref data);
        }

        /// <summary>
        /// Reads only count samples into data; count is cast to UInt32 without being checked
        /// against data.Length, so a negative count becomes a very large unsigned value.
        /// </summary>
        public void ReadCapturedVoltage(ref double[] data, int count)
        {
            card.PsuManager.ReadCapturedVoltage((UInt32)card.Info.Id, (UInt32)count, ref data);
        }

        /// <summary>
        /// Reads the buffered output current samples
        /// </summary>
        /// <param name="data">The buffer that receives the samples</param>
        public void ReadCapturedCurrent(ref double[] data)
        {
            // Same contract as ReadCapturedVoltage: the sample count is taken from the length of
            // the array the caller passes in.
            card.PsuManager.ReadCapturedCurrent((UInt32)card.Info.Id, (UInt32)(data.Length), ref data);
        }

        /// <summary>
        /// As with the voltage overload, count is passed through unchecked; keep it no larger than
        /// data.Length.
        /// </summary>
        public void ReadCapturedCurrent(ref double[] data, int count)
        {
            card.PsuManager.ReadCapturedCurrent((UInt32)card.Info.Id, (UInt32)count, ref data);
        }

        /// <summary>
        /// Gets the clock divider for the time base. Used in correlation with the time base.
        /// </summary>
        /// <returns>The clock divider for the time base</returns>
        /// <remarks>Clock frequency is determined by dividing the master oscillator frequency by a divider.</remarks>
        public int GetClockDivider()
        {
            return (int)card.PsuManager.GetClockDivider((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Gets the address of the output sample most recently captured into the buffer 
        /// </summary>
        /// <returns>Address of the most recently captured sample.</returns>
        /// <remarks>This function can be used to create a process for reading captured round robin filling sample memory buffers</remarks>
        public int GetAddressCounter()
        {
            // Pair this with SetAddressCounter to read a round-robin buffer in steps, picking up
            // from the last captured address.
            return (int)card.PsuManager.GetAddressCounter((UInt32)card.Info.Id);
        }

        /// <summary>
        /// Sets the address for the next sample to be read for the card's averager system.
        /// </summary>
        /// <param name="counterAddress">The address of the next sample to read</param>
        /// <remarks>The range of allowed addresses is between 0 to 8191</remarks>
        public void SetAddressCounter(int counterAddress)
        {
            // The address is cast to UInt32 without a range check, so values outside 0 to 8191,
            // including negatives, go straight to the manager.
            card.PsuManager.SetAddressCounter((UInt32)card.Info.Id, (UInt32)counterAddress);
        }

        /// <summary>
        /// Sets the clock divider for the time base. Used in correlation with the time base.
        /// </summary>
        /// <param name="divider">The clock divider for the time base</param>
        /// <remarks>Clock frequency is determined by dividing the master oscillator frequency by a divider.</remarks>
        public void SetClockDivider(int divider)
        {
            // Cast to UInt32 without validation; the resulting clock frequency is the master
            // oscillator frequency divided by this value.
            card.PsuManager.SetClockDivider((UInt32)card.Info.Id, (UInt32)divider);
        }
    }
}
