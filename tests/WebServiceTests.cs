/*
 * Exercises the running web service over HTTP through the shared fixture, covering CORS headers,
 * origin filtering driven by Configuration.xml, file download to several folders, and machine info
 * in plain and encrypted form. It also checks the client library's device id lookup and its
 * compiled startup page. Most replies are JSON envelopes whose returnStatus flags success and
 * whose entity carries the payload. All tests use one service instance, so the test that edits the
 * configuration puts it back when done.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Resources;
using System.Xml.Linq;
using LorsaLin.AppAssistShared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorsaLin.AppAssist.Tests
{
    /// <summary>
    /// Sharing the "service" collection gives these tests the same fixture instance, and xUnit runs
    /// them one after another, never alongside the updater test that restarts the service.
    /// </summary>
    [Collection("service")]
    public class WebServiceTests
    {
        private readonly ServiceFixture service;

        public WebServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void GetWelcomeMessage_AnswersWithCorsHeader()
        {
            var response = service.Client.GetAsync(ServiceFixture.ServiceUrl + "GetWelcomeMessage").Result;

            // The endpoint returns a JSON string, so the raw body includes the quotes.
            Assert.Equal("\"Welcome\"", response.Content.ReadAsStringAsync().Result);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void Preflight_IsAnsweredByBaseService()
        {
            var request = new HttpRequestMessage(new HttpMethod("OPTIONS"), ServiceFixture.ServiceUrl + "Print");
            request.Headers.Add("Origin", "http://lab.example");
            var response = service.Client.SendAsync(request).Result;
            // The preflight body is a JSON string whose content is itself JSON, so it is
            // deserialized to a string first and then parsed as an object.
            var body = JObject.Parse(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.True((bool)body["returnStatus"]);
            Assert.True((bool)body["entity"]);

            // With AllowedOrigins set, only those origins get the CORS header, and other origins are refused
            var configurationPath = Path.Combine(ServiceFixture.ProgramFolder, "Configuration.xml");
            var configuration = File.ReadAllText(configurationPath);
            try
            {
                // Narrowing the allowed origins from "*" to one origin turns filtering on. Nothing
                // restarts the service between this write and the requests, so the service has to
                // pick up the change itself.
                File.WriteAllText(configurationPath, configuration.Replace("<AllowedOrigins>*</AllowedOrigins>", "<AllowedOrigins>http://lab.example</AllowedOrigins>"));
                var allowedRequest = new HttpRequestMessage(new HttpMethod("OPTIONS"), ServiceFixture.ServiceUrl + "Print");
                allowedRequest.Headers.Add("Origin", "http://lab.example");
                var allowed = service.Client.SendAsync(allowedRequest).Result;
                // A plain GET to another endpoint is used here, showing that refusal applies
                // beyond preflight requests.
                var refusedRequest = new HttpRequestMessage(HttpMethod.Get, ServiceFixture.ServiceUrl + "GetMachineInfo");
                refusedRequest.Headers.Add("Origin", "http://other.example");
                var refused = service.Client.SendAsync(refusedRequest).Result;

                Assert.Equal("http://lab.example", allowed.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.False(refused.Headers.Contains("Access-Control-Allow-Origin"));
                Assert.Contains("Origin is not allowed", refused.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                // Restoring the file in finally keeps the original settings for later tests even
                // when an assertion above fails.
                File.WriteAllText(configurationPath, configuration);
            }
        }

        [Fact]
        public void DownloadFile_FetchesTheFileToEachPath()
        {
            service.Files["/lab-result.pdf"] = ServiceFixture.Pdf;
            // Each folder gets its own random parent directory. One path ends with a separator and
            // one does not, so the service must accept both forms.
            var folders = new[] { "a/", "b" }.Select(x => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), x)).ToArray();
            folders.ToList().ForEach(x => Directory.CreateDirectory(x));

            // Several targets travel as one comma-joined localPaths value, escaped as a whole.
            var response = service.Call("DownloadFile?url=" + Uri.EscapeDataString(ServiceFixture.FileUrl + "lab-result.pdf") +
                "&localPaths=" + Uri.EscapeDataString(string.Join(",", folders)) + "&silentPrintType=1");
            // Only "/lab-result.pdf" is registered with the fixture's file server, so this
            // download has nothing to fetch and must report failure.
            var missing = service.Call("DownloadFile?url=" + Uri.EscapeDataString(ServiceFixture.FileUrl + "missing.pdf") +
                "&localPaths=" + Uri.EscapeDataString(folders[0]) + "&silentPrintType=1");

            Assert.True((bool)response["returnStatus"]);
            Assert.All(folders, x => Assert.Equal(ServiceFixture.Pdf, File.ReadAllText(Path.Combine(x, "lab-result.pdf"))));
            Assert.False((bool)missing["returnStatus"]);
        }

        [Fact]
        public void GetMachineInfo_DescribesThisMachine()
        {
            var response = service.Call("GetMachineInfo");
            var machineInfo = response["entity"];
            var configuration = ConfigurationDSL.Instance;

            Assert.True((bool)response["returnStatus"]);
            Assert.Equal(Environment.MachineName, (string)machineInfo["machineName"]);
            Assert.Equal(Environment.UserName, (string)machineInfo["userName"]);
            // The address is only checked to be well formed, since its value depends on the host.
            Assert.True(IPAddress.TryParse((string)machineInfo["ipAddress"], out _));
            // The service and the console program must derive the same device id.
            Assert.Equal(ServiceFixture.RunConsole("GetDeviceId"), (string)machineInfo["deviceId"]);
            // The pattern requires the S-1-5-21 prefix followed by exactly three numeric parts.
            Assert.Matches(@"^S-1-5-21-\d+-\d+-\d+$", (string)machineInfo["accountDomainSid"]);
            Assert.NotEmpty((string)machineInfo["macAddress"]);
            Assert.DoesNotContain("00:00:00:00:00:00", (string)machineInfo["macAddress"]);
            Assert.Equal(configuration.GetVersion(), (string)machineInfo["version"]);
            Assert.Equal(configuration.GetSilentPrintIsEnabled(), (bool)machineInfo["silentPrintIsEnabled"]);
            // The board gives no usable serial here (no DMI table), so the computer SID stands in for it.
            if (!File.Exists("/sys/class/dmi/id/board_serial"))
                Assert.Equal((string)machineInfo["accountDomainSid"], (string)machineInfo["motherBoardSerialNumber"]);
        }

        [Fact]
        public void GetMachineInfo_V2_DecryptsToTheMachineInfo()
        {
            var response = service.Call("GetMachineInfo_V2");
            // The encrypted reply decrypts to JSON with PascalCase property names, unlike the
            // camelCase names of the plain endpoint.
            var machineInfo = JObject.Parse(Helper_AesEncryptor.Decrypt((string)response["entity"], "<encryption-key>", "<encryption-iv>!"));

            Assert.True((bool)response["returnStatus"]);
            Assert.Equal(Environment.MachineName, (string)machineInfo["MachineName"]);
            Assert.Equal(ServiceFixture.RunConsole("GetDeviceId"), (string)machineInfo["DeviceId"]);
        }

        [Fact]
        public void Client_GetDeviceId_ReadsItFromTheService()
        {
            // The client library obtains the id by asking the running service.
            Assert.Equal(ServiceFixture.RunConsole("GetDeviceId"), AppAssistClient.MachineInfoDSL.GetDeviceId());
        }

        [Fact]
        public void Client_StartupUri_IsCompiledAtTheAssemblyRoot()
        {
            // App.xaml is read from the client project folder next to the program folder.
            var app = XDocument.Load(Path.Combine(ServiceFixture.ProgramFolder, "..", "LorsaLin.AppAssistClient", "App.xaml"));
            // WPF stores compiled pages in g.resources under lowercase keys ending in .baml, so
            // the StartupUri is converted to that form.
            var baml = Path.ChangeExtension((string)app.Root.Attribute("StartupUri"), ".baml").ToLowerInvariant();
            var assembly = typeof(AppAssistClient.MachineInfoDSL).Assembly;

            // The key must match the StartupUri path exactly, so a page compiled under another
            // folder would fail this check.
            using (var resources = new ResourceReader(assembly.GetManifestResourceStream("LorsaLin.AppAssistClient.g.resources")))
                Assert.Contains(baml, resources.Cast<DictionaryEntry>().Select(x => (string)x.Key));
        }
    }
}
