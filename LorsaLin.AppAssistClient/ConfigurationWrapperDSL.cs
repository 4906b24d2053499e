/*
 * Static pass-through that lets the window read the configuration and switch silent printing
 * through the shared ConfigurationDSL instance.
 */
using LorsaLin.AppAssist.Entities;
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssistClient
{
    internal sealed class ConfigurationWrapperDSL
    {
        public static ConfigurationDTO GetConfiguration()
        {
            return ConfigurationDSL.Instance.GetConfiguration();
        }
        
        public static void UpdateSlientPrint(bool isEnabled)
        {
            ConfigurationDSL.Instance.UpdateSlientPrint(isEnabled);
        }
    }
}
