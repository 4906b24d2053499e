/*
 * Prints a PDF file to a named printer through PdfiumViewer: one copy, zero margins and an
 * optional paper size chosen by name. The input checks run first and throw
 * InvalidOperationException. The PDF is then loaded, turned into a PrintDocument carrying these
 * settings, and printed before the method returns.
 */
using LorsaLin.AppAssistShared;
using PdfiumViewer;
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class PrintingByPackageDSL : BaseDSL
    {
        internal PrintingByPackageDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
        }

        internal void Print(string pdfFilePath, string printerName, string paperName = null)
        {
            if (string.IsNullOrWhiteSpace(pdfFilePath) || !File.Exists(pdfFilePath))
            {
                throw new InvalidOperationException($"Error: Pdf file {pdfFilePath} is not exist {Environment.NewLine}");
            }

            if (string.IsNullOrWhiteSpace(printerName))
            {
                throw new InvalidOperationException($"Error: Printer name {printerName} is empty {Environment.NewLine}");
            }

            helper_Logger.Log($"Will print ==> '{pdfFilePath}', at '{printerName}'", EventLogEntryType.Information);

            PrinterSettings printersettings = new PrinterSettings
            {
                PrinterName = printerName,
                Copies = 1
            };
            // Page settings start from the chosen printer's defaults, so anything not set here
            // follows that printer, including the paper size when no name matches.
            PageSettings pgsettings = new PageSettings(printersettings);
            pgsettings.Margins = new Margins(0, 0, 0, 0);
            if (!string.IsNullOrWhiteSpace(paperName))
            {
                foreach (PaperSize paperSize in printersettings.PaperSizes)
                {
                    // Names are compared ignoring case and the first match wins, so for paperName
                    // "a4" a printer size named "A4" is used.
                    if (paperSize.PaperName.ToLower() == paperName.ToLower())
                    {
                        pgsettings.PaperSize = paperSize;
                        break;
                    }
                }
            }
            using (PdfDocument pdfDoc = PdfDocument.Load(pdfFilePath))
            {
                using (PrintDocument printDoc = pdfDoc.CreatePrintDocument())
                {
                    printDoc.PrintPage += (sender, args) =>
                    {
                    };
                    printDoc.PrinterSettings = printersettings;
                    printDoc.DefaultPageSettings = pgsettings;
                    // StandardPrintController sends the pages to the spooler without showing a
                    // progress dialog.
                    printDoc.PrintController = new StandardPrintController();
                    printDoc.Print();
                }
            }

            helper_Logger.Log($"Done print ==> '{pdfFilePath}', at '{printerName}'", EventLogEntryType.Information);
        }
    }
}
