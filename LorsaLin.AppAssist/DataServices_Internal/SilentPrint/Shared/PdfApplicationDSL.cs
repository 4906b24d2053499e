/*
 * Locates a PDF reader executable used for printing by checking a fixed list of install paths
 * under the Program Files folder.
 */
using System;
using System.IO;
using System.Linq;

namespace LorsaLin.AppAssist
{
    internal class PdfApplicationDSL
    {
        /// <summary>
        /// The paths are tried in list order and the first that exists is returned. When none
        /// exists an ApplicationException is thrown, which PrintByConsole catches and logs as a
        /// failed print.
        /// </summary>
        internal static string GetPdfApplicationPath()
        {
            string[] foxitPaths = {
                 Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ProgramFiles),@"Foxit Software\Foxit Reader\FoxitReader.exe"),
                 Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ProgramFiles),@"Foxit Software\Foxit Reader\Foxit Reader.exe"),
                  Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ProgramFiles),@"Foxit Software\Foxit Pdf Reader\FoxitPdfReader.exe")
             };

            foreach (var item in foxitPaths)
                if (!string.IsNullOrWhiteSpace(item) && File.Exists(item))
                    return item;

            throw new ApplicationException("Foxit reader is not installed in this machine, please install it then re-try again");
        }

        private string GetAdopeReaderPath()
        {
            string adobeLocationByProgramFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Adobe");
            if (Directory.Exists(adobeLocationByProgramFile))
            {
                var directories = Directory.GetDirectories(adobeLocationByProgramFile, "Reader *", SearchOption.TopDirectoryOnly);
                if (directories != null && directories.Length > 0)
                    foreach (var directory in directories.OrderByDescending(x => x))
                    {
                        string path = Path.Combine(directory, @"Reader\AcroRd32.exe");
                        if (File.Exists(path))
                            return path;
                    }
            }
            return null;
        }
    }
}
