// Stand-in for the maker's plug-in SDK: a plug-in's configuration kept as XML in the front's configuration folder.
using System;
using System.IO;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;
        private readonly Subject<T> _changed = new Subject<T>();

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        /// <summary> The configuration shipped with the plug-in, read when the plug-in's own file is missing. </summary>
        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }
        protected abstract T GetDefaultConfig();

        /// <summary> Pushes the configuration each time it is saved. </summary>
        public IObservable<T> Changed => _changed;

        private string CacheKey => GetType().FullName;

        public virtual T Load()
        {
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName })
            {
                var path = Path.Combine(_integrationService.ConfigurationFolder, fileName);
                if (!File.Exists(path))
                    continue;
                try
                {
                    using (var stream = File.OpenRead(path))
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to read the configuration {Path}", path);
                }
            }
            return GetDefaultConfig();
        }

        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        public void Save(T config)
        {
            using (var stream = File.Create(Path.Combine(_integrationService.ConfigurationFolder, ConfigFileName)))
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            _appCache.Remove(CacheKey);
            _changed.OnNext(Get());
        }
    }
}
