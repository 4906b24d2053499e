/*
 * Turns one exception into two strings: its message, and a text listing the declaring type, method
 * and source line of each stack frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace LorsaLin.AppAssistShared
{
    public sealed class Helper_Exception
    {
        public static string[] GetDetailedMessage(Exception ex)
        {
            var errorMessages = new List<string>();
            errorMessages.Add(ex.Message);
            errorMessages.Add(GetStackTrackDetail(ex));
            return errorMessages.ToArray();
        }

        private static string GetStackTrackDetail(Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            // Passing true requests file and line data; without debug symbols GetFileLineNumber
            // returns 0.
            StackTrace currentStackTrace = new StackTrace(ex, true);
            StackFrame[] stackFrames = currentStackTrace.GetFrames();
            if (stackFrames != null)
            {
                foreach (StackFrame frame in stackFrames)
                {
                    MethodBase methodBase = frame.GetMethod();
                    // Frames with no method or declaring type are skipped. The File label holds
                    // the type's full name, not a file path. Inner exceptions are not walked here.
                    if (methodBase != null && methodBase.DeclaringType != null)
                    {
                        builder.AppendLine("File: " + methodBase.DeclaringType.FullName);
                        builder.AppendLine("Method: " + methodBase.Name);
                        builder.AppendLine("LineNumber: " + frame.GetFileLineNumber() + Environment.NewLine);
                    }
                }
            }
            return builder.ToString();
        }
    }
}
