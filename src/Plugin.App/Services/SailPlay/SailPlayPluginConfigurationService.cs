/*
 * Supplies the SailPlay plugin settings through the shared base configuration service, using its
 * base and local file names. Every load upgrades the first account's server address to HTTPS. When
 * a default configuration is needed, it has an empty first account, a default-constructed second
 * account and the four feature flags set to true.
 */
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    
    /// <inheritdoc />
    public sealed class SailPlayPluginConfigurationService : BaseConfigurationService<SailPlayPluginConfig>
    {
        public SailPlayPluginConfigurationService(
            IPluginIntegrationService integrationService,
            IAppCache appCache,
            ILogger logger) : base(integrationService, appCache, logger)
        {
        }
        
        protected override string BaseConfigFileName => "base.sailplay_plugin_config.xml";
        protected override string ConfigFileName => "sailplay_plugin_config.xml";

        /// <inheritdoc />
        public override SailPlayPluginConfig Load()
        {
            var config = base.Load();

            // Заменяет http на https для безболезненного обновления версии
            config.FirstSailPlayAccount.Server = config.FirstSailPlayAccount.Server.Replace("http://", "https://");
            
            return config;
        }
        
        /// <summary>
        /// Получить стандартную конфигурацию плагина
        /// </summary>
        protected override SailPlayPluginConfig GetDefaultConfig()
        {
            // The pin code and department fields start empty, and the second account keeps
            // whatever its own constructor sets.
            return new SailPlayPluginConfig
            {
                FirstSailPlayAccount = new Clients.SailPlay.Models.SailPlayConfig
                {
                    Server = "https://sailplay.ru",
                    PinCode = "",
                    StoreDepartmentId = "",
                    StoreDepartmentKey = "",
                },
                SecondSailPlayAccount = new Clients.SailPlay.Models.SailPlayConfig(),
                IsBonusesUse = true,
                PrintAdditionalInformation = true,
                AutoShowLoyalty = true,
                DarkMode = true,
                RangeCountCharCardNumber = "10",
            };
        }
    }
}
