/*
 * Starts and stops the plug-in inside iikoFront. The constructor builds an Autofac container from
 * the assembly's own classes and publishes it as PluginContext.Container. It then creates the
 * classes marked Precreation, makes ReactiveUI resolve views from the container, adds the SailPlay
 * buttons and sends the nomenclature. Dispose tears the container down and clears the shared
 * reference. Services outside Plugin.App.Wpf are singletons, WPF classes are created anew on each
 * resolve, and the SailPlay clients read their account from the saved settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Clients.SailPlay;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.App.Wpf.Helpers;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Splat;

namespace Plugin.App
{
    /// <summary>
    /// Плагин SailPlay: iikoFront создаёт его при запуске и освобождает при остановке.
    /// </summary>
    public sealed class SailPlayPlugin : IFrontPlugin
    {
        private readonly IContainer _container;

        public SailPlayPlugin()
        {
            _container = BuildContainer();
            // This is set before anything is resolved, so classes created below that read
            // PluginContext.Container find it.
            PluginContext.Container = _container;

            var logger = _container.Resolve<ILogger>();
            // Resolving these classes creates them at start-up instead of on first use; the
            // returned instances are not kept here.
            foreach (var type in PluginTypes().Where(type => type.IsDefined(typeof(PrecreationAttribute), false)))
                _container.Resolve(type);

            // ReactiveUI registers its defaults first, the plug-in's own after them.
            _ = RxApp.TaskpoolScheduler;
            // Splat returns the last registration for a service, so the two registrations that
            // follow override ReactiveUI's default view locator and resource service.
            new ReactiveUI.Wpf.Registrations().Register((factory, type) => Locator.CurrentMutable.Register(factory, type));
            // Views are found as IViewFor<TViewModel> in the container, so they can take
            // constructor parameters.
            Locator.CurrentMutable.RegisterConstant(new ContainerViewLocator(), typeof(IViewLocator));
            Locator.CurrentMutable.Register(() => _container.Resolve<SimpleResourceService>(), typeof(ResourceService));

            var operations = FrontServices.Operations;
            // IViewService is resolved on each click, not when the button is added.
            operations.AddButtonToOrderEditScreen("SailPlay", (viewManager, operationService, order) =>
                _container.Resolve<IViewService>().ShowActionChoiceDialog(viewManager, operationService, order));
            operations.AddButtonToPluginsMenu("SailPlay", viewManager =>
                _container.Resolve<IViewService>().ShowSailPlayConfigurator(viewManager));

            // If the nomenclature send fails, the error is logged and the plug-in still starts.
            try
            {
                _container.Resolve<ISailPlayBasketService>().SendNomenclature();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
            logger.Information("SailPlay plug-in {Version} started", GeneralConstantsService.Version);
        }

        public void Dispose()
        {
            // Disposing the container disposes the disposable components it created, but not the
            // FrontServices instances, which are registered as externally owned.
            _container.Dispose();
            // Cleared afterwards so that PluginContext.Container no longer points at a disposed
            // container.
            PluginContext.Container = null;
        }

        private static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            var types = PluginTypes();

            // The split is by namespace: everything outside Plugin.App.Wpf is a single shared
            // instance, while WPF view models and views get a new instance for each resolve.
            builder.RegisterTypes(types.Where(type => !type.Namespace.StartsWith("Plugin.App.Wpf")).ToArray())
                .AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterTypes(types.Where(type => type.Namespace.StartsWith("Plugin.App.Wpf")).ToArray())
                .AsSelf().AsImplementedInterfaces().InstancePerDependency();
            // Code that asks for the base configuration service, including Account, gets the
            // SailPlayPluginConfigurationService singleton.
            builder.Register(context => context.Resolve<SailPlayPluginConfigurationService>())
                .As<BaseConfigurationService<SailPlayPluginConfig>>();

            builder.RegisterInstance(FrontServices.Operations).ExternallyOwned();
            builder.RegisterInstance(FrontServices.Notifications).ExternallyOwned();
            builder.RegisterInstance(FrontServices.Integration).ExternallyOwned();
            builder.RegisterType<DialogNotifyService>().AsSelf().As<IDialogNotifyService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            // Each client gets a delegate rather than a fixed account, and the delegate reads the
            // settings every time it is invoked.
            builder.Register(context => new BasketClient(Account(context))).As<IBasketClient>().SingleInstance();
            builder.Register(context => new UsersClient(Account(context))).As<IUsersClient>().SingleInstance();
            builder.Register(context => new PurchasesClient(Account(context))).As<IPurchasesClient>().SingleInstance();
            builder.RegisterInstance(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())))).As<IAppCache>();
            // Log files go to a logs folder under iikoFront's configuration folder, with one file
            // per day.
            builder.RegisterInstance(new LoggerConfiguration()
                .WriteTo.File(Path.Combine(FrontServices.Integration.ConfigurationFolder, "logs", "sailplay-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger()).As<ILogger>();
            // The credentials come from signing in once, on first resolve, with the plug-in's own
            // PIN, and are registered as the type AuthenticateByPin returns; this needs a front
            // user with that PIN.
            builder.Register(context => context.Resolve<IOperationService>()
                .AuthenticateByPin(context.Resolve<IGeneralConstantsService>().IikoUserPin)).SingleInstance();

            return builder.Build();
        }

        /// <summary>
        /// Учётная запись SailPlay из настроек плагина, читается при каждом вызове.
        /// </summary>
        private static Func<SailPlayConfig> Account(IComponentContext context)
        {
            // The configuration service is resolved once, when the client is built, and the
            // returned delegate calls Get on each invocation.
            var configurationService = context.Resolve<BaseConfigurationService<SailPlayPluginConfig>>();
            return () => configurationService.Get().FirstSailPlayAccount;
        }

        /// <summary>
        /// Классы плагина, которые загружаются: представления WPF не загружаются там, где WPF нет.
        /// </summary>
        private static Type[] PluginTypes()
        {
            Type[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException when some types cannot be loaded,
                // for example when an assembly they depend on is absent.
                types = typeof(SailPlayPlugin).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Only the types that did load are kept, and the failed ones come back as null.
                types = ex.Types.Where(type => type != null).ToArray();
            }
            // Keeps concrete, top-level, non-compiler-generated classes under Plugin.App. but
            // outside Models; the dot excludes SailPlayPlugin itself, and Models classes such as
            // AddProductItem are never registered.
            return types.Where(type => type.IsClass && !type.IsAbstract && type.Namespace != null && Loads(type)
                                       && type.Namespace.StartsWith("Plugin.App.")
                                       && !type.Namespace.StartsWith("Plugin.App.Models")
                                       && !type.IsDefined(typeof(CompilerGeneratedAttribute), false)
                                       && !type.IsNested)
                .ToArray();
        }

        /// <summary>
        /// Классы с полями типов WPF не загружаются там, где WPF нет.
        /// </summary>
        private static bool Loads(Type type)
        {
            try
            {
                // IsAssignableFrom is always true for a type's own interfaces, so this check only
                // forces those interfaces to load.
                return type.GetInterfaces().All(service => service.IsAssignableFrom(type));
            }
            catch (TypeLoadException)
            {
                // A class whose interfaces cannot be loaded is left out of the container.
                return false;
            }
        }
    }
}
