/*
 * Unit tests of the shared rule helpers, run in-process without the service. They cover printer
 * name matching, reading the report name from a URL, the AES round trip, and reading and updating
 * Configuration.xml beside the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LorsaLin.AppAssistShared;
using Xunit;

namespace LorsaLin.AppAssist.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("labprinter", "LabPrinter", "LabPrinter")]
        [InlineData("LabPrinter", @"\\server\LabPrinter", @"\\server\LabPrinter")]
        [InlineData("LabPrinter", @"\\server\LabPrinter,LabPrinter", "LabPrinter")]
        [InlineData("LabPrinter", "BarcodePrinter", null)]
        [InlineData("LabPrinter", "", null)]
        public void ValidatePrinterName_FindsTheInstalledPrinter(string printerName, string installedPrinters, string expected)
        {
            // The comma string becomes the installed-printer list, and "" gives an empty list.
            var installedPrinterList = new List<string>(installedPrinters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            // Matching ignores case and returns the installed spelling. \\server\LabPrinter
            // matches LabPrinter when only the network name is installed, the exact short name
            // wins when both are, and no match gives null.
            Assert.Equal(expected, PrinterDSL.ValidatePrinterName(printerName, installedPrinterList));
        }

        [Theory]
        [InlineData("http://lab/Report.aspx?rn=Selrelia_CBC&id=7", "selrelia_cbc")]
        [InlineData("http://lab/Report.aspx?id=7&RN=Lab_Barcode", "lab_barcode")]
        [InlineData("http://lab/report.pdf", "")]
        public void GetReportName_ReadsTheRnParameter(string url, string expected)
        {
            // The rn key matches in any case and its value comes back in lowercase; a URL without
            // rn gives "".
            Assert.Equal(expected, ReportDSL.GetReportName(url));
        }

        [Fact]
        public void AesEncryptor_RoundTripsEvenWhenPlusSignsBecameSpaces()
        {
            // Decrypt must accept cipher text whose '+' signs became spaces, as form decoding of a
            // query string does; empty plain text encrypts to "".
            var encrypted = Helper_AesEncryptor.Encrypt("{\"deviceId\":\"abc\"}", "<encryption-key>", "<encryption-iv>!");

            Assert.NotEqual("{\"deviceId\":\"abc\"}", encrypted);
            Assert.Equal("{\"deviceId\":\"abc\"}", Helper_AesEncryptor.Decrypt(encrypted.Replace("+", " "), "<encryption-key>", "<encryption-iv>!"));
            Assert.Equal("", Helper_AesEncryptor.Encrypt("", "<encryption-key>", "<encryption-iv>!"));
        }

        [Fact]
        public void ConfigurationDSL_ReadsAndUpdatesConfigurationXml()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
            // The file's text is kept and written back in finally, because the updates below
            // change the shared Configuration.xml.
            var original = File.ReadAllText(path);
            // The values below follow each Write at once, so these getters read the file on every
            // call.
            var configuration = ConfigurationDSL.Instance;
            try
            {
                configuration.UpdateSlientPrint(false);
                configuration.UpdateVersion("2.3.4");
                Assert.False(configuration.GetSilentPrintIsEnabled());
                Assert.Equal("2.3.4", configuration.GetVersion());
                Assert.Equal("Logs", configuration.GetBaseLogDirectoryPath());
                var dto = configuration.GetConfiguration();
                // The update version, the disabled flag written as "False", and the interval of 2
                // hours must all show in the returned object.
                Assert.Equal(("2.3.4", "False", 2f), (dto.CurrentVersion, dto.SilentPrintEnabled, dto.UpdateTimeIntervalInHours));
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), Read(path, "LastModifiedDate"));

                // The interval in minutes is hours times 60: 2 gives 120 and 3 gives 180. A value
                // that doesn't parse falls back to 120, and a missing element gives 60.
                Assert.Equal(120, configuration.GetTimerIntervalInMinutes());
                Write(path, "UpdateTimeIntervalInHours", "3");
                Assert.Equal(180, configuration.GetTimerIntervalInMinutes());
                Write(path, "UpdateTimeIntervalInHours", "none");
                Assert.Equal(120, configuration.GetTimerIntervalInMinutes());
                Write(path, "UpdateTimeIntervalInHours", null);
                Assert.Equal(60, configuration.GetTimerIntervalInMinutes());

                // A changed DownloadUrl is ignored on reading and written back to the fixed value
                // in the file.
                Write(path, "DownloadUrl", "https://elsewhere.example");
                Assert.Equal("https://downloads.example", configuration.GetBaseDownloadUrl());
                Assert.Equal("https://downloads.example", Read(path, "DownloadUrl"));
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }

        private static string Read(string path, string key)
        {
            var document = new XmlDocument();
            document.Load(path);
            // Read and Write act on direct children of the root element only.
            return document.DocumentElement[key].InnerText;
        }

        private static void Write(string path, string key, string value)
        {
            var document = new XmlDocument();
            document.Load(path);
            if (value == null)
                document.DocumentElement.RemoveChild(document.DocumentElement[key]);
            else
                document.DocumentElement[key].InnerText = value;
            document.Save(path);
        }
    }
}
