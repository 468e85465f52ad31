/*
 * ReactiveUI code-behind that shows the Offers list of its view model in OffersItemsControl, and
 * keeps that binding only while the control is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty;

public partial class OffersView : UserControl, IViewFor<OffersViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(OffersViewModel), typeof(OffersView));

    public OffersView()
    {
        InitializeComponent();
        // This block runs at each activation. The binding is disposed at deactivation and made
        // again if the view comes back.
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, vm => vm.Offers, v => v.OffersItemsControl.ItemsSource)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public OffersViewModel ViewModel
    {
        get => (OffersViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // Any value that is not an OffersViewModel throws InvalidCastException here.
        set => ViewModel = (OffersViewModel)value;
    }
}
