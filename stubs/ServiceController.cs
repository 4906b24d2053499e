// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController): only what the updater calls.
// It acts on the service as the README starts it: mono-service on LorsaLin.AppAssistService.exe in this folder,
// with the lock file LorsaLin.AppAssistService.lock beside it, which holds the service's process id.
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
    }

    public class ServiceController : IDisposable
    {
        private static readonly string ServicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorsaLin.AppAssistService.exe");
        private static readonly string LockFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorsaLin.AppAssistService.lock");

        /// <summary>
        /// Unlike the real class, this stub ignores the name and always drives the process named in
        /// the lock file.
        /// </summary>
        public ServiceController(string name)
        {
        }

        public ServiceControllerStatus Status => GetServiceProcess() != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        /// <summary>
        /// Unlike the real Start, this one waits up to about ten seconds for that process to
        /// appear.
        /// </summary>
        public void Start()
        {
            using (Process.Start(new ProcessStartInfo("mono-service", $"-d:\"{AppDomain.CurrentDomain.BaseDirectory}\" -l:\"{LockFilePath}\" \"{ServicePath}\"") { UseShellExecute = false })) { }
            for (int i = 0; i < 100 && GetServiceProcess() == null; i++)
                Threading.Thread.Sleep(100);
        }

        public void Stop()
        {
            var process = GetServiceProcess();
            if (process == null)
                return;
            using (var kill = Process.Start(new ProcessStartInfo("kill", process.Id.ToString()) { UseShellExecute = false }))
                kill.WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Threading.Thread.Sleep(100);
        }

        public void Dispose()
        {
        }

        private static Process GetServiceProcess()
        {
            try
            {
                var process = Process.GetProcessById(int.Parse(File.ReadAllText(LockFilePath).Trim()));
                return process.HasExited ? null : process;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
