/*
 * Writes messages and exception details to the Windows Event Log. Instance overloads use the
 * class's fixed source and log name; static overloads either use those or take both from the
 * caller. Every overload ends in WriteEventLogEntry, which registers the source when it is
 * missing, writes one entry per message and adds one entry for the exception's detailed text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LorsaLin.AppAssistShared
{
    sealed class Helper_LoggerEventViewer
    {
        const string EventSource = "DordeLor";
        const string EventLogName = "DalraNia";

        public Helper_LoggerEventViewer(string loggerName)
        {
            LoggerName = loggerName;
        }

        string LoggerName { get; set; }
        
        public void Log(string message, EventLogEntryType entryType = EventLogEntryType.Information,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0)
        {
            WriteEventLogEntry(EventSource, EventLogName, new List<string>() { message }, null, entryType);
        }

        public void Log(Exception exception,
            [CallerMemberName]string memberName = "",
            [CallerFilePath]string sourceFilePath = "",
            [CallerLineNumber]int sourceLineNumber = 0)
        {
            WriteEventLogEntry(EventSource, EventLogName, new List<string>() { exception?.Message }, exception, EventLogEntryType.Error);
        }

        /// <summary>
        /// Static overloads default to Error, while the instance message overload defaults to
        /// Information.
        /// </summary>
        public static void Log(string message, EventLogEntryType entryType = EventLogEntryType.Error)
        {
            WriteEventLogEntry(EventSource, EventLogName, new List<string>() { message }, null, entryType);
        }

        public static void Log(string eventSource, string eventLogName, string message, EventLogEntryType entryType)
        {
            WriteEventLogEntry(eventSource, eventLogName, new List<string>() { message }, null, entryType);
        }

        public static void Log(string message, Exception exception)
        {
            WriteEventLogEntry(EventSource, EventLogName, new List<string>() { message ?? "" }, exception, EventLogEntryType.Error);
        }

        public static void Log(List<string> messages, EventLogEntryType entryType)
        {
            WriteEventLogEntry(EventSource, EventLogName, messages, null, entryType);
        }

        public static void Log(string eventSource, string eventLogName, List<string> messages, EventLogEntryType entryType)
        {
            WriteEventLogEntry(eventSource, eventLogName, messages, null, entryType);
        }

        private static void WriteEventLogEntry(string eventSource, string eventLogName, List<string> messages, Exception ex, EventLogEntryType entryType)
        {
            try
            {
                try
                {
                    // Registering a source needs administrative rights and can fail. The failure
                    // is ignored so the write can still proceed against a source registered
                    // earlier.
                    if (!EventLog.SourceExists(eventSource))
                    {
                        EventLog.CreateEventSource(eventSource, eventLogName);
                    }
                }
                catch (Exception)
                {

                }

                using EventLog eventLog = new EventLog()
                {
                    Source = eventSource,
                };

                if (messages != null)
                {
                    foreach (var message in messages)
                    {
                        // Each message becomes its own entry with event ID 0, in list order; a
                        // null list writes no message entries.
                        eventLog.WriteEntry(message, entryType, 0);
                    }
                }

                if (ex != null)
                {
                    // The message and stack text are joined with line breaks into one extra entry,
                    // written after the message entries.
                    eventLog.WriteEntry(String.Join(Environment.NewLine, Helper_Exception.GetDetailedMessage(ex)), entryType, 0);
                }
            }
            catch (Exception)
            {
                // Failures in opening or writing the log reach the caller; unlike the file logger,
                // this class does not swallow them.
                throw;
            }
        }
    }
}
