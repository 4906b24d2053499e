/*
 * Report helpers built on the console service. Single downloads are logged at start and end, a
 * multi-folder variant repeats the download for each comma-separated folder, and the report name
 * is read from the URL's rn= parameter.
 */
using LorsaLin.AppAssistShared;
using System;
using System.IO;

namespace LorsaLin.AppAssist
{
    internal class ReportDSL
    {
        internal static void DownloadSingleFile(string url, string localPaths, Helper_ILogger logger)
        {
            logger.Log("Start download ==>  " + url + ", at " + localPaths, System.Diagnostics.EventLogEntryType.Information);
            HttpRequestDSL.DownloadFile(url, localPaths);
            logger.Log("End download ==>  " + url + ", at " + localPaths, System.Diagnostics.EventLogEntryType.Information);
        }
        internal static void DownloadFile(string url, string localPaths, Helper_ILogger logger)
        {
            // For each folder, a URL whose last segment ends in .pdf keeps that name; otherwise a
            // separate 'Temp' plus GUID '.pdf' name is made per folder. An error is logged and
            // rethrown, so the folders after a failing one are skipped.
            try
            {
                var paths = localPaths.Split(',');

                foreach (var item in paths)
                {
                    string fileName = "";
                    string filePath = Path.GetFileName(url);
                    if (!filePath.ToLower().EndsWith(".pdf"))
                    {
                        filePath = "Temp" + Guid.NewGuid().ToString() + ".pdf";
                        fileName = item;
                        if (!fileName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            fileName += Path.DirectorySeparatorChar.ToString();
                        fileName += filePath;
                    }
                    else
                    {
                        fileName = Path.Combine(item, Path.GetFileName(url));
                    }
                    DownloadSingleFile(url, fileName, logger);
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex);
                throw;
            }
        }

        internal static string GetReportName(string url)
        {
            // The lower-cased URL is split on 'rn=', and the text after the first occurrence is
            // cut at '&'. '...?RN=Lab_CBC&x=1' yields 'lab_cbc', so names always come back
            // lower-case, and a URL without rn= yields an empty string.
            var rns = url.ToLower().Split(new string[] { "rn=" }, StringSplitOptions.RemoveEmptyEntries);
            if (rns.Length > 1)
                return rns[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries)[0];

            return string.Empty;
        }
    }
}
