/*
 * Lets the cashier apply a promocode to an order that has no guest attached. The Apply and Back
 * commands run their method on a thread-pool task. Apply checks the code with the loyalty service,
 * passing null as the user. When the code is accepted, it adds a coupon to the order. It reports
 * every outcome through StatusMessage and PanelState. Both methods catch and log their own
 * exceptions. Changes to bound properties and navigation are marshalled to the host view's
 * dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Wpf.Controls;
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
    /// Промокод в заказ без гостя.
    /// </summary>
    public class AnonymousPromocodeViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IOrderCouponService _couponService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;

        [Reactive]
        public string Promocode { get; set; }
        [Reactive]
        public string StatusMessage { get; set; }
        [Reactive]
        public StatusPanelState PanelState { get; set; }

        public AnonymousPromocodeViewModel(ILogger logger, ILoyaltySailPlayService loyaltySailPlayService, IOrderCouponService couponService,
            IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError, IScreen screen)
        {
            _logger = logger;
            _loyaltySailPlayService = loyaltySailPlayService;
            _couponService = couponService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;
            StatusMessage = "Введите промокод и нажмите кнопку «Применить»";

            // Task.Factory.StartNew keeps the blocking service calls off the UI thread.
            // RxApp.MainThreadScheduler only sets where the command's completion is observed,
            // which is why Apply and Back still use Dispatcher.Invoke for UI work.
            ApplyCommand = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(Apply), RxApp.MainThreadScheduler));
            BackCommand = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(Back), RxApp.MainThreadScheduler));
            ApplyCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            BackCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
        }

        /// <summary>
        /// This is read from the host screen's view on each use. When HostScreen is not an
        /// AppRouterScreen it is null, so the Invoke calls throw NullReferenceException, and the
        /// catch blocks in Apply and Back log it.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "AnonymousPromocodeView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public ReactiveCommand<Unit, Unit> ApplyCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        public void Apply()
        {
            try
            {
                var promocode = Promocode;
                // Promocode is read once into a local, so the coupon and the messages use the same
                // text even if the bound field changes meanwhile. Any status other than Ok,
                // NotFound or NotAvailable falls to the default message.
                switch (_loyaltySailPlayService.CheckPromocode(promocode, null))
                {
                    case LoyaltySailPlayService.PromocodeStatus.Ok:
                        _couponService.AddCoupon(_order, promocode, _operationService);
                        ShowStatus($"Промокод {promocode} был добавлен.", StatusPanelState.Info);
                        break;
                    case LoyaltySailPlayService.PromocodeStatus.NotFound:
                        ShowStatus($"Промокод {promocode} не был найден.", StatusPanelState.Error);
                        break;
                    case LoyaltySailPlayService.PromocodeStatus.NotAvailable:
                        ShowStatus($"Промокод {promocode} не доступен.", StatusPanelState.Error);
                        break;
                    default:
                        ShowStatus("Не удалось проверить промокод.", StatusPanelState.Error);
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
                // Executing NavigateBack and subscribing to it on the UI thread makes the host
                // router pop this view model off its stack.
                Dispatcher.Invoke(() => HostScreen.Router.NavigateBack.Execute().Subscribe());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Both properties are set inside one dispatcher call, so the panel's text and state change
        /// together on the UI thread.
        /// </summary>
        private void ShowStatus(string text, StatusPanelState state) => Dispatcher.Invoke(() =>
        {
            StatusMessage = text;
            PanelState = state;
        });
    }
}
