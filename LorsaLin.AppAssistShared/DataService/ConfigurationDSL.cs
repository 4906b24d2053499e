/*
 * Reads and writes single settings in Configuration.xml, a file in the application's base
 * directory, through one shared instance. Every getter reopens and parses the file, finds a child
 * element of the root by key name and converts its text. Every update reloads the file, changes or
 * appends that element and saves the whole document. A missing file raises ApplicationException,
 * and so does a missing element on reads; only GetAllowedOrigins and GetTimerIntervalInMinutes
 * catch it.
 */
using LorsaLin.AppAssist;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using LorsaLin.AppAssist.Entities;

namespace LorsaLin.AppAssistShared
{
    public class ConfigurationDSL
    {
        private readonly Helper_ILogger logger;

        /// <summary>
        /// Each key is the text of its own identifier and must match a child element name under the
        /// XML root exactly, since XPath names are case-sensitive.
        /// </summary>
        private const string CurrentVersion = nameof(CurrentVersion);
        private const string DownloadUrl = nameof(DownloadUrl);
        private const string LastModifiedDate = nameof(LastModifiedDate);
        private const string UpdateTimeIntervalInHours = nameof(UpdateTimeIntervalInHours);
        private const string SilentPrintEnabled = nameof(SilentPrintEnabled);
        private const string BaseLogDirectoryPath = nameof(BaseLogDirectoryPath);
        private const string AllowedOrigins = nameof(AllowedOrigins);

        private readonly string configurationPath;

        public static ConfigurationDSL Instance { get; } = new ConfigurationDSL();



        private ConfigurationDSL()
        {
            configurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
            // The logger reads its base log directory back from this instance only when it first
            // writes, so creating it here does not re-enter construction.
            logger = Helper_LoggerFacade.GetLogger(GetType().Name);
        }
        
        public string GetVersion()
        {
            return GetConfigurationValue<string>(CurrentVersion);
        }
        
        public bool GetSilentPrintIsEnabled()
        {
            // A missing key still throws. Text other than "true" or "false" (case ignored) leaves
            // the result false.
            bool.TryParse(GetConfigurationValue<string>(SilentPrintEnabled), out bool IsEnabled);
            return IsEnabled;
        }

        public string GetBaseLogDirectoryPath()
        {
            return GetConfigurationValue<string>(BaseLogDirectoryPath);
        }

        /// <summary>
        /// The web origins that may call the service, comma separated; "*" (also when the key is missing) lets every origin call it.
        /// </summary>
        public string GetAllowedOrigins()
        {
            // ValidateConfigurationPath also throws ApplicationException, so a missing file yields
            // "*" as well. A present but empty element yields an empty string.
            try
            {
                return GetConfigurationValue<string>(AllowedOrigins).Trim();
            }
            catch (ApplicationException)
            {
                return "*";
            }
        }

        /// <summary>
        /// Return the production download url.
        /// If the configured DownloadUrl differs from it, Configuration.xml is updated.
        /// </summary>
        /// <returns>Production Url</returns>
        public string GetBaseDownloadUrl()
        {
            const string ProductionUrl = "https://downloads.example";

            //Get the config download url
            var configDownloadUrl = GetConfigurationValue<string>(DownloadUrl);
            
            // The comparison ignores letter case, so the file is rewritten only when the stored
            // value is blank or really differs. Repeated calls normally do no write.
            if (string.IsNullOrWhiteSpace(configDownloadUrl) || configDownloadUrl.ToLower() != ProductionUrl.ToLower())
            {
                UpdateConfigurationValue(DownloadUrl, ProductionUrl);
            }

            return ProductionUrl;
        }
        

        public int GetTimerIntervalInMinutes()
        {
            try
            {
                float updateTimeIntervalInHours = GetConfigurationValue<float>(UpdateTimeIntervalInHours);
                // Hours become whole minutes by truncation: 1.5 gives 90 and 0.01 gives 0. Zero,
                // negative values and unconvertible text (which converts to 0) give 120.
                return updateTimeIntervalInHours > 0 ? (int)(updateTimeIntervalInHours * 60) : 120;
            }
            catch(Exception exception)
            {
                // Reached when the file or key is missing; the fallback here is 60, not the 120
                // used for non-positive values.
                logger.Log(exception, "GetTimerIntervalInMinutes");
                return 60;
            }
        }

        

        private T GetConfigurationValue<T>(string key)
        {
            ValidateConfigurationPath();
            XmlDocument document = new XmlDocument();
            document.Load(configurationPath);
            var node = document.DocumentElement.SelectSingleNode(key);
            if (node == null)
            {
                throw new ApplicationException($"Configuration key {key} is missing");
            }

            var value = node.InnerText;

            // Conversion failures do not throw: unparseable text yields default(T), for example 0
            // for float.
            return Helper_Converter.GetValueOrDefault<T>(value);
        }

        public void UpdateVersion(string version)
        {
            UpdateConfigurationValue(CurrentVersion, version);
            UpdateConfigurationValue(LastModifiedDate, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void UpdateSlientPrint(bool isEnabled)
        {
            UpdateConfigurationValue(SilentPrintEnabled, isEnabled.ToString());
            UpdateConfigurationValue(LastModifiedDate, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private void UpdateConfigurationValue(string key, string value)
        {
            ValidateConfigurationPath();
            XmlDocument document = new XmlDocument();
            document.Load(configurationPath);
            var node = document.DocumentElement.SelectSingleNode(key);
            // A missing key is appended as a new child of the root, so an update can add elements
            // to the file.
            if (node == null)
            {
                var element = document.CreateElement(key);
                element.InnerText = value;
                document.DocumentElement.AppendChild(element);
            }
            else
            {
                node.InnerText = value;
            }

            // Each call saves the whole document, so UpdateVersion runs two separate load-and-save
            // cycles. The first change stays saved if the second fails.
            document.Save(configurationPath);
        }

        private void ValidateConfigurationPath()
        {
            if (!File.Exists(configurationPath))
            {
                throw new ApplicationException("Configuration xml is missing");
            }
        }

        public ConfigurationDTO GetConfiguration()
        {
            ValidateConfigurationPath();

            XmlDocument document = new XmlDocument();
            document.Load(configurationPath);

            // XmlSerializer skips elements that have no matching DTO property, such as
            // AllowedOrigins or LastModifiedDate, instead of failing.
            var serializer = new XmlSerializer(typeof(ConfigurationDTO), new XmlRootAttribute("Configuration"));
            using (TextReader reader = new StringReader(document.DocumentElement.OuterXml))
            {
                return (ConfigurationDTO)serializer.Deserialize(reader);
            }
        }
    }
}
