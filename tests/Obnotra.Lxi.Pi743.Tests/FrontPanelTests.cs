/*
 * Drives the front panel's captured-data dialog on a card of the local PXI bus, and checks the XML
 * that its settings and simulation files use. The first test captures samples with software
 * triggers, then reads them back through the dialog's buttons and list views. The second test
 * round-trips a State through XmlSerializer and checks its element names and values.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using PowerSupplySFP;
using Xunit;

namespace Obnotra.Lxi.Pi743.Tests
{
    /// <summary>
    /// The front panel's captured-data dialog, over a card of the driver stand-in, and its file
    /// formats.
    /// </summary>
    public class FrontPanelTests
    {
        [Fact]
        public void CapturedDataListsTheSamplesFromTheStartAddress()
        {
            // A PXI resource keeps the manager on the local PXI bus, with no TCP connection.
            PsuCard card = new PsuDeviceManager("PXI3::15::INSTR")[0];
            card.Reset();
            card.Channel.SetOutputAll(5, 1, 10, ConnectionStatus.Internal2Wire);
            card.Channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            PsuTriggering trigger = card.Triggering;
            // Voltage capture from address 20: the first trigger stores 5 V at 20, and the second
            // stores 2.5 V at 21 after the output changes.
            trigger.SetTrigger(TriggerSource.Software, TriggerAction.VoltageCapture, TriggerLevel.High, TriggerMode.Edge);
            trigger.SetAddressCounter(20);
            trigger.SetSoftwareTrigger();
            card.Channel.SetOutputVoltage(2.5);
            trigger.SetSoftwareTrigger();
            // Current capture restarts at 20, so one trigger stores 0.25 A there and address 21
            // reads 0 A.
            trigger.SetTrigger(TriggerSource.Software, TriggerAction.CurrentCapture, TriggerLevel.High, TriggerMode.Edge);
            trigger.SetAddressCounter(20);
            trigger.SetSoftwareTrigger();

            using (var form = new CapturedData(trigger, 0))
            {
                // Show makes the controls visible, which PerformClick needs before it raises a
                // click.
                form.Show();
                // Also searches nested controls. Single fails the test if the name is missing or
                // repeated.
                Control Find(string name) => form.Controls.Find(name, true).Single();
                ((NumericUpDown)Find("nudStart")).Value = 20;
                ((NumericUpDown)Find("nudCount")).Value = 2;
                ((Button)Find("btnVoltage")).PerformClick();
                ((Button)Find("btnCurrent")).PerformClick();

                // Each row becomes its subitem texts: the address, then the formatted value.
                string[][] Rows(string name) => ((ListView)Find(name)).Items.Cast<ListViewItem>()
                    .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray();
                // Voltages print with two integer digits, so 5 V shows as 05.000 V; currents print
                // with one.
                Assert.Equal(new[] { new[] { "20", "05.000 V" }, new[] { "21", "02.500 V" } }, Rows("listViewVoltage"));
                Assert.Equal(new[] { new[] { "20", "0.250 A" }, new[] { "21", "0.000 A" } }, Rows("listViewCurrent"));
            }
        }

        [Fact]
        public void StateKeepsItsValuesUnderTheFileElementNames()
        {
            var state = new State
            {
                CardType = "40-936-103",
                Channel = new ChannelSettings
                {
                    OutputVoltage = 5, CurrentLimit = 1, PowerLimit = 10, Connection = 1, OutputPower = true,
                    Trigger = new Trigger { Source = 2, Action = 4, Mode = 1, Level = 1, Voltage = 2.5, Current = 0.5, CaptureAddress = 20, ClockDivider = 4, SWTriggerEnabled = true },
                },
            };
            var serializer = new XmlSerializer(typeof(State));
            var file = new StringWriter();
            serializer.Serialize(file, state);

            XNamespace ns = "www.obnotraswitch.com/state/power-supply-sfp";
            // Element names differ from property names: OutputVoltage is written as
            // currentVoltage.
            XElement channel = XDocument.Parse(file.ToString()).Root.Element(ns + "channel");
            Assert.Equal("5", channel.Element(ns + "currentVoltage").Value);
            Assert.Equal("20", channel.Element(ns + "trigger").Element(ns + "captureAddress").Value);
            // Reading the file back must give every value written, including those of the nested
            // trigger.
            var read = (State)serializer.Deserialize(new StringReader(file.ToString()));
            Assert.Equal("40-936-103", read.CardType);
            Assert.Equal(new object[] { 5.0, 1.0, 10.0, 1, true }, new object[] { read.Channel.OutputVoltage, read.Channel.CurrentLimit, read.Channel.PowerLimit, read.Channel.Connection, read.Channel.OutputPower });
            Trigger trigger = read.Channel.Trigger;
            Assert.Equal(new object[] { 2, 4, 1, 1, 2.5, 0.5, 20, 4, true }, new object[] { trigger.Source, trigger.Action, trigger.Mode, trigger.Level, trigger.Voltage, trigger.Current, trigger.CaptureAddress, trigger.ClockDivider, trigger.SWTriggerEnabled });

            // The simulation file has its own root and namespace. An empty channel element must
            // still yield a ChannelInformation.
            var simulation = (SimulationXML)new XmlSerializer(typeof(SimulationXML)).Deserialize(
                new StringReader("<data xmlns=\"www.obnotraswitch.com/soft-front-panel/powerSupply\"><channel /></data>"));
            Assert.NotNull(simulation.ChannelInformation);
        }
    }
}
