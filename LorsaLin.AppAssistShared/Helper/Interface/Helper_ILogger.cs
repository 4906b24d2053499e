/*
 * Logging contract with Log and LogFacade, each for a message or an exception, plus removal of old
 * logs.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LorsaLin.AppAssistShared
{
    public interface Helper_ILogger
    {
        /// <summary>
        /// The compiler fills the caller-information parameters at the call site, so callers pass
        /// only the message. When a call goes through this interface, these defaults are the ones
        /// used.
        /// </summary>
        void Log(string message, EventLogEntryType entryType = EventLogEntryType.Information,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0);
        void LogFacade(string message, EventLogEntryType entryType = EventLogEntryType.Information,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0);
        void Log(Exception exception,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0);
        void LogFacade(Exception exception,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0);

        void DeleteOldLogs();
    }

}
