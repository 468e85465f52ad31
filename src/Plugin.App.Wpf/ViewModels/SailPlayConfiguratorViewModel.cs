/*
 * Edits the SailPlay plugin settings in a WPF view. When the view model is built, it loads the
 * stored config from the configuration service into bindable properties. After the user edits
 * them, the save command validates the card-number range, checks admin rights, writes a new config
 * and closes the window. Loading runs on the UI scheduler so the reactive setters notify bindings
 * there. Saving runs as a separate task and reaches the view through the host screen's dispatcher.
 * Failures are reported only to the logger.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Clients.SailPlay.Models;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.Validators;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using Resto.Front.Api.UI;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;

namespace Plugin.App.Wpf.ViewModels
{
    public class SailPlayConfiguratorViewModel : ReactiveObject, IRoutableViewModel, INotifyPropertyChanged, IEnableLogger
    {

        /// <summary>
        /// Holds the subscriptions to both commands' exception streams, made in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        /// <summary>
        /// Its token is handed to the initial load started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Last config read by LoadConfig; saving builds a fresh object from the properties rather
        /// than changing this one.
        /// </summary>
        private SailPlayPluginConfig _config;

        [Reactive]
        public string Server { get; set; }
        [Reactive]
        public string PinCode { get; set; }
        [Reactive]
        public string StoreDepartmentId { get; set; }
        [Reactive]
        public string StoreDepartmentKey { get; set; }
        [Reactive]
        public bool IsBonusesUse { get; set; }
        [Reactive]
        public bool PrintAdditionalInformation { get; set; }
        [Reactive]
        public bool AutoShowLoyalty { get; set; }
        /// <summary>
        /// Free text such as "16" or "12-19", checked only when saving.
        /// </summary>
        [Reactive]
        public string RangeCountCharCardNumber { get; set; }

        /// <summary>
        /// Comma-separated tags such as "vip,new", joined from the stored list on load and split
        /// back into a list on save.
        /// </summary>
        [Reactive]
        public string TagsList { get; set; }

        [Reactive]
        public bool DarkMode { get; set; }

        public SailPlayConfiguratorViewModel(
            ILogger logger,
            IDialogService dialogService,
            BaseConfigurationService<SailPlayPluginConfig> configurationService,
            IViewManager viewManager,
            IScreen screen
            )
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _logger = logger;
            _dialogService = dialogService;

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfigObservable);

            CompositeDisposable disposer = new CompositeDisposable();

            // ReactiveUI routes command exceptions to ThrownExceptions; subscribing here keeps
            // them from reaching the default exception handler, so a failed load is only logged.
            disposer.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            disposer.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            _disposables = disposer;

            // Loading starts at construction, so the properties are filled without the view
            // invoking the command.
            LoadConfigCommand.Execute().RunAsync(_tokenSource.Token);
        }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen with a view; with any other screen, reading
        /// this throws a NullReferenceException.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "SailPlayConfiguratorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        /// <summary>
        /// Each read builds a new command that closes the host window.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);

        /// <summary>
        /// Runs on the main-thread scheduler so each setter below raises its change notification on
        /// the UI thread. Only the first account is shown; the second account's values are not
        /// loaded.
        /// </summary>
        public IObservable<Unit> LoadConfig() => Observable.Start(() =>
        {
            _config = _configurationService.Load();
            Server = _config.FirstSailPlayAccount.Server;
            PinCode = _config.FirstSailPlayAccount.PinCode;
            StoreDepartmentId = _config.FirstSailPlayAccount.StoreDepartmentId;
            StoreDepartmentKey = _config.FirstSailPlayAccount.StoreDepartmentKey;
            // A stored list ["vip","new"] becomes "vip,new" for editing.
            TagsList = string.Join(",", _config.TagList);
            RangeCountCharCardNumber = _config.RangeCountCharCardNumber;
            IsBonusesUse = _config.IsBonusesUse;
            PrintAdditionalInformation = _config.PrintAdditionalInformation;
            AutoShowLoyalty = _config.AutoShowLoyalty;
            DarkMode = _config.DarkMode;
        }, RxApp.MainThreadScheduler);

        public void SaveConfig()
        {
            try
            {
                // The pattern accepts only digits, or digits on both sides of one dash. "16" and
                // "12-19" pass, and so do "12-" and an empty value, because each digit group may
                // be empty. "a" or "1-2-3" fail.
                RangeCountCharValidator rangeCountCharValidator = new RangeCountCharValidator("^[\\d]*$|^[\\d]*-[\\d]*$");
                var validationResult = rangeCountCharValidator.Validate(RangeCountCharCardNumber);
                if (!validationResult.IsValid)
                {
                    _dialogService.ShowNotification("Ошибка", $"Не корректно указана настройка количества символов для номера карты {RangeCountCharCardNumber}, допустимы только цифры, диапозон указываеться через '-'", "Назад");
                    // Invalid input ends the save before the permission check, so nothing is
                    // written.
                    return;
                }

                // Saving needs an administrator; otherwise the else branch only shows a message.
                if (ViewManager.CheckAdminPermission())
                {
                    try
                    {
                        // Built from the current properties, with the second account written as an
                        // empty SailPlayConfig, so whatever it held before is replaced. Tags are
                        // split on commas with empty pieces dropped: "vip,,new" saves as
                        // ["vip","new"]. Spaces are kept, so "a, b" gives "a" and " b".
                        _configurationService.Save(new SailPlayPluginConfig
                        {
                            FirstSailPlayAccount = new SailPlayConfig
                            {
                                Server = Server,
                                PinCode = PinCode,
                                StoreDepartmentId = StoreDepartmentId,
                                StoreDepartmentKey = StoreDepartmentKey
                            },
                            SecondSailPlayAccount = new SailPlayConfig(),
                            RangeCountCharCardNumber = RangeCountCharCardNumber,
                            TagList = TagsList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                            IsBonusesUse = IsBonusesUse,
                            PrintAdditionalInformation = PrintAdditionalInformation,
                            AutoShowLoyalty = AutoShowLoyalty,
                            DarkMode = DarkMode
                        });
                        _dialogService.ShowNotification("Настройка завершена успешно".ToUpper(), "Теперь вы можете использовать возможности системы лояльности SailPlay на iiko", "хорошо".ToUpper());
                        // The window closes only after a successful write, through the dispatcher
                        // because SaveConfig runs as a separate task.
                        Dispatcher.Invoke(() => (HostScreen as AppRouterScreen).View.Close());
                    }
                    catch (Exception ex)
                    {
                        // A failed write is only logged; the window stays open with the entered
                        // values.
                        _logger.Error(ex, ex.Message);
                    }

                }
                else
                {
                    Dispatcher.Invoke(() => _dialogService.ShowNotification("Ошибка", $"Для сохранения данных необходимо использовать пин код пользователя с правами администратора.", "Назад"));
                }

            }
            catch (Exception ex)
            {
                // Logs failures from validation, the permission check or the dispatcher call in
                // the else branch.
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Wraps SaveConfig in a task so the command completes when that task ends. SaveConfig
        /// catches its own exceptions, so the command's ThrownExceptions sees none of them.
        /// </summary>
        public IObservable<Unit> SaveConfigObservable() => Observable.StartAsync(() => Task.Factory.StartNew(SaveConfig), RxApp.MainThreadScheduler);
    }
}
