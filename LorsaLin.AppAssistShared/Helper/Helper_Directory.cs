/*
 * Prepares directories: creates them, grants the Everyone group read, execute and write access on
 * Windows, and can delete files left untouched for over an hour.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LorsaLin.AppAssistShared
{
    public class Helper_Directory
    {
        public static string Create(string directoryPath, bool isToBeCleaned)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            GuranteeDirectories(new string[] { directoryPath });

            if (isToBeCleaned)
            {
                Clean(directoryPath);
            }


            return directoryPath;
        }

        /// <summary>
        /// Deletes the file more than one hour
        /// </summary>
        public static void Clean(string path)
        {
            if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
            {
                // Only top-level files are checked, by last write time, against a cutoff
                // recomputed for each file during enumeration. At 10:30, a file written at 09:15
                // is deleted and one written at 09:45 is kept.
                var tobeDeletedFiles = Directory.EnumerateFiles(path).Where(x => File.GetLastWriteTime(x) < DateTime.Now.AddHours(-1));
                foreach (var file in tobeDeletedFiles)
                {
                    try
                    {
                        // Failures such as a locked file are ignored, so the remaining files are
                        // still processed.
                        File.Delete(file);
                    }
                    catch { }
                }
            }
        }
        public static void GuranteeDirectories(string[] directoriesPath)
        {
            // On other platforms nothing is changed and no error is raised.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            // The group is found by its well-known SID and translated to the local account name,
            // so this works even where the group's display name is localized.
            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            NTAccount allUsers = everyone.Translate(typeof(NTAccount)) as NTAccount;
            String allUserGroup = allUsers.ToString();

            // No inheritance flags are given, so the rule covers only the directory itself and is
            // not inherited by its files or subdirectories.
            FileSystemAccessRule Rule = new FileSystemAccessRule(allUserGroup, FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow);
            DirectorySecurity DirSecurity = new DirectorySecurity();
            DirSecurity.AddAccessRule(Rule);

            foreach (var directoryPath in directoriesPath)
            {
                Directory.SetAccessControl(directoryPath, DirSecurity);

            }


        }

    }
}
