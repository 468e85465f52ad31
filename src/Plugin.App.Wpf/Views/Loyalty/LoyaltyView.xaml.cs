/*
 * Shows a loyalty screen that binds a LoyaltyViewModel to named controls through ReactiveUI. When
 * it is built, it registers the bindings to run on activation and applies a theme from the Splat
 * service locator. Each activation creates one-way and two-way property bindings, command bindings
 * and status-text fallbacks, and they are disposed together on deactivation. On each Loaded event,
 * it reads the configuration to show or collapse the points area, hands the view model's
 * ViewManager to both inputs and starts the load command.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Converters.Presenters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty
{
    public partial class LoyaltyView : IViewFor<LoyaltyViewModel>
    {
        /// <summary>
        /// Read on every Loaded event, so a configuration change takes effect the next time the
        /// control loads.
        /// </summary>
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;

        public LoyaltyView(BaseConfigurationService<SailPlayPluginConfig> configurationService)
        {
            // Must run before OnActivated or UserControl_Loaded, because both use the named
            // controls that this call creates.
            InitializeComponent();
            _configurationService = configurationService;
            
            this.WhenActivated(OnActivated);

            // If no locator or no ResourceService is registered, the null-conditional chain skips
            // theming and throws nothing.
            Locator.Current?
                .GetService<ResourceService>()?
                .SetTheme(Resources);
        }
        
        /// <summary>
        /// Backing the ViewModel property with a dependency property lets WPF bindings set it, and
        /// lets ReactiveUI observe it through IViewFor.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                nameof(ViewModel),
                typeof(LoyaltyViewModel),
                typeof(LoyaltyView));

        public LoyaltyViewModel ViewModel
        {
            get => (LoyaltyViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object that is not a LoyaltyViewModel throws InvalidCastException,
            // while null passes through.
            set => ViewModel = (LoyaltyViewModel) value;
        }

        /// <summary>
        /// WPF can raise Loaded more than once for the same control, and each time the load command
        /// runs again. The handler needs ViewModel to be non-null by now.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_configurationService.Get().IsBonusesUse)
            {
                PointsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                PointsGrid.Visibility = Visibility.Collapsed;
            }
            
            PointsInput.ViewManager = ViewModel.ViewManager;
            PromocodeInput.ViewManager = ViewModel.ViewManager;
            
            // Execute returns a cold observable, so the command only starts when RunAsync
            // subscribes to it. Nothing awaits the result, and CancellationToken.None means it
            // cannot be cancelled from here.
            ViewModel.LoadCommand.Execute().RunAsync(CancellationToken.None);
        }
        
        private void OnActivated(CompositeDisposable disposable)
        {
            this.OneWayBind(ViewModel, x => x.Router, x => x.RoutedInfoViewHost.Router)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.FirstName, x => x.FirstNameTextBlock.Text)
                .DisposeWith(disposable);

            // The raw phone value passes through PhonePresenter.Convert before it is shown.
            this.OneWayBind(ViewModel, x => x.Phone, x => x.PhoneTextBlock.Text,
                    new PhonePresenter().Convert)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, x => x.PointsBalance, x => x.PointsBalanceTextBlock.Text)
                .DisposeWith(disposable);
            
            // Two-way binding, so text typed here is written back to Points.
            this.Bind(ViewModel, x => x.Points, x => x.PointsInput.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, x => x.Promocode, x => x.PromocodeInput.Text)
                .DisposeWith(disposable);

            // Each radio button gets two bindings: IsChecked mirrors the view model flag both
            // ways, and the Checked event fires the matching command. Checking a radio therefore
            // sets the flag and runs the command.
            this.Bind(ViewModel, x => x.IsShowOffers, x => x.OffersRadio.IsChecked)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ShowOffersCommand, x => x.OffersRadio, nameof(CheckBox.Checked))
                .DisposeWith(disposable);

            this.Bind(ViewModel, x => x.IsShowOrdersHistory, x => x.OrdersHistoryRadio.IsChecked)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ShowOrdersHistoryCommand, x => x.OrdersHistoryRadio, nameof(CheckBox.Checked))
                .DisposeWith(disposable);

            this.Bind(ViewModel, x => x.IsShowPointsHistory, x => x.PointsHistoryRadio.IsChecked)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ShowPointsHistoryCommand, x => x.PointsHistoryRadio, nameof(CheckBox.Checked))
                .DisposeWith(disposable);
        
            this.Bind(ViewModel, x => x.IsShowPrivilege, x => x.PrivilegeRadio.IsChecked)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ShowPrivilegeCommand, x => x.PrivilegeRadio, nameof(CheckBox.Checked))
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.ContinueButton)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ApplyPointsCommand, x => x.ApplyPointsButton)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.ApplyPromocodeCommand, x => x.ApplyPromocodeButton)
                .DisposeWith(disposable);
            
            // Null or empty Tags shows the no-tags text. For example, an empty list gives Visible,
            // and a list with one tag gives Collapsed.
            this.OneWayBind(ViewModel, x => x.Tags, x => x.NoTagsTextBlock.Visibility, (tags) =>
                tags != null && tags.Any() ? Visibility.Collapsed : Visibility.Visible
            ).DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.Tags, x => x.TagsItemsControl.ItemsSource)
                .DisposeWith(disposable);
            
            // When the status text is null or empty, the panel shows a fixed instruction prompt in
            // its place.
            this.OneWayBind(ViewModel, x => x.PromoCodeStatusText, x => x.PromoCodeStatusPanel.Text,
                    x => !string.IsNullOrEmpty(x)
                        ? x
                        : "Введите промокод\nи нажмите кнопку «Применить»")
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.PromocodeState, x => x.PromoCodeStatusPanel.State)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.PointsStatusText, x => x.PointsStatusPanel.Text,
                    x => !string.IsNullOrEmpty(x)
                        ? x
                        : "Введите количество баллов, которые хотите\nсписать в заказ и нажмите на кнопку «Списать»")
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.PointsState, x => x.PointsStatusPanel.State)
                .DisposeWith(disposable);
            
            // While LoadCommand is executing, its IsExecuting value is converted into the whole
            // view's Visibility. WhenAnyObservable follows a replaced ViewModel to that model's
            // command.
            this.WhenAnyObservable(x =>
                x.ViewModel.LoadCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);
        }
    }
}
