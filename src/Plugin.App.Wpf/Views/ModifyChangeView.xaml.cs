/*
 * ReactiveUI code-behind for a screen that lists Modifiers in ModifiersItemsControl, and wires
 * AddProductButton and BackButton to the view model's commands while it is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class ModifyChangeView : UserControl, IViewFor<ModifyChangeViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ModifyChangeViewModel), typeof(ModifyChangeView));

    public ModifyChangeView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, vm => vm.Modifiers, v => v.ModifiersItemsControl.ItemsSource)
                .DisposeWith(disposable);
            // BindCommand sets the button's command, so the button's enabled state follows the
            // command's CanExecute. Like the list binding, it ends at deactivation.
            this.BindCommand(ViewModel, vm => vm.AddProductCommand, v => v.AddProductButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public ModifyChangeViewModel ViewModel
    {
        get => (ModifyChangeViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // The cast throws for any other view model type; null is accepted.
        set => ViewModel = (ModifyChangeViewModel)value;
    }
}
