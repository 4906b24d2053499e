/*
 * Hands out one logger per name and sends each message or exception to a file logger, and
 * optionally to the Event Log logger. A static dictionary under a lock keeps one instance per
 * name, matched ignoring case and surrounding spaces. Log writes only to the file unless
 * isEventViewerLogEnabled is true; LogFacade writes to both. Caller information captured at the
 * public call site is passed down, so entries name the real caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaLin.AppAssistShared
{
    public sealed class Helper_LoggerFacade : Helper_ILogger
    {
        /// <summary>
        /// Static and shared by all callers; it is read and written only inside
        /// lock(loggersDictionary).
        /// </summary>
        static Dictionary<string, Helper_LoggerFacade> loggersDictionary = new Dictionary<string, Helper_LoggerFacade>();

        Helper_LoggerFile helper_LoggerFile = null;
        Helper_LoggerEventViewer helper_LoggerEventViewer = null;

        /// <summary>
        /// Readonly and set to false here with no other assignment, so Log reaches only the file
        /// logger.
        /// </summary>
        readonly bool isEventViewerLogEnabled = false;

        Helper_LoggerFacade(string fileName)
        {
            // Both loggers receive the name; the file logger uses it as a folder name under the
            // dated log directory.
            helper_LoggerFile = new Helper_LoggerFile(fileName);
            helper_LoggerEventViewer = new Helper_LoggerEventViewer(fileName);
        }

        public static Helper_LoggerFacade GetLogger(string name = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                // Null, empty and whitespace names all share the General logger.
                name = "General";
            }
            lock (loggersDictionary)
            {
                // A linear scan of the keys makes the lookup ignore case and padding. After
                // GetLogger("config"), GetLogger(" Config ") returns the same instance, which
                // stays stored under "config".
                var existingKey = loggersDictionary.Keys.FirstOrDefault(x => x.Trim().ToLower() == name.Trim().ToLower());
                if (existingKey == null)
                {
                    loggersDictionary.Add(name, new Helper_LoggerFacade(name));
                    existingKey = name;
                }
                return loggersDictionary[existingKey];
            }
        }



        public void LogFacade(string message, System.Diagnostics.EventLogEntryType entryType = System.Diagnostics.EventLogEntryType.Information,
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath]string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber]int sourceLineNumber = 0)
        {
            // Passes true, so the entry goes to both the file and the Event Log.
            Log(true, message, entryType, memberName, sourceFilePath, sourceLineNumber);
        }

        public void Log(string message, System.Diagnostics.EventLogEntryType entryType = System.Diagnostics.EventLogEntryType.Information,
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath]string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber]int sourceLineNumber = 0)
        {
            Log(isEventViewerLogEnabled, message, entryType, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// The file logger swallows its own errors, but the Event Log logger rethrows, so a
        /// LogFacade call can throw.
        /// </summary>
        void Log(bool isLogInAll, string message, System.Diagnostics.EventLogEntryType entryType,
            string memberName, string sourceFilePath, int sourceLineNumber)
        {
            if (helper_LoggerFile != null)
            {
                helper_LoggerFile.Log(message, entryType, memberName, sourceFilePath, sourceLineNumber);
            }
            if (isLogInAll)
            {
                if (helper_LoggerEventViewer != null)
                {
                    helper_LoggerEventViewer.Log(message, entryType, memberName, sourceFilePath, sourceLineNumber);
                }
            }
        }

        public void LogFacade(Exception exception,
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath]string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber]int sourceLineNumber = 0)
        {
            Log(true, exception, memberName, sourceFilePath, sourceLineNumber);
        }

        public void Log(Exception exception,
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath]string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber]int sourceLineNumber = 0)
        {
            Log(isEventViewerLogEnabled, exception, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Both callers pass the caller information explicitly, so these attribute defaults do not
        /// apply to them.
        /// </summary>
        void Log(bool isLogInAll, Exception exception,
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath]string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber]int sourceLineNumber = 0)
        {
            if (helper_LoggerFile != null)
            {
                helper_LoggerFile.Log(exception, memberName, sourceFilePath, sourceLineNumber);
            }
            if (isLogInAll)
            {
                if (helper_LoggerEventViewer != null)
                {
                    helper_LoggerEventViewer.Log(exception, memberName, sourceFilePath, sourceLineNumber);
                }
            }
        }
        
        public void DeleteOldLogs()
        {
            if (helper_LoggerFile != null)
            {
                // Removes dated folders older than 15 days under the base log directory, which all
                // loggers share, not only this logger's files.
                helper_LoggerFile.DeleteOldLogs();
            }
        }
    }
}
