/*
 * Lets the user fill in or skip profile data for the customer on an order before moving on to the
 * loyalty view. Save looks up the order's phone number and sends the name, birth date and gender
 * to the SailPlay user service. It navigates only when the reply status is OK, while NotSave
 * navigates straight away. Both run as separate tasks and reach the window through the host
 * screen's dispatcher. A birth-date watcher rewrites each parsable date into yyyy-MM-dd form and
 * clears anything else.
 */
using Plugin.Sdk.Wpf.ViewModels;
using Serilog;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Splat;
using Clients.SailPlay.Enums;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Plugin.Sdk.Wpf.Extensions;

namespace Plugin.App.Wpf.ViewModels
{
    public class SecondaryUserEditorViewModel : ReactiveObject, IRoutableViewModel, INotifyPropertyChanged, IEnableLogger
    {

        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        /// <summary>
        /// The order whose customer is edited; also passed on to the loyalty view.
        /// </summary>
        private readonly IOrder _order;

        [Reactive]
        public string FirstName { get; set; }
        [Reactive]
        public string LastName { get; set; }
        [Reactive]
        public string MiddleName { get; set; }
        [Reactive]
        public bool IsMale { get; set; }
        [Reactive]
        public string BirthDate { get; set; }

        public SecondaryUserEditorViewModel(
            ILogger logger,
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen
            )
        {
            HostScreen = screen;
            ViewManager = viewManager;
            _logger = logger;
            _viewService = viewService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _order = order;
            // Gender defaults to male, so Save sends Gender.Male unless the user changes it.
            IsMale = true;


            SaveCommand = ReactiveCommand.CreateFromObservable(SaveObservable);
            NotSaveCommand = ReactiveCommand.CreateFromObservable(NotSaveObservable);

            CompositeDisposable disposer = new CompositeDisposable();

            disposer.Add(SaveCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            disposer.Add(NotSaveCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }));

            // WhenAnyValue fires once with the current value and then on every change, feeding
            // OnBirthDateChange.
            disposer.Add(this.WhenAnyValue(vm => vm.BirthDate).Subscribe(OnBirthDateChange));

            _disposables = disposer;
        }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen with a view; otherwise reading this throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "SecondaryUserEditorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> NotSaveCommand { get; }

        public void Save()
        {
            try
            {
                var phoneNumber = _orderUserService.GetUserPhone(_order);
                var userData = _sailPlayUserService.UpdateUserDataByPhone(phoneNumber, BirthDate, LastName, FirstName, MiddleName, IsMale ? Gender.Male : Gender.Female);
                // A null reply ends the save silently and leaves the user on this view.
                if (userData == null)
                    return;
                // Any status other than OK also keeps the user here without a message.
                if (userData.Status == ResponceStatus.OK)
                {
                    // Save runs as a separate task, so navigation is marshalled through the
                    // dispatcher.
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Wraps Save in a task; Save logs its own exceptions, so SaveCommand's ThrownExceptions
        /// sees none of them.
        /// </summary>
        public IObservable<Unit> SaveObservable() => Observable.StartAsync(() => Task.Factory.StartNew(Save), RxApp.MainThreadScheduler);

        /// <summary>
        /// Skips the profile update and opens the loyalty view for the same order.
        /// </summary>
        public void NotSave()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> NotSaveObservable() => Observable.StartAsync(() => Task.Factory.StartNew(NotSave), RxApp.MainThreadScheduler);

        private void OnBirthDateChange(string value)
        {
            string newValue = value;
            // TryParse uses the current culture: "03.05.1990" under a day-first culture becomes
            // "1990-05-03".
            if (DateTime.TryParse(value, out DateTime dateValue))
            {
                newValue = dateValue.ToString("yyyy-MM-dd");
            }
            else
            {
                // Any text that is not a date, including an empty string or a half-typed entry,
                // clears the field to null.
                newValue = null;
            }
            // The write fires this handler again, but a normalized date formats back to itself and
            // null stays null, so it stops after one extra pass.
            if (newValue != value)
                Dispatcher.Invoke(() => BirthDate = newValue);

        }
    }
}
