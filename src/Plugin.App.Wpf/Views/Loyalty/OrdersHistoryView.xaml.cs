/*
 * ReactiveUI code-behind that lists the view model's Purchases in PurchasesListBox, and applies
 * the theme from a ResourceService found in the Splat locator.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty;

public partial class OrdersHistoryView : UserControl, IViewFor<OrdersHistoryViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(OrdersHistoryViewModel), typeof(OrdersHistoryView));

    public OrdersHistoryView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, vm => vm.Purchases, v => v.PurchasesListBox.ItemsSource)
                .DisposeWith(disposable);
        });

        // This runs once, at construction, not at each activation. With no locator or no
        // registered ResourceService, the null checks skip the theme and the control keeps its own
        // resources.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public OrdersHistoryViewModel ViewModel
    {
        get => (OrdersHistoryViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (OrdersHistoryViewModel)value;
    }
}
