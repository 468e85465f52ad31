using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services {
    /// <summary>
    /// Сервис, дающий общие настройки для плагина.
    /// Рекомендуем заполнить этот сервис в первую очередь перед разработкой основной логики, 
    /// для быстрой настройки дополнительных зависимостей.
    /// </summary>
    public sealed class GeneralConstantsService : IGeneralConstantsService {
        /// <summary>
        /// Change the licence id only here, since PluginLicenseModuleId returns this constant.
        /// </summary>
        public const int PluginLicense = 21016318;
        public int PluginLicenseModuleId => PluginLicense;
        /// <summary>
        /// Пользователь, от имени которого выполняются запросы в API iiko.
        /// Может быть создан в подсистеме "Управление доступом" (в этом случае PIN может быть длиной до 6 символов) 
        /// или заведен в виде сотрудника на точке (тогда длина PIN-кода не менее 6 символов).
        /// </summary>
        public string IikoUserPin => "<IIKO_USER_PIN>";
        /// <summary>
        /// Версия продукта, который будет показываться в самом плагине.
        /// Необходимо для обратной связи с клиентом, чтобы понимать какая версия у него установлена.
        /// </summary>
        public const string Version = "0.2.1.132";
        /// <summary>
        /// Version is const, so assemblies that reference it get its value copied in when they are
        /// compiled. Rebuild them after changing it.
        /// </summary>
        public string ReleaseVersion => Version;
        /// <summary>
        /// Ссылка на Sentry DSN.
        /// Если плагин используется только на одной сборке, то можно указать также жестко.
        /// В противном случае рекомендуем параметризировать.
        /// Для production-сборок его указывать не нужно.
        /// </summary>
        public string SentryDsn => "https://<SENTRY_KEY>@sentry.braleria.example/73";
        /// <summary>
        /// Ссылка на сайт кибаны. Открывается в кнопке на плагине при входе в него админа. 
        /// </summary>
        public string ElkUrl => "https://crm4rest.elk.braleria.example";
        /// <summary>
        /// Указывает на то, что сборка используется только внутри компании для тестирования.
        /// Оно будет указываться в SentryDSN, а также в некоторых других местах для быстрой идентификации среди прочих сборок.
        /// </summary>
        public string ProjectName => "iiko-braleria-sailplay";
        /// <summary>
        /// Reported together with ProjectName and ReleaseVersion to tell this build apart from
        /// other builds.
        /// </summary>
        public string ReleaseType => "official";
    }
}
