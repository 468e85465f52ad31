/*
 * ReactiveUI code-behind that shows the guest's Level as text and the Privileges list in
 * PrivilegesListBox, both bound one way from the view model while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty;

public partial class UserPrivilegeView : UserControl, IViewFor<UserPrivilegeViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(UserPrivilegeViewModel), typeof(UserPrivilegeView));

    public UserPrivilegeView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Level goes to TextBlock.Text with no converter given.
            this.OneWayBind(ViewModel, vm => vm.Level, v => v.LevelTextBlock.Text)
                .DisposeWith(disposable);
            // Both bindings share one disposable, so deactivation removes them together.
            this.OneWayBind(ViewModel, vm => vm.Privileges, v => v.PrivilegesListBox.ItemsSource)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public UserPrivilegeViewModel ViewModel
    {
        get => (UserPrivilegeViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (UserPrivilegeViewModel)value;
    }
}
