/*
 * Code-behind for the anonymous promocode screen. On activation it binds the promocode input two
 * ways, shows the status text and state, and binds the Apply and Back buttons to the view model's
 * commands. It applies theme resources once in the constructor.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class AnonymousPromocodeView : UserControl, IViewFor<AnonymousPromocodeViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(AnonymousPromocodeViewModel), typeof(AnonymousPromocodeView));

    public AnonymousPromocodeView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // ViewModel is dereferenced directly, so it must be set before the view activates. The
            // input gets the same ViewManager the view model holds.
            PromocodeInput.ViewManager = ViewModel.ViewManager;
            this.Bind(ViewModel, vm => vm.Promocode, v => v.PromocodeInput.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusPanel.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.PanelState, v => v.StatusPanel.State)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.ApplyCommand, v => v.ApplyButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public AnonymousPromocodeViewModel ViewModel
    {
        get => (AnonymousPromocodeViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (AnonymousPromocodeViewModel)value;
    }
}
