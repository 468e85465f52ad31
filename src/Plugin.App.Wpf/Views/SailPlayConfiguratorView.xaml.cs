/*
 * ReactiveUI code-behind for the SailPlay settings form. On each activation it first gives the
 * view model's ViewManager to the six text inputs. It then binds, two ways, the account fields,
 * the tag list and the card-length text to those inputs, and four view model flags to check boxes.
 * Last, it binds the save and close buttons to commands. Every binding goes to the activation's
 * disposable, so edits reach the view model only while the form is active. The theme comes from a
 * ResourceService in the Splat locator, once, at construction.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class SailPlayConfiguratorView : UserControl, IViewFor<SailPlayConfiguratorViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(SailPlayConfiguratorViewModel), typeof(SailPlayConfiguratorView));

    public SailPlayConfiguratorView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // This runs before the bindings and again at every activation. It reads
            // ViewModel.ViewManager, so ViewModel must be set before the form becomes active.
            foreach (var input in new[] { ServerInput, PinCodeInput, StoreDepartmentIdInput, StoreDepartmentKeyInput, TagsListInput, RangeCountCharCardNumberInput })
                input.ViewManager = ViewModel.ViewManager;

            // Bind is two-way: text typed in ServerInput goes to Server, and a new Server value
            // from the view model replaces the text.
            this.Bind(ViewModel, vm => vm.Server, v => v.ServerInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.PinCode, v => v.PinCodeInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.StoreDepartmentId, v => v.StoreDepartmentIdInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.StoreDepartmentKey, v => v.StoreDepartmentKeyInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.TagsList, v => v.TagsListInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.RangeCountCharCardNumber, v => v.RangeCountCharCardNumberInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.IsBonusesUse, v => v.IsBonusesUseCheckBox.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.PrintAdditionalInformation, v => v.PrintAdditionalInformationCheckBox.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.AutoShowLoyalty, v => v.AutoShowLoyaltyCheckBox.IsChecked)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.DarkMode, v => v.DarkModeCheckBox.IsChecked)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.SaveConfigCommand, v => v.SaveButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public SailPlayConfiguratorViewModel ViewModel
    {
        get => (SailPlayConfiguratorViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (SailPlayConfiguratorViewModel)value;
    }
}
