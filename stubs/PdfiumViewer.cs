// Stand-in for the PdfiumViewer package (a PDF renderer, not served here): only what PrintingByPackageDSL calls.
// Load refuses a file that isn't a PDF; the PrintDocument prints one (blank) page for each page object of the PDF, named after the file.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private readonly string fileName;
        private readonly int pageCount;

        private PdfDocument(string fileName, int pageCount)
        {
            this.fileName = fileName;
            this.pageCount = pageCount;
        }

        public static PdfDocument Load(string path)
        {
            var content = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            if (!content.StartsWith("%PDF-"))
                throw new InvalidDataException($"'{path}' is not a PDF file");
            return new PdfDocument(Path.GetFileName(path), Math.Max(1, Regex.Matches(content, @"/Type\s*/Page(?![a-zA-Z])").Count));
        }

        public PrintDocument CreatePrintDocument()
        {
            var printDocument = new PrintDocument { DocumentName = fileName };
            int printedPages = 0;
            // Pages print blank here, while PdfiumViewer renders each page's content.
            printDocument.PrintPage += (sender, args) => args.HasMorePages = ++printedPages < pageCount;
            return printDocument;
        }

        public void Dispose()
        {
        }
    }
}
