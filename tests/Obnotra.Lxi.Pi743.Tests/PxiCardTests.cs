/*
 * Drives the card API against one PXI card at bus 3, device 15. It covers discovery and resource
 * lookup, the open/reset/close lifecycle, output setting and measurement, over-current latching,
 * calibration and DAC/ADC access, software triggering with capture memory, raw utility access and
 * warning reporting. Most tests start from OpenCard, so output and trigger state set by one test
 * does not carry into the next. The expected readings imply a 10 ohm load: 5 V draws 0.5 A, and a
 * 0.2 A limit pulls the output down to 2 V.
 */
using System;
using System.Text;
using Obnotra.Lxi.Pi743.LowLevel;
using Xunit;

namespace Obnotra.Lxi.Pi743.Tests
{
    /// <summary>
    /// The card jobs on the local PXI bus, through the native driver stand-in (one card at bus 3,
    /// device 15).
    /// </summary>
    public class PxiCardTests
    {
        /// <summary>
        /// A manager built from a resource string indexes straight to that card, with no Connect
        /// call. Reset returns the output to 0 V, as CardOpensResetsAndCloses shows.
        /// </summary>
        private static PsuCard OpenCard()
        {
            PsuCard card = new PsuDeviceManager("PXI3::15::INSTR")[0];
            card.Reset();
            return card;
        }

        [Fact]
        public void ConnectListsCardsAndAResourceOpensItsCard()
        {
            var manager = new PsuDeviceManager();
            // Connect enumerates the bus. Assert.Single then fails unless exactly one card was
            // found.
            manager.Connect();
            // Info is cast to PsuCardInfo to reach the bus, device and serial fields.
            var info = (PsuCardInfo)Assert.Single(manager.Cards).Info;
            Assert.Equal(3, info.Bus);
            Assert.Equal(15, info.Device);
            Assert.Equal("3015", info.SerialNumber);
            // FindInstrumentsRscs writes into caller-allocated builders passed by ref. The
            // 256-character capacity leaves room for the resource name.
            var resources = new[] { new StringBuilder(256) };
            manager.FindInstrumentsRscs(ref resources);
            Assert.Equal("PXI3::15::INSTR", resources[0].ToString());

            // Building the manager from a resource opens that card, since a channel query succeeds
            // without calling Open.
            Assert.True(new PsuDeviceManager("PXI3::15::INSTR")[0].Channel.IsStabilized());
            // A resource naming a card that is not on the bus fails in the constructor with
            // InvalidResource.
            var e = Assert.Throws<PsuException>(() => new PsuDeviceManager("PXI4::9::INSTR"));
            Assert.Equal(PsuErrorCode.InvalidResource, e.Code);
        }

        [Fact]
        public void CardOpensResetsAndCloses()
        {
            var manager = new PsuDeviceManager();
            manager.Connect();
            PsuCard card = manager[0];
            // A card taken from Connect must be opened before its channel is used.
            card.Open();
            card.Channel.SetOutputVoltage(12);
            card.Reset();
            Assert.Equal(0, card.Channel.GetOutputVoltage());
            card.Close();
            // After Close, channel calls throw CardIsNotOpened instead of returning stale values.
            var e = Assert.Throws<PsuException>(() => card.Channel.GetOutputVoltage());
            Assert.Equal(PsuErrorCode.CardIsNotOpened, e.Code);
        }

        [Fact]
        public void OutputIsSetReadBackAndMeasured()
        {
            PsuChannel channel = OpenCard().Channel;
            // The arguments are voltage, current limit, power and connection, in the same order as
            // GetOutputAll's out parameters.
            channel.SetOutputAll(5, 1, 10, ConnectionStatus.Internal2Wire);
            channel.GetOutputAll(out double voltage, out double limit, out double power, out ConnectionStatus connection);
            Assert.Equal(new object[] { 5.0, 1.0, 10.0, ConnectionStatus.Internal2Wire }, new object[] { voltage, limit, power, connection });
            // The measured voltage stays 0 until the DC converter is enabled, because the setpoint
            // alone drives no output.
            Assert.Equal(0, channel.GetMeasuredOutputVoltage());

            channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            Assert.Equal(PowerSupplyStatus.EnableDCConverter, channel.GetPowerSuppyStatus());
            // With the converter on, 5 V across the load gives 0.5 A, which is under the 1 A
            // limit, so no over-current is reported.
            Assert.Equal(5, channel.GetMeasuredOutputVoltage());
            Assert.Equal(0.5, channel.GetMeasuredOutputCurrent());
            Assert.Equal(OvercurrentStatus.None, channel.GetOverCurrentStatus());
            Assert.True(channel.IsStabilized());
            channel.WaitForStabilized(100);
        }

        [Fact]
        public void CurrentHeldAtItsLimitIsAnOverCurrentUntilCleared()
        {
            PsuChannel channel = OpenCard().Channel;
            channel.SetOutputVoltage(5);
            channel.SetOutputCurrentLimit(0.2);
            channel.SetMaximumPower(20);
            channel.SetOutputConnection(ConnectionStatus.External4Wire);
            channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            Assert.Equal(0.2, channel.GetOutputCurrentLimit());
            Assert.Equal(20, channel.GetMaximumPower());
            Assert.Equal(ConnectionStatus.External4Wire, channel.GetOutputConnection());
            // The 0.2 A limit clamps the current, so the voltage drops to 0.2 × 10 = 2 V. That
            // value is computed in floating point, hence the 9-digit comparison.
            Assert.Equal(0.2, channel.GetMeasuredOutputCurrent());
            Assert.Equal(2, channel.GetMeasuredOutputVoltage(), 9);
            Assert.Equal(OvercurrentStatus.Pending, channel.GetOverCurrentStatus());

            // The limit is raised above the 0.5 A draw first, so the load no longer sits at the
            // limit when the latched status is cleared.
            channel.SetOutputCurrentLimit(1);
            channel.ClearOverCurrentStatus();
            Assert.Equal(OvercurrentStatus.None, channel.GetOverCurrentStatus());
        }

        [Fact]
        public void VoltageOverTheLimitThrowsParameter2()
        {
            // 100 V is rejected as Parameter2, and the message is the generic driver text rather
            // than one naming the voltage.
            var e = Assert.Throws<PsuException>(() => OpenCard().Channel.SetOutputVoltage(100));
            Assert.Equal(PsuErrorCode.Parameter2, e.Code);
            Assert.Equal("Internal driver logic error.", e.Message);
        }

        [Fact]
        public void SelfTestPassesAndMemoryTestFindsNoErrors()
        {
            var info = (PsuCardInfo)OpenCard().Info;
            var message = new StringBuilder(64);
            // SelfTest writes its result text into the supplied builder.
            Assert.True(info.SelfTest(message));
            Assert.Equal("Passed", message.ToString());

            int[] addresses = new int[4], data = new int[4], expected = new int[4], empty = new int[0];
            // found starts at -1 so the assertion proves MemoryErrors overwrote it.
            int found = -1;
            info.MemoryErrors(ref addresses, ref data, ref expected, ref found);
            Assert.Equal(0, found);
            // Arrays of different lengths are rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => info.MemoryErrors(ref addresses, ref empty, ref expected, ref found));
        }

        [Fact]
        public void CalibrationValuesDacsAndAdcReadBack()
        {
            PsuCalibration calibration = OpenCard().Calibration;
            // The arguments are offset, gain, offset code and gain code, the same order the read
            // calls fill.
            calibration.WriteVoltageCalibrationValues(0.5, 1.25, 12, 34);
            calibration.WriteCurrentCalibrationValues(-0.25, 0.75, 56, 78);
            double offset = 0, gain = 0;
            int offsetCode = 0, gainCode = 0;
            calibration.ReadVoltageCalibrationValues(ref offset, ref gain, ref offsetCode, ref gainCode);
            Assert.Equal(new object[] { 0.5, 1.25, 12, 34 }, new object[] { offset, gain, offsetCode, gainCode });
            calibration.ReadCurrentCalibrationValues(ref offset, ref gain, ref offsetCode, ref gainCode);
            Assert.Equal(new object[] { -0.25, 0.75, 56, 78 }, new object[] { offset, gain, offsetCode, gainCode });

            calibration.WriteOutputDac(1000);
            calibration.WriteCurrentDac(2000);
            Assert.Equal(1000, calibration.ReadOutputDac());
            Assert.Equal(2000, calibration.ReadCurrentDac());
            // ADC inputs 1 and 3 read back the output and current DAC codes written just above.
            Assert.Equal(1000, calibration.ReadAdc(1, 4));
            Assert.Equal(2000, calibration.ReadAdc(3, 4));
        }

        [Fact]
        public void SoftwareTriggerUpdatesAndCapturesFromTheStartAddress()
        {
            PsuCard card = OpenCard();
            card.Channel.SetOutputAll(1, 1, 10, ConnectionStatus.Internal2Wire);
            card.Channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            PsuTriggering trigger = card.Triggering;
            // In VoltageUpdateCapture mode, each software trigger applies the trigger voltage to
            // the output and stores it in capture memory at the address counter.
            trigger.SetTrigger(TriggerSource.Software, TriggerAction.VoltageUpdateCapture, TriggerLevel.High, TriggerMode.Level);
            trigger.GetTrigger(out TriggerSource source, out TriggerAction action, out TriggerLevel level, out TriggerMode mode);
            Assert.Equal(new object[] { TriggerSource.Software, TriggerAction.VoltageUpdateCapture, TriggerLevel.High, TriggerMode.Level }, new object[] { source, action, level, mode });
            trigger.SetClockDivider(4);
            Assert.Equal(4, trigger.GetClockDivider());
            trigger.SetTriggerCurrentLimit(0.5);
            Assert.Equal(0.5, trigger.GetTriggerCurrentLimit());

            // Each trigger advances the counter by one, so three triggers move it from 100 to 103.
            trigger.SetAddressCounter(100);
            foreach (double voltage in new[] { 2.0, 3.0, 4.0 })
            {
                trigger.SetTriggerVoltage(voltage);
                trigger.SetSoftwareTrigger();
            }

            // The last trigger voltage, 4 V, is both the trigger setting and the output voltage.
            Assert.Equal(4, trigger.GetTriggerVoltage());
            Assert.Equal(4, card.Channel.GetOutputVoltage());
            Assert.Equal(103, trigger.GetAddressCounter());
            // The software trigger status stays set until it is cleared explicitly.
            Assert.True(trigger.GetSoftwareTriggerStatus());
            trigger.ClearSoftwareTrigger();
            Assert.False(trigger.GetSoftwareTriggerStatus());

            var captured = new double[3];
            // The counter is moved back to 100 so that ReadCapturedVoltage reads captured.Length
            // values from where capture began, returning 2, 3 and 4 in order.
            trigger.SetAddressCounter(100);
            trigger.ReadCapturedVoltage(ref captured);
            Assert.Equal(new[] { 2.0, 3.0, 4.0 }, captured);
        }

        [Fact]
        public void UtilsReachIdRegisterEepromDacsAndMemory()
        {
            PsuCard card = OpenCard();
            var utils = new PsuUtils(card);
            // The original ID is saved and written back afterwards so other tests still see it.
            uint id = utils.ReadId();
            utils.WriteId(4242);
            Assert.Equal(4242u, utils.ReadId());
            utils.WriteId(id);
            utils.WriteRegister(3, 0xABCD);
            Assert.Equal(0xABCDu, utils.ReadRegister(3));
            utils.WriteEeprom(10, 77);
            Assert.Equal(77u, utils.ReadEeprom(10));
            utils.WriteOutputDac(5);
            utils.WriteCurrentDac(6);
            Assert.Equal(new[] { 5u, 6u }, new[] { utils.ReadOutputDac(), utils.ReadCurrentDac() });
            // WriteMemory has no read-back and is checked only for not throwing.
            utils.WriteMemory(new uint[] { 1, 2, 3 });

            Assert.Throws<ArgumentNullException>(() => new PsuUtils(null));
        }

        [Fact]
        public void WarningRaisesCheckWarningAndThrowsOnlyWhenAsked()
        {
            var manager = new PsuDeviceManager();
            WarningEventArgs warning = null;
            manager.CheckWarning += (sender, e) => warning = e;
            // A warning code raises CheckWarning instead of throwing. The optional card handle,
            // here 2, is passed through as CardHandle.
            PsuException.TestReturnCode((int)PsuErrorCode.SelfTestNotSupported, manager, 2u);
            Assert.Equal(2, warning.CardHandle);
            Assert.Equal((int)PsuErrorCode.SelfTestNotSupported, warning.Code);
            Assert.Equal("Card hardware does not support function you've attempted to use.", warning.Text);

            // Both handlers run, so the first still captures the event args while the second asks
            // for an exception.
            manager.CheckWarning += (sender, e) => e.WarningAsException = true;
            var thrown = Assert.Throws<PsuException>(() => PsuException.TestReturnCode((int)PsuErrorCode.EepromCheck, manager));
            Assert.Equal(PsuErrorCode.EepromCheck, thrown.Code);
            // The captured args now belong to the second call, which passed no handle, so
            // CardHandle is null.
            Assert.Null(warning.CardHandle);
        }
    }
}
