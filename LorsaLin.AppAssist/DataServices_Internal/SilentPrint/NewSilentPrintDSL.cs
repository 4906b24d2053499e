/*
 * Silent-printing variant that downloads barcode reports as text for raw printer output and
 * everything else as PDF. The file name and an extra URL flag are chosen from the report name. At
 * print time the downloaded content itself is inspected: text is split into '@'-separated segments
 * for the raw-print operation, while PDF content, or any failure on the raw path, falls back to
 * the shared console print.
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
    public class NewSilentPrintDSL : BaseSilentPrintDSL
    {

        public NewSilentPrintDSL() : base("NewSilentPrint")
        {

        }

        protected override string GetFileName(string url, out string newUrl)
        {

            newUrl = null;
            // Barcode reports get '&IsNewBatch=True' appended to the URL and a .txt name; all
            // others get a .pdf name.
            if (IsTextBarcode(url))
            {
                newUrl = url + "&IsNewBatch=True";
                logger.Log("Create text of " + url, EventLogEntryType.Information);
                return "Text_" + GetRandowFileName() + ".txt";
            }
            logger.Log("Create PDF", EventLogEntryType.Information);
            return "Pdf_" + GetRandowFileName() + ".pdf";
        }

        protected override void PrintItem(string printerName, string filePath, string url)
        {
            try
            {

                // The file is read as text even for PDFs, because the PDF test looks at its start
                // and end markers.
                string patientDataText = File.ReadAllText(filePath);
                if (!IsPdfContent(patientDataText))
                {
                    var printerBarCode = string.Empty;
                    var patientDataArray = patientDataText.Split('@');
                    // With three or more parts, the parts are taken in pairs of text and label.
                    // 'A@1@B@2' prints A with 1 and then B with 2, while in 'A@1@C' the unpaired
                    // trailing C is not printed.
                    if (patientDataArray.Length > 2)
                    {
                        for (int x = 0; x + 1 < patientDataArray.Length; x = x + 2)
                        {
                            printerBarCode = patientDataArray[x + 1];
                            patientDataText = patientDataArray[x];
                            PrintByRawPrint(printerBarCode, patientDataText, printerName);
                        }
                    }
                    else
                    {
                        // With one or two parts, the text before the first '@' is printed and
                        // everything after it is passed as the first argument. Without '@' the
                        // whole text is printed with an empty first argument.
                        int indexofSeperator = patientDataText.IndexOf('@');
                        if (indexofSeperator > -1)
                        {
                            printerBarCode = patientDataText.Substring(indexofSeperator + 1);
                            patientDataText = patientDataText.Remove(indexofSeperator);
                        }
                        PrintByRawPrint(printerBarCode, patientDataText, printerName);
                    }

                }
                else
                {
                    PrintByConsole(printerName, filePath, url, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown from PrintByRawPrint, falls back to the
                // console print of the whole file, even if earlier segments already printed.
                logger.Log("Failed to print in  ..." + printerName + " printer >> Exception : " + ex.ToString(), EventLogEntryType.Information);
                PrintByConsole(printerName, filePath, url, false);
            }
        }

        private bool IsTextBarcode(string url)
        {
            string[] ReportsNames = {
                                    "_Barcode",
                                    "_PatientBarcodeEdit",
                                    "_PatientBarcode",
                                    "_BatchPatientBarcode",
                                   "_RegistrationBarcodeBatch" };

            var rnValue = ReportDSL.GetReportName(url);
            // Case-insensitive substring match against the report name taken from rn=.
            return ReportsNames.Any(x => rnValue.ToLower().Contains(x.ToLower()));
        }
        private void PrintByRawPrint(string patientName, string printedText, string printerName)
        {
            try
            {
                logger.Log("Start print ==>  New barcode for patient " + patientName + " at printer :" + printerName, EventLogEntryType.Information);
                ConsoleServiceDSL.Instance.Run(ServiceConsoleOperation.PrintByRawPrint, new string[] { patientName, printedText, printerName });
                logger.Log("Printed Successfully ==>  New barcode for patient " + patientName + " at printer :" + printerName, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                logger.Log("Failed to print ==> New barcode for patient " + patientName + " at printer :" + printerName + "  " + Environment.NewLine + " " + ex.ToString(), EventLogEntryType.Information);
                // Rethrowing lets PrintItem's catch switch to the console print.
                throw;
            }
        }
        private bool IsPdfContent(string fileContent)
        {
            // Content counts as PDF only when, after trimming, it starts with %PDF- and ends with
            // %EOF; blank content is treated as text.
            return !string.IsNullOrWhiteSpace(fileContent) && fileContent.Trim().StartsWith("%PDF-") && fileContent.Trim().EndsWith("%EOF");
        }
    }
}
