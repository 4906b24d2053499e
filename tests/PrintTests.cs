/*
 * Drives the Print and PrintList web operations through ServiceFixture.Call and checks three
 * things: the JSON answer, the requests the service sent to the local file server, and the jobs
 * that reached each printer's folder. The constructor serves the two-page fixture PDF as
 * /Report.aspx before every test. PrintItem builds a request body whose report name travels in the
 * rn query parameter. Silent print type 1 prints PDFs, type 2 sends barcode reports raw and prints
 * other reports as PDF, and type 0 is refused.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LorsaLin.AppAssist.Tests
{
    [Collection("service")]
    public class PrintTests
    {
        private readonly ServiceFixture service;

        public PrintTests(ServiceFixture service)
        {
            this.service = service;
            // Files is keyed by path without the query, so every rn value gets this PDF.
            service.Files["/Report.aspx"] = ServiceFixture.Pdf;
        }

        private static object PrintItem(string reportName, string printerNames, int silentPrintType, string numberOfCopies = "1")
        {
            return new { Url = ServiceFixture.FileUrl + "Report.aspx?rn=" + reportName, PrinterNames = printerNames, NumberOfCopies = numberOfCopies, SilentPrintType = silentPrintType };
        }

        [Fact]
        public void Print_Type1_PrintsEachInstalledPrinterOnceForEachCopy()
        {
            var before = ServiceFixture.Jobs("LabPrinter");

            // NoSuchPrinter is skipped, and labprinter matches LabPrinter, so the installed
            // printer is named twice. With 2 copies exactly 2 jobs must appear, which shows a
            // printer named twice still prints once per copy.
            var response = service.Call("Print", PrintItem("LabResult", "LabPrinter,NoSuchPrinter,labprinter", 1, "2"));

            Assert.True((bool)response["returnStatus"]);
            var jobs = ServiceFixture.NewJobs("LabPrinter", before, 2);
            Assert.Equal(2, jobs.Count);
            Assert.All(jobs, x => Assert.Contains("%%Pages: 2", x));
        }

        [Theory]
        [InlineData("Selrelia_CBC", true)]
        [InlineData("selrelia_AnyReport", true)]
        [InlineData("Lab_Selrelia_CBC", false)]
        public void Print_Type1_SelreliaReportsGoThroughThePdfReader(string reportName, bool isByPdfReader)
        {
            var before = ServiceFixture.Jobs("LabPrinter");

            // Selrelia_CBC and selrelia_AnyReport, in either case, go to the PDF reader and reach
            // the printer as the PDF itself. Lab_Selrelia_CBC, where the word is not at the start,
            // goes through the package and arrives as PostScript.
            service.Call("Print", PrintItem(reportName, "LabPrinter", 1));

            var job = Assert.Single(ServiceFixture.NewJobs("LabPrinter", before, 1));
            Assert.Equal(isByPdfReader, job == ServiceFixture.Pdf);
            Assert.Equal(!isByPdfReader, job.StartsWith("%!PS"));
        }

        [Theory]
        [InlineData("^XA^FD1001^XZ@Patient 1", new[] { "^XA^FD1001^XZ" })]
        [InlineData("^XA^FD1001^XZ@Patient 1@^XA^FD1002^XZ@Patient 2", new[] { "^XA^FD1001^XZ", "^XA^FD1002^XZ" })]
        public void Print_Type2_SendsEachBarcodeRawToThePrinter(string barcodeText, string[] expectedJobs)
        {
            // The barcode report answers raw-text and name pairs joined by '@'. Each raw text
            // becomes one job, so the second case, with four parts, yields two jobs.
            service.Files["/Barcode.aspx"] = barcodeText;
            var before = ServiceFixture.Jobs("BarcodePrinter");

            var response = service.Call("Print", new { Url = ServiceFixture.FileUrl + "Barcode.aspx?rn=Lab_PatientBarcode", PrinterNames = "BarcodePrinter", NumberOfCopies = "1", SilentPrintType = 2 });

            Assert.True((bool)response["returnStatus"]);
            // The service must add IsNewBatch=True to the barcode URL before fetching it.
            Assert.Contains("/Barcode.aspx?rn=Lab_PatientBarcode&IsNewBatch=True", service.Requests);
            // Both sides are sorted, so the contents match whatever order the jobs arrive in.
            Assert.Equal(expectedJobs.OrderBy(x => x), ServiceFixture.NewJobs("BarcodePrinter", before, expectedJobs.Length).OrderBy(x => x));
        }

        [Fact]
        public void Print_Type2_PrintsOtherReportsAsPdf()
        {
            var before = ServiceFixture.Jobs("LabPrinter");

            // With type 2, a report that is not a barcode still prints through the PDF package.
            service.Call("Print", PrintItem("LabResult", "LabPrinter", 2));

            Assert.Contains("%%Pages: 2", Assert.Single(ServiceFixture.NewJobs("LabPrinter", before, 1)));
        }

        [Fact]
        public void PrintList_PrintsEachItem()
        {
            service.Files["/Barcode.aspx"] = "^XA^FD2001^XZ@Patient 3";
            var before = (Lab: ServiceFixture.Jobs("LabPrinter"), Barcode: ServiceFixture.Jobs("BarcodePrinter"));

            // One call mixes a type 1 PDF item with a type 2 barcode item, and each must reach its
            // own printer.
            var response = service.Call("PrintList", new[] { PrintItem("LabResult", "LabPrinter", 1),
                new { Url = ServiceFixture.FileUrl + "Barcode.aspx?rn=Lab_Barcode", PrinterNames = "BarcodePrinter", NumberOfCopies = "1", SilentPrintType = 2 } });

            Assert.True((bool)response["returnStatus"]);
            Assert.Single(ServiceFixture.NewJobs("LabPrinter", before.Lab, 1));
            Assert.Equal("^XA^FD2001^XZ", Assert.Single(ServiceFixture.NewJobs("BarcodePrinter", before.Barcode, 1)));
        }

        [Fact]
        public void PrintList_RefusesAnEmptyListAndDisabledSilentPrint()
        {
            var emptyList = service.Call("PrintList", new object[0]);
            var disabled = service.Call("Print", PrintItem("LabResult", "LabPrinter", 0));

            Assert.False((bool)emptyList["returnStatus"]);
            // returnMessage is an array whose first entry gives the reason for the refusal.
            Assert.Equal("Print item list is invalid", (string)emptyList["returnMessage"][0]);
            Assert.False((bool)disabled["returnStatus"]);
            Assert.Equal("Slient print is disabled", (string)disabled["returnMessage"][0]);
        }
    }
}
