/*
 * Runs an external executable hidden, with no shell and with redirected streams, and waits for it
 * by polling instead of blocking, killing it if it outlives the timeout. A missing executable is
 * the only case reported as an error; the process's exit code and output are not returned to the
 * caller.
 */
using LorsaLin.AppAssistShared;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class ExecutableProcessDSL
    {
        internal static void RunExecutable(string executable, string arguments, string processName, int processTimeoutInSeconds, Helper_ILogger helper_Logger)
        {
            if (string.IsNullOrWhiteSpace(executable) || !File.Exists(executable))
            {
                throw new InvalidOperationException($"Error: Executable 'exe' is not installed at {executable} {Environment.NewLine}");
            }

            helper_Logger.Log($"Will {processName} ==> {executable}, {arguments}", EventLogEntryType.Information);

            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(
                    executable,
                    arguments)
                {
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                process.Start();
                // Starting the asynchronous reads keeps the redirected output and error pipes
                // drained, so a process that writes a lot does not stall on a full buffer.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Kill process on timeout
                if (processTimeoutInSeconds <= 0)
                {
                    // A zero or negative timeout falls back to 10 seconds.
                    processTimeoutInSeconds = 10;
                }

                // Each pass waits 500 ms, and the loop stops once passing exceeds twice the
                // timeout. A 7-second timeout therefore allows 15 passes, about 7.5 s, before the
                // kill.
                int passing = 0;
                do
                {
                    passing++;
                    Task.Delay(500).Wait();
                } while (!process.HasExited && passing <= processTimeoutInSeconds * 2);

                if (!process.HasExited)
                {
                    process.Kill();
                }
            }

            helper_Logger.Log($"Done {processName}", EventLogEntryType.Information);
        }
    }
}
