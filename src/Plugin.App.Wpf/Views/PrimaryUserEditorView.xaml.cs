/*
 * A WPF user control that acts as the ReactiveUI view for a primary-user editor and switches
 * between a registration layout and a new-card layout. When activated, it binds the view model's
 * mode, phone, card and PIN values and its commands to named controls. Each binding is added to
 * the activation disposable, so all of them are released on deactivation. The Loaded handler then
 * passes the view model's ViewManager to the four inputs.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Enums;
using Plugin.Sdk.Wpf.Helpers;
using ReactiveUI;
using Resto.Front.Api;
using Splat;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.Views
{
    public partial class PrimaryUserEditorView : UserControl, IViewFor<PrimaryUserEditorViewModel>
    {
        /// <summary>
        /// Dependency property that stores ViewModel, so the view model can be set or bound from
        /// XAML like any other WPF property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(PrimaryUserEditorViewModel), typeof(PrimaryUserEditorView));

        public PrimaryUserEditorView(IOperationService operationService)
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Registration mode shows this title, RegistrationButton and CardInput. NewCard
                // mode shows the matching three NewCard controls. Any other mode collapses all
                // six.
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.RegistrationTitle.Visibility, x => x == PrimaryUserEditorMode.Registration
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.RegistrationButton.Visibility, x => x == PrimaryUserEditorMode.Registration
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.CardInput.Visibility, x => x == PrimaryUserEditorMode.Registration
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.NewCardTitle.Visibility, x => x == PrimaryUserEditorMode.NewCard
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.NewCardButton.Visibility, x => x == PrimaryUserEditorMode.NewCard
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.EditorMode, x => x.NewCardInput.Visibility, x => x == PrimaryUserEditorMode.NewCard
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, x => x.Phone, x => x.PhoneInput.Text)
                    .DisposeWith(disposable);
                // The clear option is offered only while Phone differs from the phone code
                // returned by PhoneHelper.GetPhoneCode. That code is fetched again on every change
                // of Phone.
                this.OneWayBind(ViewModel, x => x.Phone, x => x.PhoneInput.IsCleanable, x => x != PhoneHelper.GetPhoneCode(operationService))
                    .DisposeWith(disposable);
                // CardInput and NewCardInput both bind two-way to the same Card property, so text
                // entered in either one appears in the other.
                this.Bind(ViewModel, x => x.Card, x => x.CardInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Card, x => x.NewCardInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.PinCode, x => x.PinCodeInput.Text)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
                // The command is assigned one-way to the button's Command property rather than
                // being wired with BindCommand.
                this.OneWayBind(ViewModel, x => x.SendSmsCodeCommand, x => x.SendSmsCodeButton.Command)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CreateGuestCommand, x => x.RegistrationButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CreateNewCardCommand, x => x.NewCardButton)
                    .DisposeWith(disposable);

                // Both IsExecuting streams write to this control's own Visibility through
                // TrueToHiddenConverter, so whichever command emitted last decides the value.
                this.WhenAnyObservable(x => x.ViewModel.CreateGuestCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                
                this.WhenAnyObservable(x => x.ViewModel.CreateNewCardCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });
            // The theme is applied only when a ResourceService can be resolved; otherwise the
            // control keeps its default resources.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        public PrimaryUserEditorViewModel ViewModel
        {
            get => (PrimaryUserEditorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel is read without a null check, so it must be assigned before Loaded fires.
            PhoneInput.ViewManager = ViewModel.ViewManager;
            PinCodeInput.ViewManager = ViewModel.ViewManager;
            CardInput.ViewManager = ViewModel.ViewManager;
            NewCardInput.ViewManager = ViewModel.ViewManager;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The setter casts the value, so an object of another type throws
            // InvalidCastException, while null is accepted.
            set => ViewModel = (PrimaryUserEditorViewModel) value;
        }
    }
}
