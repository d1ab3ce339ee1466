/*
 * Singleton localization service for plugin keys. The static constructor creates the only instance
 * and registers it with PluginLocalizationShell, so the first use of this class also wires up the
 * shell.
 */
using Thorlabs.FW102C.Shared.Localization;

namespace Thorlabs.FW102C.Plugin.Localization
{
    public class PluginLocalizationService: LocalizationServiceTemplate<PluginLocalziationKey>
    {
        private static PluginLocalizationService instance;

        private PluginLocalizationService() : base()
        {

        }

        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.ResiterService(instance);
        }

        public static PluginLocalizationService GetInstance() => instance;
    }
}
