/*
 * Drives the loyalty action-choice screen. Six reactive commands each run a void method on a
 * background task, and that method marshals back to the view's dispatcher to navigate, close the
 * window or cancel the operation. While this view model is the router's current one, a scanned
 * barcode is written to ScanValue, and that change starts Continue. Continue tries the value as a
 * card, then as a phone, and also checks it as a promocode. It then either attaches the guest and
 * moves on, or reports the result through StatusMessage and PanelState.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    public class ActionChoiceViewModel : ReactiveObject, IRoutableViewModel, IDisposable
    {
        /// <summary>
        /// Holds every subscription made in the constructor, so disposing it stops command-error
        /// logging, scan handling, config updates and screen-change tracking together.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderCouponService _couponService;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IOperationService _operationService;
        private readonly IViewManager _viewManager;
        private readonly IOrder _order;
        private readonly Action<Exception> _onError;
        private readonly IValidateService _validateService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IDialogNotifyService _notifyService;

        /// <summary>
        /// Barcode subscription that follows navigation rather than the object's lifetime, so it is
        /// kept outside _disposables.
        /// </summary>
        private IDisposable _subscribeScanHandler;
        private const string DefaultStatusMessage = "Выберите действие для использования возможностей программы лояльности";
        /// <summary>
        /// Format string whose {0} receives the scanned value when neither a guest nor a handled
        /// promocode status matched.
        /// </summary>
        private const string ErrorStatusMessage = "Гость с номером {0} не найден";
        
        public ActionChoiceViewModel(ILogger logger, IViewService viewService, IOrderUserService orderUserService,
            IOrderPaymentService paymentService, IOrderCouponService couponService,
            ILoyaltySailPlayService loyaltySailPlayService, IOperationService operationService,
            ISailPlayUserService sailPlayUserService, IViewManager viewManager,
            IOrder order, Action<Exception> onError, IScreen screen,
            IValidateService validateService, IDialogNotifyService notifyService,
            BaseConfigurationService<SailPlayPluginConfig> configurationService)
        {
            StatusMessage = DefaultStatusMessage;
            _logger = logger;
            _viewService = viewService;
            _orderUserService = orderUserService;
            _paymentService = paymentService;
            _couponService = couponService;
            _loyaltySailPlayService = loyaltySailPlayService;
            _operationService = operationService;
            _viewManager = viewManager;
            _sailPlayUserService = sailPlayUserService;
            _validateService = validateService;
            _order = order;
            _onError = onError;
            _configurationService = configurationService;
            _notifyService = notifyService;

            HostScreen = screen;

            // Each command runs its factory on every execution, and exceptions that escape appear
            // on ThrownExceptions, which are subscribed below.
            GuestCheckinCommand = ReactiveCommand.CreateFromObservable(GuestCheckinObservable);
            GuestRegistrationCommand = ReactiveCommand.CreateFromObservable(GuestRegistrationObservable);
            IssueGuestCardCommand = ReactiveCommand.CreateFromObservable(IssueGuestCardObservable);
            AnonymousPromoCodeCommand = ReactiveCommand.CreateFromObservable(AnonymousPromoCodeObservable);
            ToPayCommand = ReactiveCommand.CreateFromObservable(ToPayObservable);
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseObservable);
            // Initial card-length range for card validation, later replaced by non-empty values
            // from configuration changes.
            RangeCountCharCardNumber = _configurationService.Get().RangeCountCharCardNumber;
            var disposables = new CompositeDisposable();
            // Subscribing ThrownExceptions for every command keeps failures away from
            // RxApp.DefaultExceptionHandler; here they are only logged.
            disposables.Add(
                GuestCheckinCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );
            
            disposables.Add(
                GuestRegistrationCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );

            disposables.Add(
                IssueGuestCardCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );

            disposables.Add(
                AnonymousPromoCodeCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );

            disposables.Add(
                ToPayCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );

            disposables.Add(
                CloseCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            );

            // A non-empty ScanValue starts a lookup. Continue resets ScanValue to null when it
            // finishes, and this filter ignores that reset, so no second lookup starts.
            disposables.Add(
                this.WhenAnyValue(vm => vm.ScanValue)
                    .Where(s => !string.IsNullOrEmpty(s))
                    .Subscribe(e=>
                    {
                        // Observable.StartAsync invokes its task factory at once, so Continue runs
                        // even though the returned observable is discarded.
                        ContinueObservable();
                    })
            );
            // An empty range from a config change is skipped, so the last non-empty value stays in
            // use.
            disposables.Add(
                _configurationService.Changed
                    .Where(q => !string.IsNullOrEmpty(q.RangeCountCharCardNumber))
                    .Subscribe(conf =>
                    {
                        RangeCountCharCardNumber = conf.RangeCountCharCardNumber;
                    })
            );
            // Router changes decide when barcode scans are listened to.
            disposables.Add(
                HostScreen.Router.CurrentViewModel
                    .Where(q => q != null)
                    .Subscribe(ChangeScreenHandler)
            );
            _disposables = disposables;
        }

        /// <summary>
        /// Resets the status panel on every navigation. It listens for scans only while this view
        /// model is current and disposes that listener otherwise, so a scan made on another screen
        /// does not start a lookup here.
        /// </summary>
        private void ChangeScreenHandler(IRoutableViewModel viewModel)
        {
            PanelState = StatusPanelState.Hide;
            StatusMessage = DefaultStatusMessage;
            if (viewModel is ActionChoiceViewModel)
            {
                _subscribeScanHandler =
                    _notifyService.BarcodeScanned.Where(q => !string.IsNullOrEmpty(q))
                        .Subscribe(s =>
                        {
                            ScanValue = s;
                        });
            }
            else
            {
                _subscribeScanHandler.Dispose();
            }
        }

        /// <summary>
        /// Null when the host screen is not an AppRouterScreen. Continue then does nothing, while
        /// the other actions throw inside their try blocks and only log.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "ActionChoiceView";

        public IScreen HostScreen { get; }

        [Reactive]
        public string StatusMessage { get; set; }

        [Reactive]
        public StatusPanelState PanelState { get; set; }

        [Reactive]
        public string ScanValue { get; set; }

        [Reactive]
        public string RangeCountCharCardNumber { get; set; }
        
        public ReactiveCommand<Unit, Unit> GuestCheckinCommand { get; }
        public ReactiveCommand<Unit, Unit> GuestRegistrationCommand { get; }
        public ReactiveCommand<Unit, Unit> IssueGuestCardCommand { get; }
        public ReactiveCommand<Unit, Unit> AnonymousPromoCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> ToPayCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Runs on a thread-pool task and hands the whole lookup to the view's dispatcher with a
        /// blocking Invoke, so service calls and property updates happen on the UI thread.
        /// </summary>
        public void Continue()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        UserData userData = null;

                        // The card lookup comes first and runs only when the value passes card
                        // validation for the configured length range.
                        if (_validateService.Card(ScanValue, RangeCountCharCardNumber))
                        {
                            _viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                            userData = _sailPlayUserService.GetUserData(ScanValue);
                        }

                        // The != false test is true when userData is null or its status is Error.
                        // So no card match, or a failed card lookup, falls through to a phone
                        // lookup, while a card Success skips it.
                        if ((userData?.Status.Equals(ResponceUserDataStatus.Error) != false) && _validateService.Phone(ScanValue))
                        {
                            _viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");
                            userData = _sailPlayUserService.GetUserDataByPhone(ScanValue);
                        }

                        // The promocode is checked for every scan, even when a guest was found,
                        // but its status only matters when no guest matched.
                        LoyaltySailPlayService.PromocodeStatus promocodeStatus = _loyaltySailPlayService.CheckPromocode(ScanValue, null);
                        
                        // A found guest wins over a valid promocode: the user is attached to the
                        // order and the loyalty view opens, and a navigation failure is only
                        // logged.
                        if (userData != null && userData.Status.Equals(ResponceUserDataStatus.Success))
                        {
                            _orderUserService.AddUser(_order, userData, _operationService);

                            try
                            {
                                _viewService.NavigateToLoyalty(HostScreen, _viewManager, _operationService, _order);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, e.Message);
                            }
                        }
                        
                        else if(promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.Ok))
                        {
                            // The message shows the string returned by AddCoupon, not ScanValue.
                            string coupon = _couponService.AddCoupon(_order, ScanValue, _operationService);

                            // The code is already on the dispatcher thread, so this Invoke runs
                            // inline before the warning below reads StatusMessage.
                            Dispatcher.Invoke(() =>
                            {
                                StatusMessage = $"Промокод {coupon} был добавлен.";
                                PanelState = StatusPanelState.Info;
                            });
                            
                            _operationService.AddWarningMessage(StatusMessage);
                        }
                        else if (promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.NotFound))
                        {
                            // Not-found and not-available promocodes only update the panel; unlike
                            // the last branch, nothing is sent to the operation service.
                            StatusMessage = $"Промокод {ScanValue} не был найден.";
                            PanelState = StatusPanelState.Error;
                        }
                        else if (promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.NotAvailable))
                        {
                            StatusMessage = $"Промокод {ScanValue} не доступен.";
                            PanelState = StatusPanelState.Error;
                        }
                        else
                        {
                            // Reached when no guest matched and the promocode status is none of
                            // the three handled ones. For example, scanning 123 shows the
                            // guest-not-found text with 123 and adds it as an operation error.
                            PanelState = StatusPanelState.Error;
                            StatusMessage = string.Format(ErrorStatusMessage, ScanValue);
                            _operationService.AddErrorMessage(StatusMessage);
                        }
                    }
                    catch(Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }
                    finally
                    {
                        // Clearing ScanValue lets the same code be scanned again, since the
                        // property only notifies on a change. The progress text is reset whichever
                        // branch ran.
                        ScanValue = null;
                        _viewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                    }
                });
            }
            catch (Exception e)
            {
                // Catches failures of Invoke itself; errors inside the lookup are logged by the
                // inner catch.
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> ContinueObservable()
        {
            // StartNew moves the blocking call off the caller's thread, and
            // RxApp.MainThreadScheduler is where completion is delivered to observers.
            return Observable.StartAsync(()=> Task.Factory.StartNew(Continue),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Opens the check-in view on the dispatcher and passes on the same order, operation
        /// service and error callback.
        /// </summary>
        public void GuestCheckin()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToGuestCheckin(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> GuestCheckinObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(GuestCheckin),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Same pattern as GuestCheckin, opening the registration dialog instead.
        /// </summary>
        public void GuestRegistration()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToRegistrationDialog(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        private IObservable<Unit> GuestRegistrationObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(GuestRegistration),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Same pattern, opening the new-card dialog.
        /// </summary>
        public void IssueGuestCard()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToNewCardDialog(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> IssueGuestCardObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(IssueGuestCard),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Same pattern, opening the anonymous promocode view.
        /// </summary>
        public void AnonymousPromoCode()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToAnonymousPromocode(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        private IObservable<Unit> AnonymousPromoCodeObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(AnonymousPromoCode),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Closes the window without calling _onError, so unlike Close it reports no cancellation,
        /// and it releases the shared subscriptions.
        /// </summary>
        public void ToPay()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // With no AppRouterScreen there is no view to close, but returning here
                        // still runs the finally block, so the subscriptions are disposed anyway.
                        if (!(HostScreen is AppRouterScreen hostScreen))
                        {
                            return;
                        }
                        hostScreen.View.Close();
                    }
                    finally
                    {
                        // Runs on every path, including when View.Close throws.
                        _disposables.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        private IObservable<Unit> ToPayObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(ToPay),RxApp.MainThreadScheduler);
        }

        public void Close()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Cancellation is signalled to the caller before the host type is checked,
                        // so the callback runs even when there is no view to close.
                        _onError.Invoke(new OperationCanceledException());
                        if (!(HostScreen is AppRouterScreen hostScreen))
                        {
                            return;
                        }
                        hostScreen.View.Close();
                    }
                    finally
                    {
                        _disposables?.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        private IObservable<Unit> CloseObservable()
        {
            return Observable.StartAsync(()=> Task.Factory.StartNew(Close),RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The scan subscription is disposed on its own because it is not part of _disposables.
        /// </summary>
        public void Dispose()
        {
            _subscribeScanHandler.Dispose();
            _disposables?.Dispose();
        }
    }
}
