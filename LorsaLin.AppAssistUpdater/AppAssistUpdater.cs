/*
 * Stops a Windows service and kills desktop client processes, waits three seconds, then moves
 * every file from the Updates subfolder beside the executable into the executable's own folder.
 * The finally block asks for the service to be started again even when the move throws, and the
 * exception still propagates to the caller. StartOrStopService acts only when the service's
 * current status differs from the one requested. Shared state is limited to the constant service
 * name and the application base directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace LorsaLin.AppAssistUpdater
{
    internal class AppAssistUpdater
    {
        private const string serviceName = "CYTELOR App Assist";
        internal void RestartService()
        {
            try
            {
                // for restarting applications and service
                OpenOrCloseApps(false);
                // Kill does not wait for processes to exit, so this pause gives stopped processes
                // time to release files before they are overwritten.
                Task.Delay(3000).Wait();
                // for moving updated files
                MoveUpdatedFiles();
            }
            finally
            {
                // Runs whether or not MoveUpdatedFiles threw, so a failed copy still leaves the
                // service requested to run.
                OpenOrCloseApps(true);
            }
        }

        /// <summary>
        /// With false the service is stopped first and client processes are killed afterwards; with
        /// true only the service is started.
        /// </summary>
        private void OpenOrCloseApps(bool toOpen)
        {
            var requiredStatusForService = ServiceControllerStatus.Stopped;
            if (toOpen)
            {
                requiredStatusForService = ServiceControllerStatus.Running;
            }

            StartOrStopService(requiredStatusForService);
            if (!toOpen)
            {
                OpenOrCloseNTAppDesktop(toOpen);
            }
        }

        /// <summary>
        /// Returns the status read after acting; a start is not awaited, so the result may still be
        /// a pending state rather than Running.
        /// </summary>
        private ServiceControllerStatus StartOrStopService(ServiceControllerStatus requiredStatus)
        {
            ServiceController serviceController = null;
            try
            {
                // A construction failure is swallowed and leaves serviceController null, which
                // skips the status change below.
                serviceController = new ServiceController(serviceName);
            }
            catch
            {
            }

            if (serviceController != null)
            {
                // find required status
                if (serviceController.Status != requiredStatus)
                {
                    // Requested statuses other than Running and Stopped match no case and change
                    // nothing.
                    switch (requiredStatus)
                    {
                        case ServiceControllerStatus.Running:
                            serviceController.Start();
                            break;
                        case ServiceControllerStatus.Stopped:
                            serviceController.Stop();
                            // Blocks with no timeout until the service reports Stopped.
                            serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                            break;
                    }
                }
            }

            using (serviceController)
                return serviceController.Status;
        }

        private void OpenOrCloseNTAppDesktop(bool toOpen)
        {
            if (toOpen)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorsaLin.AppAssistClient.exe");
                if (!File.Exists(path))
                {
                    return;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(path);
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                startInfo.ErrorDialog = false;
                startInfo.Verb = "runas";
                Process.Start(startInfo);
            }
            else
            {
                // Matches on process name without the .exe extension, so every running instance is
                // killed.
                var processes = Process.GetProcesses().Where(x => x.ProcessName == "LorsaLin.AppAssistClient")?.ToArray();
                if (processes != null && processes.Length != 0)
                {
                    foreach (var p in processes)
                    {
                        p.Kill();
                    }
                }
            }

        }

        private void MoveUpdatedFiles()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates");
            String destFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(source))
            {
                // Enumerates only the top level of Updates, so files in subfolders are not moved.
                IEnumerable<String> files = new DirectoryInfo(source).EnumerateFiles("*.*").Select(f => f.FullName);

                foreach (var file in files)
                {
                    // Copies with overwrite before deleting, so if a copy throws the source stays
                    // in Updates for a later run.
                    File.Copy(file, Path.Combine(destFolder, Path.GetFileName(file)), true);
                    File.Delete(file);
                }
            }
        }
    }
}
