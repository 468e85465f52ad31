/*
 * Resource service whose dark-theme choice follows the DarkMode flag in the plugin configuration.
 */
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;

namespace Plugin.App.Services
{
    /// <inheritdoc />
    public class SimpleResourceService : ResourceService
    {
        private readonly BaseConfigurationService<SailPlayPluginConfig> _config;

        public SimpleResourceService(BaseConfigurationService<SailPlayPluginConfig> config)
        {
            _config = config;
            Load();
        }
        
        /// <summary>
        /// This property reads the current configuration on each access, so it reflects the latest
        /// DarkMode value.
        /// </summary>
        protected override bool IsDarkTheme => _config.Get().DarkMode;
    }
}
