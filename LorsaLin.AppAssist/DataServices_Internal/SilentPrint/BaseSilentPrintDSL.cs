/*
 * Common flow for silently printing a report URL, with subclasses choosing the local file name and
 * how each copy is printed. Print downloads the report once into a temp folder and fetches the
 * installed printers. It matches each comma-separated requested name against them, skips unknown
 * and repeated printers, and calls PrintItem once per copy. PrintByConsole is the shared print
 * step: it sends the job to the console service, either as a PDF reader command line or as a plain
 * print operation.
 */
using LorsaLin.AppAssist.Enums;
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LorsaLin.AppAssist
{
    public abstract class BaseSilentPrintDSL : BaseDSL
    {
        protected abstract string GetFileName(string url, out string newUrl);
        protected abstract void PrintItem(string printerName, string filePath, string url);
        public BaseSilentPrintDSL(string silentPrintType) : base(silentPrintType)
        {

        }
        /// <summary>
        /// Blank printers or a blank URL are logged and return without error; any other exception
        /// is logged and rethrown to the caller.
        /// </summary>
        internal void Print(string url, string printerNames, string numberOfCopies)
        {
            GetLogger().Log("Start :: NT App Assist Printing ... " + Environment.NewLine + " ******************************************** " + Environment.NewLine + " [" + url + "], at printers: [" + printerNames + "], copies #: [" + numberOfCopies + "]", EventLogEntryType.Information);

            try
            {
                if (string.IsNullOrWhiteSpace(printerNames))
                {
                    logger.Log("Printers name is not present", System.Diagnostics.EventLogEntryType.Information);
                    return;
                }
                if (string.IsNullOrWhiteSpace(url))
                {
                    logger.Log("Report URL is not present", System.Diagnostics.EventLogEntryType.Information);
                    return;
                }

                string newUrl = null;
                // A non-blank newUrl replaces what is downloaded and passed to PrintItem; a blank
                // one keeps the original URL.
                string fileName = GetFileName(url, out newUrl);
                if (!string.IsNullOrWhiteSpace(newUrl))
                    url = newUrl;

                // Every job downloads into this one folder on drive C, under the subclass-chosen
                // file name.
                string tempFolderPath = Helper_Directory.Create(@"c:\PrintTemp\", true);
                ReportDSL.DownloadSingleFile(url, Path.Combine(tempFolderPath, fileName), logger);

                List<string> installedPrinterList = PrinterDSL.GetPrinterList();

                // Requested names are split on commas without trimming; ValidatePrinterName trims
                // when comparing.
                var printers = printerNames.Split(',');
                // A missing, unparsable or zero count becomes 1: "3" prints three copies and "abc"
                // prints one. A negative value parses and the copy loop then runs zero times.
                int.TryParse(numberOfCopies, out int number);
                if (number == 0)
                    number = 1;

                List<string> installedPrinters = new List<string>();
                foreach (var printer in printers)
                {
                    string printerName = PrinterDSL.ValidatePrinterName(printer, installedPrinterList);

                    if (string.IsNullOrWhiteSpace(printerName))
                    {
                        logger.Log("Printing ignored ==> Printer '" + printer + "' is not installed on this machine", EventLogEntryType.Information);
                        continue;
                    }

                    // Duplicates are found by the resolved installed name, case-insensitively, so
                    // two requested names that resolve to the same printer print only once.
                    if (installedPrinters.Any(x => x.ToLower().Trim() == printerName.ToLower().Trim()))
                    {
                        logger.Log("Printer '" + printer + "' is duplicated", EventLogEntryType.Information);
                        continue;
                    }

                    installedPrinters.Add(printerName);

                    for (int i = 0; i < number; i++)
                    {
                        logger.Log($"Start print at printer '{printerName}' ==>  Copy # {i + 1}", EventLogEntryType.Information);
                        // The same downloaded file is sent once per copy.
                        PrintItem(printerName, Path.Combine(tempFolderPath, fileName), url);
                    }
                }


            }
            catch (Exception ex)
            {
                logger.Log(ex);
                throw;
            }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so one failed print does not stop the remaining
        /// copies or printers.
        /// </summary>
        protected void PrintByConsole(string printer, string fullfilePath, string reportUrl, bool isByPdfApplication)
        {
            try
            {
                logger.Log("Start print ==>  " + fullfilePath + ", at printer: " + printer, EventLogEntryType.Information);
                // The report name comes from the URL's rn= parameter, and the prefix list below
                // decides whether the PDF reader is used.
                string reportName = ReportDSL.GetReportName(reportUrl);
                if (IsPrintByPdfApplication(reportName))
                {
                    string pdfApplicationPath = PdfApplicationDSL.GetPdfApplicationPath();
                    logger.Log("Will use application: " + pdfApplicationPath + " to print", EventLogEntryType.Information);
                    // The console receives two arguments: the reader path, and a command line of
                    // /t followed by the quoted file path and the quoted printer name.
                    ConsoleServiceDSL.Instance.Run(ServiceConsoleOperation.PrintByPdfApplication, new string[] { pdfApplicationPath, "/t \"" + fullfilePath + "\" \"" + printer + "\"" });
                }
                else
                {
                    ConsoleServiceDSL.Instance.Run(ServiceConsoleOperation.Print, new string[] { fullfilePath, printer });
                }
                logger.Log("Printed Successfully ==>  " + fullfilePath + ", at printer: " + printer, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                logger.Log("Failed to print ==>  " + fullfilePath + ", at printer: " + printer + "  " + Environment.NewLine + " " + ex.ToString(), EventLogEntryType.Information);
            }
        }

        private bool IsPrintByPdfApplication(string reportName)
        {
            // Case-insensitive prefix test after trimming. The last and shortest entry matches any
            // report name that begins with it, so every such name goes to the PDF reader.
            return new string[] { "Selrelia_CashierReceipt", "Selrelia_CBC", "Selrelia_NewReceiptReport", "Selrelia_PreviousResult", "Selrelia_ProteinElectrophoresis", "Selrelia_ReportingPatientHeader", "Selrelia_ResultClinicalGroup", "Selrelia_ResultFormattedText", "Selrelia_ResultSubServices", "Selrelia_" }.Any(x => reportName.Trim().ToLower().StartsWith(x.Trim().ToLower()));
        }
        protected string GetRandowFileName()
        {
            // Tick count plus a GUID keeps generated file names distinct between calls.
            return DateTime.Now.Ticks.ToString() + "_" + Guid.NewGuid().ToString("N");
        }
    }
}
