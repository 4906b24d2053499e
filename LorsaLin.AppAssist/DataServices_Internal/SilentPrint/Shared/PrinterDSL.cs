/*
 * Reads the installed printer list through the console service and maps a requested printer name
 * onto one of its entries.
 */
using LorsaLin.AppAssist.Enums;
using System.Collections.Generic;
using System.Linq;

namespace LorsaLin.AppAssist
{
    internal class PrinterDSL
    {
        internal static List<string> GetPrinterList()
        {
            return ConsoleServiceDSL.Instance.Get(ServiceConsoleOperation.GetPrinterList);
        }

        /// <summary>
        /// Names are compared case-insensitively after trimming, either as a whole or, for entries
        /// starting with two backslashes, by the last backslash-separated part: 'Lab' matches both
        /// 'lab' and '\\host\Lab'. When several entries match, an exact whole-name match wins;
        /// otherwise the first match in list order is used. An empty list or no match gives null.
        /// </summary>
        internal static string ValidatePrinterName(string printerName, List<string> installedPrinterList)
        {
            if (installedPrinterList == null || installedPrinterList.Count == 0)
                return null;

            List<string> printerPriority = new List<string>();
            foreach (var printer in installedPrinterList)
                if (printer.ToLower().Trim() == printerName.ToLower().Trim())
                    printerPriority.Add(printer);
                else if (printer.StartsWith(@"\\"))
                {
                    var printerPaths = printer.Split(new string[] { @"\" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (printerPaths[printerPaths.Length - 1].ToLower().Trim() == printerName.ToLower().Trim())
                        printerPriority.Add(printer);
                }
            if (printerPriority.Count > 1)
            {
                var exactPrinterName = printerPriority.FirstOrDefault(x => x.ToLower().Trim() == printerName.ToLower().Trim());
                if (exactPrinterName != null)
                    return exactPrinterName;
            }
            return printerPriority.FirstOrDefault();
        }
    }
}
