/*
 * Downloads a URL to a local file using one HttpClient per instance. URLs naming
 * PrintingHandler.ashx go through a retry loop that starts background download attempts and polls
 * for the destination file; other URLs are fetched once on the calling thread. Each attempt writes
 * to its own temporary file and moves it to the destination only when complete. That is why the
 * retry loop can treat the destination's existence as success.
 */
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class DownloadFileDSL : BaseDSL
    {
        private readonly HttpClient httpClient;

        internal DownloadFileDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
            // Each GetAsync below waits at most this 7-minute timeout.
            httpClient = new HttpClient() { Timeout = TimeSpan.FromMinutes(7) };
        }

        internal void DownloadFile(string url, string downloadPath)
        {
            // The match ignores case, so "printinghandler.ASHX" anywhere in the URL also takes the
            // retry path.
            if (url.ToLower().Contains("PrintingHandler.ashx".ToLower()))
            {
                DownloadFileWithRetry(url, downloadPath);
            }
            else
            {
                helper_Logger.Log($"Will download ==> '{url}', at '{downloadPath}'", System.Diagnostics.EventLogEntryType.Information);
                // The default token makes the private overload skip its cancellation check.
                DownloadFile(url, downloadPath, default);
            }
            helper_Logger.Log($"Downloaded successfully ==> '{url}', at '{downloadPath}'", System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Each round starts one background attempt, then polls for up to 2500 ms in 50 ms steps
        /// (50 checks). Earlier attempts keep running, so a slow attempt can still finish during a
        /// later round. After the 16th round without the file, the method throws the most recently
        /// queued exception, or a TimeoutException if none was queued; that is roughly 16 × 2.5 s =
        /// 40 s of polling.
        /// </summary>
        private void DownloadFileWithRetry(string url, string downloadPath)
        {
            using var tokenSource = new CancellationTokenSource();

            int intervalInMilliSeconds = 50;
            int counter = 0;
            var exceptionQueue = new ConcurrentQueue<Exception>();
            do
            {
                try
                {
                    counter++;
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            helper_Logger.Log($"Will download ==> '{url}', at '{downloadPath}', try # '{counter}'", System.Diagnostics.EventLogEntryType.Information);
                            DownloadFile(url, downloadPath, tokenSource.Token);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are queued instead of escaping the task, so the polling
                            // loop can throw one when it gives up.
                            exceptionQueue.Enqueue(ex);
                        }

                    }, tokenSource.Token);
                }
                catch (OperationCanceledException) { }

                for (int index = 0; index < 2500; index += intervalInMilliSeconds)
                {
                    Task.Delay(intervalInMilliSeconds).Wait();

                    if (File.Exists(downloadPath))
                    {
                        try
                        {
                            // Cancelling stops attempts that have not started yet or have not
                            // reached their cancellation check; an attempt that is already
                            // downloading is not interrupted.
                            tokenSource.Cancel();
                        }
                        catch
                        {
                        }

                        break;
                    }
                }

                if (counter > 15 && !File.Exists(downloadPath))
                {
                    if (exceptionQueue.Count > 0)
                    {
                        throw exceptionQueue.Last();
                    }
                    throw new TimeoutException($"'{url}' was not downloaded at '{downloadPath}'");
                }

            } while (!File.Exists(downloadPath));
        }

        private void DownloadFile(string url, string downloadPath, CancellationToken cancellationToken)
        {
            // Only a real token is checked. A cancelled one throws OperationCanceledException,
            // which the retry loop's task then queues.
            if (cancellationToken != default)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            // The old file is removed first because File.Move below fails when the destination
            // already exists.
            if (File.Exists(downloadPath))
            {
                File.Delete(downloadPath);
            }
            // Blocking on .Result makes network errors surface wrapped in AggregateException, and
            // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx reply.
            using var response = httpClient.GetAsync(url).Result;
            response.EnsureSuccessStatusCode();
            var contentStream = response.Content.ReadAsStreamAsync().Result;
            // Each try writes its own file, which takes the download's name only once it is whole
            string tryPath = downloadPath + "_" + Guid.NewGuid().ToString("N");
            try
            {
                using (var filestream = File.Create(tryPath))
                    contentStream.CopyTo(filestream);
                File.Move(tryPath, downloadPath);
            }
            finally
            {
                // After a successful move the temporary file no longer exists and File.Delete does
                // nothing; after a failure it removes the partial file.
                File.Delete(tryPath);
            }
        }
    }
}
