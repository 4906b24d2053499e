using LorsaLin.AppAssist.Entities;
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssistClient
{
    internal sealed class ConfigurationWrapperDSL
    {
        public static ConfigurationDTO GetConfiguration()
        {
            var configurationDto = ConfigurationDSL.Instance.GetConfiguration();
            
            return configurationDto;
        }
        
        public static void UpdateSlientPrint(bool isEnabled)
        {
            ConfigurationDSL.Instance.UpdateSlientPrint(isEnabled);
        }
    }
}
