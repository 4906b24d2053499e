/*
 * Runs the console program directly: each test writes an argument file through
 * ServiceFixture.RunConsole and checks the text of its return or error file, along with the log,
 * registry and printer effects. The tests share the started service through the "service"
 * collection and run one at a time, so job lists taken before a call belong to that test alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace LorsaLin.AppAssist.Tests
{
    [Collection("service")]
    public class ConsoleTests
    {
        private readonly ServiceFixture service;

        public ConsoleTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void DownloadFile_FetchesTheFile()
        {
            service.Files["/label.txt"] = "label";
            var path = Path.GetTempFileName();

            // An empty answer means the console wrote an empty _return file or none at all,
            // because RunConsole gives "" in both cases.
            Assert.Equal("", ServiceFixture.RunConsole("DownloadFile", ServiceFixture.FileUrl + "label.txt", path));
            Assert.Equal("label", File.ReadAllText(path));
        }

        [Fact]
        public void FailedOperation_IsAnsweredInTheErrorFile()
        {
            // The fixture's file server answers 404 for any path missing from Files, and the error
            // text must carry that status.
            var answer = ServiceFixture.RunConsole("DownloadFile", ServiceFixture.FileUrl + "missing.pdf", Path.GetTempFileName());

            Assert.StartsWith("_error: ", answer);
            Assert.Contains("404", answer);

            // A report handler that never answers: every try times out, and that is a failure too
            var silentServer = new TcpListener(IPAddress.Loopback, 0);
            // The listener is started but never accepts, so the connection opens and no reply ever
            // comes; port 0 lets the system pick a free port.
            silentServer.Start();
            try
            {
                var url = $"http://127.0.0.1:{((IPEndPoint)silentServer.LocalEndpoint).Port}/PrintingHandler.ashx";
                Assert.StartsWith("_error: ", ServiceFixture.RunConsole("DownloadFile", url, Path.GetTempFileName() + ".pdf"));
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                silentServer.Stop();
            }
        }

        [Fact]
        public void GetIpAddress_AnswersAnIPv4Address()
        {
            // The answer must parse as an address, and the next line requires IPv4 rather than
            // IPv6.
            Assert.True(IPAddress.TryParse(ServiceFixture.RunConsole("GetIpAddress"), out IPAddress address));
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, address.AddressFamily);
        }

        [Fact]
        public void Logger_WritesUnderBaseLogDirectoryPath()
        {
            ServiceFixture.RunConsole("GetIpAddress");

            // The log path is ProgramFolder/Logs/<day>/AppAssistServiceConsole/<operation>/<day
            // hour>.log, with one file per operation for each hour.
            var logFile = Path.Combine(ServiceFixture.ProgramFolder, "Logs", DateTime.Now.ToString("yyyy-MM-dd"), "AppAssistServiceConsole", "GetIpAddress",
                DateTime.Now.ToString("yyyy-MM-dd HH") + ".log");
            Assert.Contains("Start calling", File.ReadAllText(logFile));
        }

        [Fact]
        public void GetDeviceId_IsKeptAndReplacedWhenCorrupted()
        {
            var deviceId = ServiceFixture.RunConsole("GetDeviceId");
            // The expected shape is 32 lowercase hex digits, then one or more decimal digits, then
            // 32 more hex digits.
            Assert.Matches("^[0-9a-f]{32}[0-9]+[0-9a-f]{32}$", deviceId);
            Assert.Equal(deviceId, ServiceFixture.RunConsole("GetDeviceId"));

            // Overwrites the stored id in the 32-bit view of HKLM\SOFTWARE\NT with a value that
            // doesn't fit the shape; the console must replace it with a new id and then keep that
            // one.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\NT"))
                key.SetValue("DeviceId", "corrupted by the user");
            var newDeviceId = ServiceFixture.RunConsole("GetDeviceId");

            Assert.NotEqual(deviceId, newDeviceId);
            Assert.Matches("^[0-9a-f]{32}[0-9]+[0-9a-f]{32}$", newDeviceId);
            Assert.Equal(newDeviceId, ServiceFixture.RunConsole("GetDeviceId"));
        }

        [Fact]
        public void GetPrinterList_ListsBothPrinters()
        {
            // Trim strips the carriage return that CRLF output leaves on each piece after
            // splitting on '\n'.
            var printers = ServiceFixture.RunConsole("GetPrinterList").Split('\n').Select(x => x.Trim());

            Assert.Contains("LabPrinter", printers);
            Assert.Contains("BarcodePrinter", printers);
        }

        [Fact]
        public void Print_SendsThePdfThroughThePdfPackage()
        {
            var before = ServiceFixture.Jobs("LabPrinter");
            var path = Path.GetTempFileName();
            File.WriteAllText(path, ServiceFixture.Pdf);

            Assert.Equal("", ServiceFixture.RunConsole("Print", path, "LabPrinter"));
            // The package path turns the fixture's two-page PDF into one PostScript job, and
            // "%%Pages: 2" shows that both pages went through.
            var job = Assert.Single(ServiceFixture.NewJobs("LabPrinter", before, 1));
            Assert.StartsWith("%!PS", job);
            Assert.Contains("%%Pages: 2", job);
        }

        [Fact]
        public void PrintByPdfApplication_HandsThePdfToTheReader()
        {
            var before = ServiceFixture.Jobs("LabPrinter");
            var path = Path.GetTempFileName();
            File.WriteAllText(path, ServiceFixture.Pdf);

            // Through the reader path, the printer gets the PDF bytes unchanged.
            Assert.Equal("", ServiceFixture.RunConsole("PrintByPdfApplication", @"Foxit Software\Foxit Reader\FoxitReader.exe", $"/t \"{path}\" \"LabPrinter\""));
            Assert.Equal(ServiceFixture.Pdf, Assert.Single(ServiceFixture.NewJobs("LabPrinter", before, 1)));
        }

        [Fact]
        public void PrintByRawPrint_SendsTheTextUnchanged()
        {
            var before = ServiceFixture.Jobs("BarcodePrinter");

            // The arguments are read one per line: name first, printer last, and the lines between
            // make up the text. Here two text lines arrive joined by '\n'.
            Assert.Equal("", ServiceFixture.RunConsole("PrintByRawPrint", "Patient 1", "^XA^FO50,50^BCN^FD12345^FS", "^XZ", "BarcodePrinter"));
            Assert.Equal("^XA^FO50,50^BCN^FD12345^FS\n^XZ", Assert.Single(ServiceFixture.NewJobs("BarcodePrinter", before, 1)));

            // Characters of more than one byte in the ANSI code page (UTF-8 here) reach the printer whole
            before = ServiceFixture.Jobs("BarcodePrinter");
            Assert.Equal("", ServiceFixture.RunConsole("PrintByRawPrint", "Patient 2", "^XA^FDMüller Ærø^FS^XZ", "BarcodePrinter"));
            // The expected job is the text's ANSI bytes read back one byte per character, matching
            // how NewJobs reads files. Under UTF-8, each of these accented letters shows up as two
            // characters.
            Assert.Equal(Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.Default.GetBytes("^XA^FDMüller Ærø^FS^XZ")),
                Assert.Single(ServiceFixture.NewJobs("BarcodePrinter", before, 1)));
            // An unknown printer makes the console write its error file.
            Assert.StartsWith("_error: ", ServiceFixture.RunConsole("PrintByRawPrint", "Patient 1", "^XA^XZ", "NoSuchPrinter"));
        }
    }
}
