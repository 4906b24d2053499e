/*
 * Lists the names of the printers installed on this machine, in the order the system enumerates
 * them.
 */
using LorsaLin.AppAssistShared;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class PrinterDSL : BaseDSL
    {
        internal PrinterDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
        }

        internal List<string> GetPrinterList()
        {
            var printers = new List<string>();
            // With no printers installed, the list comes back empty, not null.
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                printers.Add(printer);
            }
            return printers;
        }
    }
}
