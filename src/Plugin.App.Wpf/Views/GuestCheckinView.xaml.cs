/*
 * A WPF check-in view that binds phone and card inputs, the back and continue buttons, its own
 * visibility and a status panel to GuestCheckinViewModel. All bindings are made in WhenActivated
 * and disposed when the view deactivates. The phone and card inputs exclude each other: only one
 * accepts input at a time. Theme resources are applied once, in the constructor.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class GuestCheckinView : UserControl, IViewFor<GuestCheckinViewModel>
{
    /// <summary>
    /// Backing dependency property for ViewModel, so the WPF property system holds the view model
    /// that the bindings read.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(GuestCheckinViewModel), typeof(GuestCheckinView));

    /// <summary>
    /// Стуктура представления.
    /// </summary>
    public GuestCheckinView(IOperationService operationService)
    {
        // Named controls such as PhoneInput exist only after this call, so it must come before the
        // bindings use them.
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.Bind(ViewModel, vm => vm.Phone, v => v.PhoneInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.ViewManager, v => v.PhoneInput.ViewManager)
                .DisposeWith(disposable);
            // The clear button is offered only when Phone holds more than the phone code; a value
            // equal to the code alone gives false.
            this.OneWayBind(ViewModel, x => x.Phone, x => x.PhoneInput.IsCleanable,
                     x => x != PhoneHelper.GetPhoneCode(operationService))
                .DisposeWith(disposable);
            // Phone entry stays enabled only while Card is exactly the empty string; a null Card
            // also disables it.
            this.OneWayBind(ViewModel, x => x.Card, x => x.PhoneInput.IsEnabled, x => x == string.Empty)
                .DisposeWith(disposable);
            this.Bind(ViewModel, x => x.Card, x => x.CardInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.ViewManager, v => v.CardInput.ViewManager)
                .DisposeWith(disposable);
            // Card entry is enabled only while Phone equals the phone code, so typing past the
            // code disables it.
            this.OneWayBind(ViewModel, x => x.Phone, x => x.CardInput.IsEnabled,
                    x => x == PhoneHelper.GetPhoneCode(operationService))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton)
                .DisposeWith(disposable);

            // Both IsExecuting streams set the same Visibility, so the latest value from either
            // command decides.
            this.WhenAnyObservable(x => x.ViewModel.ContinueCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);
            this.WhenAnyObservable(x => x.ViewModel.LoadCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.PanelState, v => v.StatusPanel.State)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.StatusMessage, v => v.StatusPanel.Text)
                .DisposeWith(disposable);
        });

        // If the locator or the service is missing, theming is skipped without an error.
        var resourceService = Locator.Current?.GetService<ResourceService>();
        resourceService?.SetTheme(Resources);
    }

    public GuestCheckinViewModel ViewModel
    {
        get => (GuestCheckinViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // Null is passed through, and any other type throws InvalidCastException.
        set => ViewModel = (GuestCheckinViewModel)value;
    }
}
