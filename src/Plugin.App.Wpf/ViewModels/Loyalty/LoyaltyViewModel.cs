/*
 * Shows a guest's loyalty data for an order and acts as a screen itself, with its own router for
 * the offers, orders history, points history and privilege tabs. Load fetches the guest's data for
 * the order and copies it into bound properties. ApplyPromocode reuses the UserData cached by Load
 * when checking a code. ApplyPoints checks the entered amount against the balance minus points
 * already in the order before adding a points payment. Each command is built by CreateCommand, so
 * its method runs on a background task while UI updates go through the host view's dispatcher.
 * Close shuts the host window and then disposes the error-logging subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    /// <summary>
    /// Экран лояльности гостя: баланс, списание баллов, промокод и вкладки с информацией SailPlay.
    /// </summary>
    public class LoyaltyViewModel : ReactiveObject, IRoutableViewModel, IScreen, IDisposable
    {
        /// <summary>
        /// Holds the ThrownExceptions subscriptions made in CreateCommand. Dispose, which Close
        /// calls, releases them.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderPaymentService _paymentService;
        private readonly IOrderCouponService _couponService;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        /// <summary>
        /// Load assigns this on the UI thread, and ApplyPromocode passes it to CheckPromocode. It
        /// stays null until Load succeeds, so a code applied before that is checked with a null
        /// user.
        /// </summary>
        private UserData _userData;

        public LoyaltyViewModel(ILogger logger, IViewService viewService, IOrderUserService orderUserService,
            IOrderPaymentService paymentService, IOrderCouponService couponService, ILoyaltySailPlayService loyaltySailPlayService,
            BaseConfigurationService<SailPlayPluginConfig> configurationService, IOperationService operationService,
            IViewManager viewManager, IOrder order, IScreen screen)
        {
            _logger = logger;
            _viewService = viewService;
            _orderUserService = orderUserService;
            _paymentService = paymentService;
            _couponService = couponService;
            _loyaltySailPlayService = loyaltySailPlayService;
            _configurationService = configurationService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;

            LoadCommand = CreateCommand(Load);
            ApplyPointsCommand = CreateCommand(ApplyPoints);
            ApplyPromocodeCommand = CreateCommand(ApplyPromocode);
            // Each tab command clears this view model's own Router stack before navigating, so the
            // chosen tab replaces whatever tab was shown. The navigation calls get Router for the
            // tab and HostScreen for the outer screen.
            ShowOffersCommand = CreateCommand(() => ShowTab(() => _viewService.NavigateToOffers(Router, HostScreen, _operationService, _order)));
            ShowOrdersHistoryCommand = CreateCommand(() => ShowTab(() => _viewService.NavigateToOrdersHistory(Router, HostScreen, _order)));
            ShowPointsHistoryCommand = CreateCommand(() => ShowTab(() => _viewService.NavigateToPointsHistory(Router, HostScreen, _order)));
            ShowPrivilegeCommand = CreateCommand(() => ShowTab(() => _viewService.NavigateToUserPrivilege(Router, HostScreen, _order)));
            BackCommand = CreateCommand(Back);
            CloseCommand = CreateCommand(Close);
        }

        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "LoyaltyView";
        public IScreen HostScreen { get; }
        /// <summary>
        /// Tabs are routed here, inside this view model, instead of on HostScreen's router, which
        /// stays on the loyalty view itself.
        /// </summary>
        public RoutingState Router { get; } = new RoutingState();
        public IViewManager ViewManager { get; }

        [Reactive]
        public string FirstName { get; set; }
        [Reactive]
        public string Phone { get; set; }
        [Reactive]
        public decimal PointsBalance { get; set; }
        [Reactive]
        public List<string> Tags { get; set; }
        [Reactive]
        public string Points { get; set; }
        [Reactive]
        public string PointsStatusText { get; set; }
        [Reactive]
        public StatusPanelState PointsState { get; set; }
        [Reactive]
        public string Promocode { get; set; }
        [Reactive]
        public string PromoCodeStatusText { get; set; }
        [Reactive]
        public StatusPanelState PromocodeState { get; set; }
        [Reactive]
        public bool IsShowOffers { get; set; }
        [Reactive]
        public bool IsShowOrdersHistory { get; set; }
        [Reactive]
        public bool IsShowPointsHistory { get; set; }
        [Reactive]
        public bool IsShowPrivilege { get; set; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyPointsCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowOffersCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowOrdersHistoryCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowPointsHistoryCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowPrivilegeCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        public void Load()
        {
            try
            {
                // The progress message is set before the blocking lookup. The finally block resets
                // it after success, early return or exception alike.
                ViewManager.ChangeProgressBarMessage("Получение информации о госте.");
                var userData = _orderUserService.GetUserData(_order);
                // A null response and a non-success status both end Load with an error message,
                // and the bound properties keep their previous values.
                if (userData == null || userData.Status != ResponceUserDataStatus.Success)
                {
                    _operationService.AddErrorMessage("Не удалось получить информацию о госте.");
                    return;
                }
                // The configured tag list is read on the background thread so that only property
                // assignments run inside the dispatcher call.
                var tagList = _configurationService.Get().TagList;
                Dispatcher.Invoke(() =>
                {
                    _userData = userData;
                    FirstName = userData.FirstName;
                    Phone = userData.Phone;
                    PointsBalance = userData.Points;
                    // An empty configured list shows all of the guest's tags. Otherwise only tags
                    // in both lists are kept: guest tags a, b, c with configured b, d give just b.
                    // Intersect also drops duplicate tags.
                    Tags = tagList.Any() ? userData.Tags.Intersect(tagList).ToList() : userData.Tags;
                    IsShowOffers = true;
                });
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

        public void ApplyPoints()
        {
            try
            {
                // The order is re-read by id, so points added since the screen opened are counted.
                // With a balance of 500 and 120 points already in the order, available is 380.
                var available = PointsBalance - _paymentService.GetPointsCount(_operationService.GetOrderById(_order.Id));
                // The input must parse as an int from 1 to available. With 380 available, "10.5",
                // "0" and "400" are all rejected. Before Load succeeds PointsBalance is 0, so
                // every entry fails this check.
                if (!int.TryParse(Points, out var points) || points <= 0 || points > available)
                {
                    ShowPointsStatus($"Введите целое число баллов от 1 до {available}", StatusPanelState.Error);
                    return;
                }
                // The points payment is added only after validation. On an exception the user sees
                // a generic failure while the details go to the log.
                _paymentService.AddPoints(_order, points, _operationService);
                ShowPointsStatus($"В заказ списано {points} баллов", StatusPanelState.Info);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                ShowPointsStatus("Не удалось списать баллы в заказ", StatusPanelState.Error);
            }
        }

        public void ApplyPromocode()
        {
            try
            {
                var promocode = Promocode;
                // Passes the UserData cached by Load, unlike the anonymous promocode screen, which
                // passes null. The four outcomes map to messages in the promocode status panel.
                switch (_loyaltySailPlayService.CheckPromocode(promocode, _userData))
                {
                    case LoyaltySailPlayService.PromocodeStatus.Ok:
                        _couponService.AddCoupon(_order, promocode, _operationService);
                        ShowPromocodeStatus($"Промокод {promocode} был добавлен.", StatusPanelState.Info);
                        break;
                    case LoyaltySailPlayService.PromocodeStatus.NotFound:
                        ShowPromocodeStatus($"Промокод {promocode} не был найден.", StatusPanelState.Error);
                        break;
                    case LoyaltySailPlayService.PromocodeStatus.NotAvailable:
                        ShowPromocodeStatus($"Промокод {promocode} не доступен.", StatusPanelState.Error);
                        break;
                    default:
                        ShowPromocodeStatus("Не удалось проверить промокод.", StatusPanelState.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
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

        public void Close()
        {
            try
            {
                // The host view is closed on the UI thread. The finally block disposes the
                // subscriptions even when this call throws.
                Dispatcher.Invoke(() => (HostScreen as AppRouterScreen)?.View.Close());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// This releases only what CreateCommand added to _disposables. The commands and Router are
        /// left as they are.
        /// </summary>
        public void Dispose() => _disposables.Dispose();

        /// <summary>
        /// The view model returned by navigate is ignored. Failures while clearing or navigating
        /// are only logged, with no message shown.
        /// </summary>
        private void ShowTab(Func<IRoutableViewModel> navigate)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    Router.NavigationStack.Clear();
                    navigate();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        private void ShowPointsStatus(string text, StatusPanelState state) => Dispatcher.Invoke(() =>
        {
            PointsStatusText = text;
            PointsState = state;
        });

        private void ShowPromocodeStatus(string text, StatusPanelState state) => Dispatcher.Invoke(() =>
        {
            PromoCodeStatusText = text;
            PromocodeState = state;
        });

        private ReactiveCommand<Unit, Unit> CreateCommand(Action action)
        {
            // The action runs on a thread-pool task, so service calls don't block the UI. The
            // completion is delivered on the main scheduler.
            var command = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(action), RxApp.MainThreadScheduler));
            // Logging every exception from the action keeps it from reaching ReactiveUI's default
            // exception handler. DisposeWith ties that subscription to _disposables.
            command.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)).DisposeWith(_disposables);
            return command;
        }
    }
}
