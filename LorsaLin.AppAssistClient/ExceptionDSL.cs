/*
 * Flattens an exception and its chain of inner exceptions into one block of text for display. For
 * each level it appends the message, then one line per stack frame.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace LorsaLin.AppAssistClient
{
    internal class ExceptionDSL
    {
        private ExceptionDSL()
        {
        }

        internal static ExceptionDSL Instance { get; } = new ExceptionDSL();

        /// <summary>
        /// Walks from the outer exception inward until InnerException is null. For a
        /// NullReferenceException it also appends every Data entry as "key : value".
        /// </summary>
        internal string GetExceptionDetails(Exception exception)
        {
            StringBuilder exceptionDetail = new StringBuilder();
            // Any failure while formatting is swallowed, so the caller gets whatever text was
            // built before it, possibly empty.
            try
            {
                Exception currentException = exception;
                while (currentException != null)
                {
                    exceptionDetail.Append(currentException.Message);

                    // Passing true asks for file and line information, which exists only when
                    // debug symbols can be found.
                    var stackTrace = new StackTrace(currentException, true);
                    exceptionDetail.Append(GetStackTrackDetail(stackTrace));

                    if (currentException is NullReferenceException)
                    {
                        foreach (var key in currentException.Data.Keys)
                        {
                            exceptionDetail.Append(key.ToString() + " : " + currentException.Data[key].ToString());
                        }
                    }

                    currentException = currentException.InnerException;
                }
            }
            catch (Exception)
            {
            }

            return exceptionDetail.ToString();
        }

        private string GetStackTrackDetail(StackTrace stackTrace)
        {
            StringBuilder exceptionDetail = new StringBuilder();

            StackFrame[] stackFrames = stackTrace.GetFrames();
            foreach (StackFrame stackFrame in stackFrames)
            {
                MethodBase methodBase = stackFrame.GetMethod();
                // Frames without a resolvable method or declaring type are skipped.
                // GetFileLineNumber reports 0 when the frame has no line information.
                if (methodBase != null && methodBase.DeclaringType != null)
                {
                    exceptionDetail.Append("File: " + methodBase.DeclaringType.FullName);
                    exceptionDetail.Append(", Method: " + methodBase.Name);
                    exceptionDetail.Append(", LineNumber: " + stackFrame.GetFileLineNumber());
                    exceptionDetail.Append(Environment.NewLine);
                }
            }

            return exceptionDetail.ToString();
        }
    }
}
