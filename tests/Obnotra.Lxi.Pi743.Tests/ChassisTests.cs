/*
 * Runs the power-supply library against the lxi-chassis process over TCP. The Chassis fixture
 * starts that process once for the test class, reads its port from the output and counts open
 * connections. Each test builds its own PsuDeviceManager on that port, so the manager takes the
 * network path rather than the local PXI bus.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Obnotra.Lxi.Communication;
using Xunit;

namespace Obnotra.Lxi.Pi743.Tests
{
    /// <summary>
    /// Starts the chassis stand-in on a free loopback port, with two cards, and counts the
    /// connections that it reports.
    /// </summary>
    public sealed class Chassis : IDisposable
    {
        private readonly Process process;
        private readonly ManualResetEvent listening = new ManualResetEvent(false);
        /// <summary>
        /// Connections open at the chassis. The output handler changes it on another thread, so it
        /// is updated with Interlocked and read with Volatile.
        /// </summary>
        private int clients;

        public Chassis()
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lxi-chassis"), "0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Two cards, given as bus:device pairs. The tests expect two cards, the second at bus
            // 4, device 9.
            start.EnvironmentVariables["PI743_CARDS"] = "3:15,4:9";
            this.process = Process.Start(start);
            this.process.OutputDataReceived += (sender, e) =>
            {
                // A null line marks the end of the process output.
                if (e.Data == null)
                {
                    return;
                }

                if (e.Data.StartsWith("listening on 127.0.0.1:", StringComparison.Ordinal))
                {
                    this.Port = int.Parse(e.Data.Substring(e.Data.LastIndexOf(':') + 1));
                    this.listening.Set();
                }

                // Adds 1 for each "connected" line and subtracts 1 for each "disconnected" line;
                // other lines add 0.
                Interlocked.Add(ref this.clients, e.Data == "connected" ? 1 : e.Data == "disconnected" ? -1 : 0);
            };
            this.process.BeginOutputReadLine();
            // Waits up to 10 seconds so Port is known before any test runs. A failing assertion
            // here fails the fixture, and with it every test in the class.
            Assert.True(this.listening.WaitOne(10000), "the chassis stand-in did not start");
        }

        public int Port { get; private set; }

        public bool WaitForNoClient()
        {
            // Polls up to 100 times at 50 ms, about 5 seconds, for the last connection to close.
            for (int i = 0; i < 100 && Volatile.Read(ref this.clients) != 0; i++)
            {
                Thread.Sleep(50);
            }

            return Volatile.Read(ref this.clients) == 0;
        }

        public void Dispose()
        {
            this.process.Kill();
            this.process.Dispose();
        }
    }

    /// <summary>
    /// The card jobs on a chassis, through PsuDeviceManager's Ethernet constructor.
    /// </summary>
    public class ChassisTests : IClassFixture<Chassis>
    {
        private readonly Chassis chassis;

        public ChassisTests(Chassis chassis)
        {
            this.chassis = chassis;
        }

        private PsuDeviceManager Connect()
        {
            // A host name is not a PXI resource, so this constructor connects over TCP, using the
            // fixture's port as the rpc port.
            return new PsuDeviceManager("localhost", DeviceManager.DefaultEchoPort, this.chassis.Port);
        }

        [Fact]
        public void CardsAreListedAndACardOpensClosesAndResets()
        {
            PsuDeviceManager manager = this.Connect();
            Assert.Equal(2, manager.Cards.Count);
            var second = (PsuCardInfo)manager[1].Info;
            Assert.Equal(new object[] { 4, 9, "4009" }, new object[] { second.Bus, second.Device, second.SerialNumber });

            PsuCard card = manager[1];
            card.Open();
            card.Channel.SetOutputVoltage(3);
            // Reset after setting 3 V must bring the set voltage back to 0.
            card.Reset();
            Assert.Equal(0, card.Channel.GetOutputVoltage());
            card.Close();
            // After Close, channel calls throw CardIsNotOpened until the card is opened again.
            Assert.Equal(PsuErrorCode.CardIsNotOpened, Assert.Throws<PsuException>(() => card.Channel.IsStabilized()).Code);
            card.Open(AccessType.AccessExclusive);
            Assert.True(card.Channel.IsStabilized());
            card.Close();
            manager.Disconnect();
        }

        [Fact]
        public void EachReplyShapeGoesThereAndBack()
        {
            PsuDeviceManager manager = this.Connect();
            PsuCard card = manager[0];
            card.Open();
            card.Reset();
            card.Channel.SetOutputAll(7.5, 1, 10, ConnectionStatus.Internal2Wire);
            card.Channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            Assert.Equal(7.5, card.Channel.GetOutputVoltage());

            PsuTriggering trigger = card.Triggering;
            trigger.SetTrigger(TriggerSource.Software, TriggerAction.VoltageUpdateCapture, TriggerLevel.High, TriggerMode.Level);
            trigger.GetTrigger(out TriggerSource source, out TriggerAction action, out TriggerLevel level, out TriggerMode mode);
            Assert.Equal(new object[] { TriggerSource.Software, TriggerAction.VoltageUpdateCapture, TriggerLevel.High, TriggerMode.Level }, new object[] { source, action, level, mode });
            // Each software trigger moves the address counter on by one: 10, then 11, then 12.
            // Setting it back to 10 reads the two captures, 1 V and 2 V.
            trigger.SetAddressCounter(10);
            trigger.SetTriggerVoltage(1);
            trigger.SetSoftwareTrigger();
            trigger.SetTriggerVoltage(2);
            trigger.SetSoftwareTrigger();
            Assert.Equal(12, trigger.GetAddressCounter());
            var captured = new double[2];
            trigger.SetAddressCounter(10);
            trigger.ReadCapturedVoltage(ref captured);
            Assert.Equal(new[] { 1.0, 2.0 }, captured);

            var info = (PsuCardInfo)card.Info;
            var message = new StringBuilder(64);
            Assert.True(info.SelfTest(message));
            Assert.Equal("Passed", message.ToString());
            int[] addresses = new int[2], data = new int[2], expected = new int[2];
            int found = -1;
            info.MemoryErrors(ref addresses, ref data, ref expected, ref found);
            Assert.Equal(0, found);
            card.Close();
            manager.Disconnect();
        }

        [Fact]
        public void DriverErrorComesBackAndDisconnectClosesTheConnection()
        {
            PsuDeviceManager manager = this.Connect();
            PsuCard card = manager[0];
            card.Open();
            // 100 V is rejected, and the driver's error status comes back over the connection as a
            // PsuException with Parameter2.
            var e = Assert.Throws<PsuException>(() => card.Channel.SetOutputVoltage(100));
            Assert.Equal(PsuErrorCode.Parameter2, e.Code);

            manager.Disconnect();
            Assert.Empty(manager.Cards);
            // Disconnect closes the TcpClient, so the chassis reports "disconnected" and the count
            // falls back to 0.
            Assert.True(this.chassis.WaitForNoClient());
        }
    }
}
