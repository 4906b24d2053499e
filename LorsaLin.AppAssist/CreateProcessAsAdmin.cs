/*
 * Starts an executable with its standard streams redirected and no window, and can poll until it
 * exits, killing it once a time limit passes. StartProcess does the launch and returns the live
 * Process. StartProcessAndWaitUntilExist wraps that call, waits on it and disposes it.
 */
using LorsaLin.AppAssist.Enums;
using LorsaLin.AppAssistShared;
using System.Diagnostics;
using System.IO;

namespace LorsaLin.AppAssist
{
    internal class CreateProcessAsAdmin
    {
        /// <summary>
        /// The loop sleeps 50 ms per pass. With the default 300 seconds the bound is 300*1000/50 =
        /// 6000, and because the test is &lt;=, up to 6001 sleeps happen before Kill is called. The
        /// using block disposes the process on every path.
        /// </summary>
        public static void StartProcessAndWaitUntilExist(string processFilePath, string arguments, double maximumLifeTimeInSeconds = 5.0 * 60.0)
        {
            using (var process = StartProcess(processFilePath, arguments))
            {
                process.WaitForInputIdle();
                for (int i = 0; !process.HasExited && i <= (maximumLifeTimeInSeconds * 1000.0 / 50.0); i++)
                    System.Threading.Thread.Sleep(50);

                if (!process.HasExited)
                    process.Kill();
            }
        }
        public static Process StartProcess(string processFilePath, string arguments)
        {
            // Checking first makes a missing executable fail with a FileNotFoundException that
            // names the path, before any Process object is built.
            if (!File.Exists(processFilePath))
                throw new FileNotFoundException("File: " + processFilePath + " is not exist");

            var startInfo = new ProcessStartInfo(processFilePath)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas",
            };

            // Null, empty or whitespace arguments leave Arguments unset.
            if (!string.IsNullOrWhiteSpace(arguments))
                startInfo.Arguments = arguments;

            var p = new Process()
            {
                StartInfo = startInfo
            };
            p.Start();
            // The caller owns the returned Process and is responsible for disposing it.
            return p;
        }
    }
}
