/*
 * Shared fixture for the "service" test collection. It starts the service with run-service.sh from
 * the program folder and waits until GetWelcomeMessage answers. It serves report files from the
 * Files dictionary through an HttpListener on a background thread, recording every requested path
 * and query. Tests call the web operations with Call, run the console with RunConsole, and read
 * printed jobs from per-printer folders with Jobs and NewJobs. The assembly attribute turns off
 * parallel tests, so Files, Requests and the job folders are used by one test at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorsaLin.AppAssist.Tests
{
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    // The service started as the README starts it, a local file server for the reports, and the printer stand-in's jobs.
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The program folder is the parent of the folder holding the test binaries.
        /// </summary>
        public static readonly string ProgramFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        public const string ServiceUrl = "http://localhost:40600/appassist/";
        public const string FileUrl = "http://127.0.0.1:40611/";
        /// <summary>
        /// Holds two /Type /Page objects, so the PDF paths print it as two pages.
        /// </summary>
        public const string Pdf = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >> endobj\n" +
            "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n4 0 obj << /Type /Page /Parent 2 0 R >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";
        public readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        private readonly HttpListener fileServer = new HttpListener();

        public ServiceFixture()
        {
            Assert.Equal(0, Run("sh", "../run-service.sh", ProgramFolder));
            Assert.True(IsServiceAnswering());

            fileServer.Prefixes.Add(FileUrl);
            fileServer.Start();
            new Thread(() =>
            {
                // The loop ends when GetContext throws after Dispose closes the listener, and that
                // lets the thread finish.
                for (HttpListenerContext context; (context = NextRequest()) != null;)
                {
                    lock (Requests)
                        Requests.Add(context.Request.Url.PathAndQuery);
                    // A path missing from Files gets 404 with an empty body; content is then null,
                    // hence the ?? "".
                    context.Response.StatusCode = Files.TryGetValue(context.Request.Url.AbsolutePath, out string content) ? 200 : 404;
                    var bytes = Encoding.UTF8.GetBytes(content ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private HttpListenerContext NextRequest()
        {
            try
            {
                return fileServer.GetContext();
            }
            catch (HttpListenerException)
            {
                return null;
            }
        }

        public bool IsServiceAnswering()
        {
            // Tries up to 100 times, sleeping 200 ms after each failed try (about 20 seconds in
            // all); the first reply returns whether it contains "Welcome".
            for (int i = 0; i < 100; i++, Thread.Sleep(200))
            {
                try
                {
                    return Client.GetStringAsync(ServiceUrl + "GetWelcomeMessage").Result.Contains("Welcome");
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        public static int Run(string fileName, string arguments, string workingDirectory)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = workingDirectory }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // BaseService's response, unwrapped from the JSON string the service answers.
        public JObject Call(string operation, object body = null)
        {
            // Calls without a body are sent as GET; calls with one POST the body as JSON.
            var response = body == null ? Client.GetAsync(ServiceUrl + operation).Result
                : Client.PostAsync(ServiceUrl + operation, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            // The service answers a JSON string literal whose content is itself JSON, so the
            // answer is parsed twice.
            return JObject.Parse(JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result));
        }

        // Runs the console as the service does, from an argument file in ServiceConsole/; answers its _return or _error file.
        public static string RunConsole(params string[] lines)
        {
            // The "N" format gives 32 hex digits without dashes, a fresh file name for each run.
            var argFileName = Guid.NewGuid().ToString("N");
            var folder = Path.Combine(ProgramFolder, "ServiceConsole");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, argFileName), lines);
            // The exit code is ignored, and the answer comes only from the files the console
            // leaves.
            Run("mono", "LorsaLin.AppAssistServiceConsole.exe ServiceConsole " + argFileName, ProgramFolder);
            var answerPath = Path.Combine(folder, argFileName + "_return");
            if (File.Exists(answerPath))
                return File.ReadAllText(answerPath).Trim();
            answerPath = Path.Combine(folder, argFileName + "_error");
            return File.Exists(answerPath) ? "_error: " + File.ReadAllText(answerPath).Trim() : "";
        }

        public static string[] Jobs(string printer)
        {
            // PRINTER_JOBS, or a default folder when it is unset, holds one subfolder per printer;
            // .part files are excluded as unfinished jobs.
            var folder = Path.Combine(Environment.GetEnvironmentVariable("PRINTER_JOBS") ?? "/tmp/appassist-printers", printer);
            return Directory.GetFiles(folder).Where(x => !x.EndsWith(".part")).OrderBy(x => x).ToArray();
        }

        // The jobs that reached the printer stand-in after 'before', once no more arrive.
        public static List<string> NewJobs(string printer, string[] before, int expected)
        {
            var jobs = new string[0];
            // Polls every 200 ms, up to 150 times (about 30 seconds), until the expected count is
            // reached.
            for (int i = 0; i < 150 && jobs.Length < expected; i++, Thread.Sleep(200))
                jobs = Jobs(printer).Except(before).ToArray();
            // The extra 1.5 seconds lets surplus jobs arrive too, so tests can catch more jobs
            // than expected.
            Thread.Sleep(1500);
            // ISO-8859-1 maps each byte to one character, so raw bytes compare exactly.
            return Jobs(printer).Except(before).Select(x => File.ReadAllText(x, Encoding.GetEncoding("ISO-8859-1"))).ToList();
        }

        public void Dispose()
        {
            fileServer.Close();
            // The shell reads the service's process id from its lock file and kills that process.
            Run("sh", "-c \"kill $(cat LorsaLin.AppAssistService.lock)\"", ProgramFolder);
        }
    }
}
