/*
 * Holds all settings read in one pass from the configuration XML; each property fills only from an
 * element with exactly its name.
 */
namespace LorsaLin.AppAssist.Entities
{
    public class ConfigurationDTO
    {
        public string DownloadUrl { get; set; }

        public string CurrentVersion { get; set; }

        public float UpdateTimeIntervalInHours { get; set; }
        
        public string SilentPrintEnabled { get; set; }

        public string BaseLogDirectoryPath { get; set; }

    }
}
