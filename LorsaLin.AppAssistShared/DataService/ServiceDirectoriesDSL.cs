/*
 * Supplies directory paths under the application's base directory through one shared instance, and
 * creates each directory whenever its path is read. GuranteeDirectories also applies
 * Helper_Directory's access rule to the ServiceConsole directory, at most once per process after
 * it succeeds.
 */
using LorsaLin.AppAssist;
using System;
using System.IO;

namespace LorsaLin.AppAssistShared
{
    public class ServiceDirectoriesDSL
    {
        public static ServiceDirectoriesDSL Instance { get; } = new ServiceDirectoriesDSL();

        private bool IsDirectoriesGuranteedBefore = false;

        private ServiceDirectoriesDSL()
        {
        }



        public void GuranteeDirectories()
        {
            // Double-checked test. The outer check skips locking after the first success. The
            // inner check stops a thread that waited on the lock from applying the rule a second
            // time.
            if (!IsDirectoriesGuranteedBefore)
            {
                lock (this)
                {
                    if (!IsDirectoriesGuranteedBefore)
                    {
                        Helper_Directory.GuranteeDirectories(new string[]
                        {
                            ServiceConsoleInfoPath
                        });
                        // Set only after the rule is applied, so an exception there leaves it
                        // false and the next call retries.
                        IsDirectoriesGuranteedBefore = true;
                    }
                }
            }
        }

        public string ServiceConsoleInfoPath
        {
            get
            {
                string serviceConsoleInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceConsole");
                if (!Directory.Exists(serviceConsoleInfoPath))
                {
                    Directory.CreateDirectory(serviceConsoleInfoPath);
                }
                return serviceConsoleInfoPath;
            }
        }

        public string UpdateDirectoryPath
        {
            get
            {
                string updatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates");
                if (!Directory.Exists(updatePath))
                {
                    Directory.CreateDirectory(updatePath);
                }
                return updatePath;
            }
        }
    }
}
