using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Obnotra.Lxi.Pi743;

namespace PowerSupplySFP
{
    /// <summary>
    /// Starts the front panel on the card that the PXI resource given on the command line names, or
    /// on the first card of a chassis host name or, with none, of the local PXI bus.
    /// </summary>
    internal static class Program
    {
        [STAThread]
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
            try
            {
                Application.Run(new CapturedData(card.Triggering, 0));
            }
            finally
            {
                card.Close();
            }
        }
    }
}
