/*
 * Runs the primary guest editor for an order in the mode given by EditorMode. It either registers
 * a new guest from a phone, an SMS code and a card, or issues a new card to a guest found by
 * phone. CreateGuest needs the code that SendSmsCode has the service send to the phone.
 * CreateGuest and CreateNewCard both validate phone and card first and then attach the resulting
 * guest to the order. After that, registration continues to the secondary user editor and card
 * issue goes to the loyalty screen. Validation and service failures appear as operation-service
 * error messages, while exceptions are only logged.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Enums;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Регистрация гостя по телефону, коду из SMS и карте или выдача гостю новой карты.
    /// </summary>
    public class PrimaryUserEditorViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Collects the error-logging subscriptions that CreateCommand creates for each command.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IValidateService _validateService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;

        [Reactive]
        public string Phone { get; set; }
        [Reactive]
        public string PinCode { get; set; }
        [Reactive]
        public string Card { get; set; }

        public PrimaryUserEditorViewModel(ILogger logger, IViewService viewService, ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService, IValidateService validateService,
            BaseConfigurationService<SailPlayPluginConfig> configurationService, PrimaryUserEditorMode editorMode,
            IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError, IScreen screen)
        {
            _logger = logger;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _validateService = validateService;
            _configurationService = configurationService;
            _operationService = operationService;
            _order = order;
            EditorMode = editorMode;
            ViewManager = viewManager;
            HostScreen = screen;
            // The phone field starts prefilled with the value PhoneHelper derives from the
            // operation service.
            Phone = PhoneHelper.GetPhoneCode(operationService);

            SendSmsCodeCommand = CreateCommand(SendSmsCode);
            CreateGuestCommand = CreateCommand(CreateGuest);
            CreateNewCardCommand = CreateCommand(CreateNewCard);
            BackCommand = CreateCommand(Back);
        }

        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "PrimaryUserEditorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public PrimaryUserEditorMode EditorMode { get; }

        public ReactiveCommand<Unit, Unit> SendSmsCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateGuestCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateNewCardCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        public void SendSmsCode()
        {
            try
            {
                if (!_validateService.Phone(Phone))
                {
                    _operationService.AddErrorMessage("Введите номер телефона гостя.");
                    return;
                }
                var response = _sailPlayUserService.SendSmsCode(Phone);
                // Any status other than OK shows the generic send failure.
                if (response.Status == ResponceStatus.OK)
                    _operationService.AddNotificationMessage($"Код отправлен на номер {Phone}.");
                else
                    _operationService.AddErrorMessage("Не удалось отправить код из SMS.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public void CreateGuest()
        {
            try
            {
                // Checks run in order: phone, then card, then the SMS code. The first failure
                // shows its own message and stops.
                if (!CheckPhoneAndCard())
                    return;
                if (string.IsNullOrWhiteSpace(PinCode))
                {
                    _operationService.AddErrorMessage("Введите код из SMS.");
                    return;
                }
                ViewManager.ChangeProgressBarMessage("Регистрация гостя.");
                // PinCode is checked only for being non-blank before it is sent with the phone and
                // card.
                var userData = _sailPlayUserService.RegisterUser(Phone, Card, PinCode);
                // The null-conditional makes a null response count as a failed registration.
                if (userData?.Status != ResponceUserDataStatus.Success)
                {
                    _operationService.AddErrorMessage("Не удалось зарегистрировать гостя: проверьте код из SMS, телефон и карту.");
                    return;
                }
                // The guest is attached to the order before navigation, so the secondary editor
                // opens with the guest already on the order.
                _orderUserService.AddUser(_order, userData, _operationService);
                Dispatcher.Invoke(() => _viewService.NavigateToSecondaryUserEditor(HostScreen, ViewManager, _operationService, _order));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
            }
        }

        public void CreateNewCard()
        {
            try
            {
                if (!CheckPhoneAndCard())
                    return;
                ViewManager.ChangeProgressBarMessage("Выдача новой карты.");
                // A non-OK status stops before anything is attached to the order.
                if (_sailPlayUserService.ChangeCard(Phone, Card).Status != ResponceStatus.OK)
                {
                    _operationService.AddErrorMessage("Не удалось выдать карту: гость не найден или карта уже выдана.");
                    return;
                }
                // Guest data is looked up by the newly issued card number and attached to the
                // order as returned.
                _orderUserService.AddUser(_order, _sailPlayUserService.GetUserData(Card), _operationService);
                Dispatcher.Invoke(() => _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
            }
        }

        public void Back()
        {
            try
            {
                Dispatcher.Invoke(() => HostScreen.Router.NavigateBack.Execute().Subscribe());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Shared by CreateGuest and CreateNewCard. It shows exactly one error message before
        /// returning false.
        /// </summary>
        private bool CheckPhoneAndCard()
        {
            if (!_validateService.Phone(Phone))
            {
                _operationService.AddErrorMessage("Введите номер телефона гостя.");
                return false;
            }
            // The allowed card length is read from the current configuration on each call. The
            // same value feeds both the validation and the error message.
            var range = _configurationService.Get().RangeCountCharCardNumber;
            if (!_validateService.Card(Card, range))
            {
                _operationService.AddErrorMessage($"Номер карты должен содержать {range} символов.");
                return false;
            }
            return true;
        }

        private ReactiveCommand<Unit, Unit> CreateCommand(Action action)
        {
            // The action runs on a thread-pool task with completion on the main scheduler. Its
            // exceptions are logged through a subscription held in _disposables.
            var command = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(action), RxApp.MainThreadScheduler));
            command.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)).DisposeWith(_disposables);
            return command;
        }
    }
}
