using System;
using System.Windows.Forms;

using Obnotra.Lxi.Pi743;

namespace PowerSupplySFP
{
    /// <summary>
    /// Starts the front panel on the first card of the resource given on the command line: a PXI
    /// resource, a chassis host name, or none for the local PXI bus.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var manager = new PsuDeviceManager(args.Length > 0 ? args[0] : null, true);
            PsuCard card = manager[0];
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
