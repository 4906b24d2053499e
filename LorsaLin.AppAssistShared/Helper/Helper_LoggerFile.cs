/*
 * Appends log entries to hourly text files in a folder per day, per application and per logger,
 * beneath a base directory read from configuration. The Log overloads build a list of lines and
 * pass it to LogIntoFile. LogIntoFile writes a header line, then the remaining lines, then a
 * separator. Failures while building or writing an entry are swallowed, while DeleteOldLogs lets
 * its errors through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LorsaLin.AppAssistShared
{
    sealed class Helper_LoggerFile
    {
        public Helper_LoggerFile(string loggerName)
        {
            LoggerName = loggerName;
        }

        string LoggerName { get; set; }

        string _BaseLogDirectoryPath { get; set; }

        string BaseLogDirectoryPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_BaseLogDirectoryPath))
                {
                    // Cached after the first non-blank read. A missing key or file makes this
                    // throw; LogIntoFile's catch then drops the entry, and the read is tried again
                    // next time.
                    _BaseLogDirectoryPath = ConfigurationDSL.Instance.GetBaseLogDirectoryPath();
                }
                return _BaseLogDirectoryPath;
            }
        }
        
        public void Log(string message, System.Diagnostics.EventLogEntryType entryType = System.Diagnostics.EventLogEntryType.Information,
           [CallerMemberName]string memberName = "",
           [CallerFilePath]string sourceFilePath = "",
           [CallerLineNumber]int sourceLineNumber = 0)
        {
            LogIntoFile(new List<string>() { message }, memberName, sourceFilePath, sourceLineNumber);
        }

        public void Log(Exception exception,
          [CallerMemberName]string memberName = "",
          [CallerFilePath]string sourceFilePath = "",
          [CallerLineNumber]int sourceLineNumber = 0)
        {
            try
            {
                List<string> lines = new List<string>()
                {
                    "Exception occurred"
                };

                // Walks the whole InnerException chain, outermost first, adding the message and
                // stack text of each level.
                for (Exception ex = exception; ex != null; ex = ex.InnerException)
                {
                    lines.AddRange(Helper_Exception.GetDetailedMessage(ex));
                    // For null-reference exceptions, each key-value pair in Data is added as "key
                    // : value".
                    if (ex is NullReferenceException)
                    {
                        foreach (var key in ex.Data.Keys)
                        {
                            lines.Add(key.ToString() + " : " + ex.Data[key]?.ToString());
                        }
                    }
                }

                LogIntoFile(lines, memberName, sourceFilePath, sourceLineNumber);
            }
            catch (Exception)
            {
            }
        }

        private void LogIntoFile(List<string> lines,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0)
        {
            try
            {
                // A null list, or one holding only blank lines, writes nothing. A blank first line
                // is still used as the header when later lines have text.
                if (lines == null || lines.Count(x => !string.IsNullOrWhiteSpace(x)) == 0)
                {
                    return;
                }

                // Serializes writes through this instance; GetLogger keeps one instance per name,
                // and different names write to different folders.
                lock (this)
                {
                    using (var streamWriter = new StreamWriter(GetLogFileName(), true))
                    {
                        string sourceFileName = !string.IsNullOrWhiteSpace(sourceFilePath) ? Path.GetFileName(sourceFilePath) : null;

                        streamWriter.WriteLine(string.Format("({0}) ==> ({1} - {2}: line {3}) -->  {4}",
                            DateTime.Now.ToString("hh:mm:ss.fff tt"),
                            sourceFileName,
                            memberName,
                            sourceLineNumber,
                            lines[0]));

                        for (int i = 1; i < lines.Count; i++)
                        {
                            streamWriter.WriteLine(lines[i]);
                        }

                        // Writing a newline with WriteLine leaves blank lines before the separator
                        // that closes each entry.
                        streamWriter.WriteLine(Environment.NewLine);
                        streamWriter.WriteLine("****************************************************************************************");
                    }
                }
            }
            catch
            {
            }
        }

        private string GetLogFileName()
        {
            // Only the last dot-separated part of the entry assembly's name is used: A.B.Host
            // gives Host.
            var applicationName = Assembly.GetEntryAssembly().GetName().Name.Split('.').LastOrDefault();

            var applicationLogDirectoryPartialPath = Path.Combine(DateTime.Now.ToString("yyyy-MM-dd"),
                applicationName, LoggerName);

            var applicationLogDirectoryPath = Path.Combine(BaseLogDirectoryPath, applicationLogDirectoryPartialPath);

            if (!Directory.Exists(applicationLogDirectoryPath))
            {
                Directory.CreateDirectory(applicationLogDirectoryPath);
            }

            // A new file starts each hour. At 14:05 the path is <base>/<day>/Host/<logger>/<day>
            // 14.log, where day is yyyy-MM-dd.
            return Path.Combine(applicationLogDirectoryPath, DateTime.Now.ToString("yyyy-MM-dd HH") + ".log");
        }

        public void DeleteOldLogs()
        {
            // Only first-level folders, which are the per-day folders, are checked, by creation
            // time rather than by name. Errors from reading the base directory or the
            // configuration are not caught here.
            var directories = new DirectoryInfo(BaseLogDirectoryPath).EnumerateDirectories()
                .Where(x => x.CreationTime <= DateTime.Now.AddDays(-15)).Select(x => x.FullName);

            foreach (var directoryPath in directories)
            {
                try
                {
                    // Deletes recursively; a folder that cannot be removed is skipped and tried
                    // again on a later call.
                    Directory.Delete(directoryPath, true);
                }
                catch
                {
                }
            }

        }
    }
}
