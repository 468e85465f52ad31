/*
 * Code-behind for the action choice screen. It implements IViewFor so ReactiveUI can attach an
 * ActionChoiceViewModel. On activation it binds the status panel's text and state one way and
 * wires the six action buttons to the view model's commands. All bindings are disposed on
 * deactivation, and theme resources are applied once in the constructor.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class ActionChoiceView : UserControl, IViewFor<ActionChoiceViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ActionChoiceViewModel), typeof(ActionChoiceView));

    public ActionChoiceView()
    {
        InitializeComponent();
        // WhenActivated runs this block on each activation. The bindings registered with
        // disposable are released when the view deactivates.
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusPanel.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.PanelState, v => v.StatusPanel.State)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.GuestCheckinCommand, v => v.GuestCheckinButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.GuestRegistrationCommand, v => v.GuestRegistrationButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.IssueGuestCardCommand, v => v.IssueGuestCardButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.AnonymousPromoCodeCommand, v => v.AnonymousPromoCodeButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.ToPayCommand, v => v.ToPayButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton)
                .DisposeWith(disposable);
        });

        // If Splat has no ResourceService registered, the null-conditional calls skip theming
        // without error.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public ActionChoiceViewModel ViewModel
    {
        get => (ActionChoiceViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// The untyped member forwards to the dependency property. Assigning an object of another type
    /// throws InvalidCastException.
    /// </summary>
    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (ActionChoiceViewModel)value;
    }
}
