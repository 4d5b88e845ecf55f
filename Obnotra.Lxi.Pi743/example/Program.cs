using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obnotra.Lxi.Pi743.Example
{
    /// <summary>
    /// Opens the card that the PXI resource given on the command line names, or the first card of a
    /// chassis host name or, with none, of the local PXI bus; sets its output and captures voltages
    /// with a software trigger.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string resource = args.Length > 0 ? args[0] : null;
            var manager = new PsuDeviceManager(resource, true);
            // A PXI resource names the card's bus and device; the manager has already opened that card.
            Match pxi = Regex.Match(resource ?? string.Empty, @"^PXI(\d+)::(\d+)::INSTR$", RegexOptions.IgnoreCase);
            PsuCard card = pxi.Success
                ? manager.Cards.Cast<PsuCard>().First(c => ((PsuCardInfo)c.Info).Bus == int.Parse(pxi.Groups[1].Value) && ((PsuCardInfo)c.Info).Device == int.Parse(pxi.Groups[2].Value))
                : manager[0];
            card.Open();
            var info = (PsuCardInfo)card.Info;
            Console.WriteLine("Card: bus {0}, device {1}, serial number {2}", info.Bus, info.Device, info.SerialNumber);

            card.Channel.SetOutputAll(5.0, 1.0, 10.0, ConnectionStatus.Internal2Wire);
            card.Channel.SetPowerSupplyStatus(PowerSupplyStatus.EnableDCConverter);
            Console.WriteLine("Output set: 5 V, 1 A limit, 10 W, Internal2Wire, converter enabled");
            Console.WriteLine("Measured: {0:0.000} V, {1:0.000} A", card.Channel.GetMeasuredOutputVoltage(), card.Channel.GetMeasuredOutputCurrent());

            PsuTriggering trigger = card.Triggering;
            trigger.SetTrigger(TriggerSource.Software, TriggerAction.VoltageUpdateCapture, TriggerLevel.High, TriggerMode.Edge);
            int start = trigger.GetAddressCounter();
            double[] triggerVoltages = { 2.5, 5.0, 7.5 };
            foreach (double voltage in triggerVoltages)
            {
                trigger.SetTriggerVoltage(voltage);
                trigger.SetSoftwareTrigger();
            }

            var captured = new double[triggerVoltages.Length];
            trigger.SetAddressCounter(start);
            trigger.ReadCapturedVoltage(ref captured);
            Console.WriteLine("Triggered at: {0}", string.Join(", ", triggerVoltages.Select(v => v.ToString("0.000 V"))));
            Console.WriteLine("Captured from address {0}: {1}", start, string.Join(", ", captured.Select(v => v.ToString("0.000 V"))));

            card.Close();
            manager.Disconnect();
        }
    }
}
