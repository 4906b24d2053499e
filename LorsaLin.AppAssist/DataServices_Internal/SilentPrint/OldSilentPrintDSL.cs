/*
 * Silent-printing variant that always treats the report as a PDF and prints each copy through the
 * shared console print.
 */
using System;

namespace LorsaLin.AppAssist
{
    public class OldSilentPrintDSL : BaseSilentPrintDSL
    {
        public OldSilentPrintDSL() : base("OldSilentPrint")
        {
        }
        protected override string GetFileName(string url, out string newUrl)
        {
            newUrl = null;
            // Keeps the URL's last path segment as the file name when it ends in .pdf
            // (case-insensitive); otherwise a random .pdf name is generated.
            var fileName = System.IO.Path.GetFileName(url);
            if (!fileName.ToLower().EndsWith(".pdf"))
                fileName = "Pdf_" + GetRandowFileName() + ".pdf";
            return fileName;
        }

        protected override void PrintItem(string printerName, string filePath, string url)
        {
            PrintByConsole(printerName, filePath, url, true);
        }
    }
}
