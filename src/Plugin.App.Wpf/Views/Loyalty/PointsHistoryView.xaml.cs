/*
 * ReactiveUI code-behind that binds the view model's Operations, one way, to
 * OperationsListBox.ItemsSource while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty;

public partial class PointsHistoryView : UserControl, IViewFor<PointsHistoryViewModel>
{
    /// <summary>
    /// It is registered with no default value, so ViewModel reads null until the host sets it.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(PointsHistoryViewModel), typeof(PointsHistoryView));

    public PointsHistoryView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // OneWayBind also follows a later change of ViewModel itself, so a view model swapped
            // in while the view is active refills the list.
            this.OneWayBind(ViewModel, vm => vm.Operations, v => v.OperationsListBox.ItemsSource)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public PointsHistoryViewModel ViewModel
    {
        get => (PointsHistoryViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (PointsHistoryViewModel)value;
    }
}
