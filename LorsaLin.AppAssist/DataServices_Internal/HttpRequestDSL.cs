/*
 * Thin wrappers that ask the console service to download a file or to report the machine's IP
 * address.
 */
using LorsaLin.AppAssist.Enums;
using LorsaLin.AppAssistShared;
using System;
using System.Linq;

namespace LorsaLin.AppAssist
{
    internal sealed class HttpRequestDSL
    {
        internal static void DownloadFile(string url, string downloadPath)
        {
            ConsoleServiceDSL.Instance.Run(ServiceConsoleOperation.DownloadFile, new string[] { url, downloadPath });
            // Success is judged only by whether a file exists at downloadPath after the console
            // run.
            if (!System.IO.File.Exists(downloadPath))
                throw new ApplicationException("'" + url + "' failed to be downloaded at " + downloadPath);
        }

        internal static string GetMyIPAddress()
        {
            var myIPAddresses = ConsoleServiceDSL.Instance.Get(ServiceConsoleOperation.GetIpAddress);
            // Returns the first output line, or an empty string when the console produced nothing.
            if (myIPAddresses != null && myIPAddresses.Count > 0)
            {
                return myIPAddresses.FirstOrDefault();
            }
            return string.Empty;
        }
    }
}
