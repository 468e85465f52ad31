/*
 * Drives a guest check-in screen where a phone or card number is typed or scanned to attach a
 * loyalty user to the current order. The constructor reads configuration, builds the command
 * availability rules and at once runs the load command. Load subscribes to barcode scans and phone
 * edits and prefills whichever of phone or card the order already holds. Continue looks up user
 * data by phone first, otherwise by card, adds it to the order and navigates to the loyalty view.
 * Lookups run on background tasks, property changes go through the view dispatcher, and the shared
 * subscription set is disposed when leaving by back or by a successful continue.
 */
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.Helpers;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Модель представления гостя.
    /// </summary>
    public class GuestCheckinViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Телефон.
        /// </summary>
        [Reactive]
        public String Phone { get; set; }

        /// <summary>
        /// Карта.
        /// </summary>
        [Reactive]
        public String Card { get; set; }

        /// <summary>
        /// Максимальное количество на карте.
        /// </summary>
        [Reactive]
        public String RangeCountCharCardNumber { get; set; }

        /// <summary>
        /// Сообщение.
        /// </summary>
        [Reactive]
        public String StatusMessage { get; set; }

        /// <summary>
        /// Статус панели.
        /// </summary>
        [Reactive]
        public StatusPanelState PanelState { get; set; }

        /// <summary>
        /// Alert text for a card of the wrong length; {0} receives the current
        /// RangeCountCharCardNumber value.
        /// </summary>
        private const String CardNumberNotValidMessage = "Номер карты должен содержать {0} символов";

        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Сервис уведомлений.
        /// </summary>
        private readonly IDialogNotifyService _notifyService;

        /// <summary>
        /// Сервис диалогов.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Сервис представлений.
        /// </summary>
        private readonly IViewService _viewService;

        /// <summary>
        /// Сервис для работы с пользователем Сейл Плей.
        /// </summary>
        private readonly ISailPlayUserService _sailPlayUserService;

        /// <summary>
        /// Сервис для работы с заказами <see cref="IOrder"/> на наличие пользователя.
        /// </summary>
        private readonly IOrderUserService _orderUserService;

        /// <summary>
        /// Сервис операции.
        /// </summary>
        private readonly IOperationService _operationService;

        /// <summary>
        /// Заказ.
        /// </summary>
        private readonly IOrder _order;

        private readonly Action<Exception> _onError;

        /// <summary>
        /// Хост приложения.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Token passed to the load run started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;

        /// <summary>
        /// Validates phone numbers, and card numbers against the configured length range string.
        /// </summary>
        private readonly IValidateService _validateService;

        /// <summary>
        /// Subscriptions created by Load; disposed when the screen is left through NavigateBack or
        /// a successful Continue.
        /// </summary>
        private CompositeDisposable _disposables;

        public GuestCheckinViewModel(BaseConfigurationService<SailPlayPluginConfig> configurationService,
                                     ILogger logger,
                                     IDialogNotifyService notifyService,
                                     IDialogService dialogService,
                                     IViewService viewService,
                                     ISailPlayUserService sailPlayUserService,
                                     IOrderUserService orderUserService,
                                     IOperationService operationService,
                                     IViewManager viewManager,
                                     IOrder order,
                                     Action<Exception> onError,
                                     IScreen screen,
                                     IValidateService validateService)
        {
            StatusMessage = "";
            _logger = logger;
            _notifyService = notifyService;
            _dialogService = dialogService;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _validateService = validateService;
            ViewManager = viewManager;
            _order = order;
            _onError = onError;
            HostScreen = screen;
            _tokenSource = new CancellationTokenSource();
            // Initial card length range, taken from the configuration loaded at construction.
            RangeCountCharCardNumber = configurationService.Load().RangeCountCharCardNumber;
            // Later configuration changes update the range so subsequent card checks use it; null
            // notifications are ignored.
            configurationService.Changed.Where(q => q != null).Subscribe(conf => RangeCountCharCardNumber = conf.RangeCountCharCardNumber);
            // Continue becomes available when either field validates, re-evaluated on every change
            // of Phone or Card; evaluation also refreshes the status panel through CardValidate.
            CanContinueObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, CanContinue);
            // Back is enabled only while the router's navigation stack holds at least one entry.
            CanBackObservable = this.WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                                .Select(count => count > 0);
            // Each command wraps a synchronous method in a background task, so lookups and order
            // calls keep the UI thread free.
            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            ContinueCommand = ReactiveCommand.CreateFromObservable(ContinueObservable, CanContinueObservable);
            BackCommand = ReactiveCommand.CreateFromObservable(NavigateBackObservable, CanBackObservable);
            // Load starts as soon as the view model exists; its result is discarded because Load
            // logs its own exceptions.
            _ = LoadCommand.Execute().RunAsync(_tokenSource.Token);
        }

        /// <summary>
        /// Диспетчер представления.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        /// <summary>
        /// Путь до ViewModel.
        /// </summary>
        public String UrlPathSegment => "GuestCheckinView";

        /// <summary>
        /// Менеджер представлений.
        /// </summary>
        public IViewManager ViewManager { get; }

        /// <summary>
        /// Загрузить.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Продолжить.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        /// <summary>
        /// Вернуться.
        /// </summary>
        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        public IObservable<Boolean> CanContinueObservable { get; }

        public IObservable<Boolean> CanBackObservable { get; }

        /// <summary>
        /// Вернуться.
        /// </summary>
        public void NavigateBack()
        {
            try
            {
                // Dispose and navigation run on the view's UI thread; when HostScreen is not an
                // AppRouterScreen the Dispatcher is null and nothing happens.
                Dispatcher?.Invoke(() =>
                {
                    // Releasing subscriptions first stops scan and phone handlers from acting on a
                    // screen that is being left.
                    _disposables?.Dispose();
                    HostScreen.Router.NavigateBack.Execute().Subscribe();
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// StartAsync with the main-thread scheduler delivers the task's completion to the command
        /// on the UI scheduler.
        /// </summary>
        private IObservable<Unit> NavigateBackObservable() =>
            Observable.StartAsync(() => Task.Factory.StartNew(() => NavigateBack()), RxApp.MainThreadScheduler);

        /// <summary>
        /// Загрузка.
        /// </summary>
        public void Load()
        {
            try
            {
                // Subscriptions are gathered in a local set and published to _disposables only
                // after all are added.
                var disposables = new CompositeDisposable();
                disposables.Add(ContinueCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }));
                disposables.Add(BackCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }));
                // Scans reach this screen through the notify service, independent of which field
                // has focus.
                disposables.Add(_notifyService.BarcodeScanned.Subscribe(OnBarcodeScanned));
                // WhenAnyValue emits the current Phone at once, so an empty phone is replaced by
                // the dialling code right after loading.
                disposables.Add(this.WhenAnyValue(vm => vm.Phone).Subscribe(OnPhoneChange));
                _disposables = disposables;
                ViewManager.ChangeProgressBarMessage($"Получение информации о добавленном в заказ пользователе.");
                // Order data is read on the background task, before switching to the UI thread.
                var phone = _orderUserService.GetUserPhone(_order);
                var card = _orderUserService.GetUserCard(_order);
                Dispatcher?.Invoke(() =>
                {
                    // A valid card takes priority: with both a valid card and a valid phone on the
                    // order, only the card is shown and the phone is cleared. With neither valid,
                    // both fields are emptied and OnPhoneChange refills the phone with the code.
                    if (CardValidate(card))
                    {
                        Card = card;
                        Phone = String.Empty;
                        return;
                    }
                    if (_validateService.Phone(phone))
                    {
                        Phone = phone;
                        Card = String.Empty;
                        return;
                    }
                    Phone = String.Empty;
                    Card = String.Empty;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                // Restores the generic waiting message whether loading succeeded or failed.
                ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
            }
        }

        private IObservable<Unit> LoadObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(() => Load()), RxApp.MainThreadScheduler);

        /// <summary>
        /// Авторизоваться.
        /// </summary>
        public void Continue()
        {
            try
            {
                Clients.SailPlay.Models.UserData userData = null;
                // Phone is checked before card, so when both fields validate the lookup goes by
                // phone.
                if (_validateService.Phone(Phone))
                {
                    ViewManager.ChangeProgressBarMessage($"Получение информации о пользователе через номер телефона.");
                    userData = _sailPlayUserService.GetUserDataByPhone(Phone);
                }
                else if (CardValidate(Card))
                {
                    ViewManager.ChangeProgressBarMessage($"Получение информации о пользователе через номер карты.");
                    userData = _sailPlayUserService.GetUserData(Card);
                }
                else
                {
                    // With neither field valid, userData stays null, so the check below also adds
                    // the lookup failure message.
                    _operationService.AddErrorMessage($"Для продолжени необходимо ввести номер телефона или карты.");
                }
                // Any status other than Success counts as a failed lookup and leaves the order
                // unchanged.
                if (userData is null || userData.Status != Clients.SailPlay.Models.ResponceUserDataStatus.Success)
                {
                    _operationService.AddErrorMessage($"Неудалось получить информацию о госте.");
                }
                else
                {
                    // The user is written to the order before navigation, so the loyalty view
                    // already sees it.
                    _orderUserService.AddUser(_order, userData, _operationService);
                    Dispatcher?.Invoke(() =>
                    {
                        try
                        {
                            _viewService.NavigateToLoyalty(HostScreen,
                                                           ViewManager,
                                                           _operationService,
                                                           _order);
                        }
                        finally
                        {
                            // Runs even if navigation throws, so subscriptions are released in
                            // both cases.
                            _disposables?.Dispose();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                // Restores the generic waiting message after every attempt.
                ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
            }
        }

        private IObservable<Unit> ContinueObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(() => Continue()), RxApp.MainThreadScheduler);

        /// <summary>
        /// Проверяет, что отсканированногое значение является телефоном или картой.
        /// </summary>
        private Boolean CanContinue(String phone, String card)
        {
            // Both checks are evaluated, so the card status panel is updated even when the phone
            // alone is valid.
            var phoneResult = _validateService.Phone(phone);
            var cardResult = CardValidate(card);
            return phoneResult || cardResult;
        }

        /// <summary>
        /// Returns the validator result and updates the status panel as a side effect. A non-empty
        /// invalid number shows an alert with the required length, a valid number shows the hint,
        /// and an empty number leaves the panel as it was.
        /// </summary>
        private Boolean CardValidate(String cardNumber)
        {
            var isValid = _validateService.Card(cardNumber, RangeCountCharCardNumber);
            Dispatcher?.Invoke(() =>
            {
                if (!String.IsNullOrEmpty(cardNumber) &&
                    !isValid)
                {
                    PanelState = StatusPanelState.Alert;
                    StatusMessage = String.Format(CardNumberNotValidMessage, RangeCountCharCardNumber);
                    return;
                }
                if(isValid)
                {
                    PanelState = StatusPanelState.None;
                    StatusMessage = "Чтобы зачекинить гостя, введите номер телефона или номер карты.";
                }
            });
            return isValid;
        }

        private void OnPhoneChange(String value)
        {
            switch (value)
            {
                // Empty, whitespace or a lone "+" is replaced by the dialling code from
                // PhoneHelper; for example, clearing the field restores the prefix instead of
                // leaving it blank.
                case String number when String.IsNullOrWhiteSpace(number) || number == "+":
                    Dispatcher?.Invoke(() => Phone = PhoneHelper.GetPhoneCode(_operationService));
                    return;
                default:
                    Dispatcher?.Invoke(() => { });
                    return;
            }
        }

        /// <summary>
        /// Обработчик сканирования штрихкода.
        /// </summary>
        private void OnBarcodeScanned(String value)
        {
            // The whole handler runs on the UI thread, and the lock serialises handlers that hold
            // this instance.
            Dispatcher?.Invoke(() =>
            {
                lock (this)
                {
                    try
                    {
                        // A scanned value that passes the phone check goes to Phone and clears
                        // Card; only values that fail it are tried as a card.
                        if (_validateService.Phone(value))
                        {
                            Card = String.Empty;
                            Phone = value;
                        }
                        else if (CardValidate(value))
                        {
                            Phone = String.Empty;
                            Card = value;
                        }
                        else
                        {
                            // Unrecognised scans leave both fields untouched and do not trigger
                            // continue.
                            _operationService.AddErrorMessage("Значение '" + value + "' не было определено как телефон или карта.");
                            return;
                        }
                        if (CanContinue(Phone, Card))
                        {
                            // Continues automatically after a recognised scan, through the command
                            // so its availability and exception logging apply.
                            _ = ContinueCommand.Execute().RunAsync(CancellationToken.None);
                        }
                    }
                    catch (System.Runtime.Remoting.RemotingException)
                    { }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                    }
                }
            });
        }
    }
}
