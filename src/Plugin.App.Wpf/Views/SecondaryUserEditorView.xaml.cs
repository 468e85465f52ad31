/*
 * ReactiveUI code-behind for editing a guest's last, first and middle name, birth date and sex. At
 * each activation it gives the four text inputs the view model's ViewManager and binds them two
 * ways. It shows sex through two radio buttons and wires the Save and NotSave buttons to commands.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views;

public partial class SecondaryUserEditorView : UserControl, IViewFor<SecondaryUserEditorViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(SecondaryUserEditorViewModel), typeof(SecondaryUserEditorView));

    public SecondaryUserEditorView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // This reads ViewModel.ViewManager at activation, so ViewModel has to be set before
            // the editor is shown.
            foreach (var input in new[] { LastNameInput, FirstNameInput, MiddleNameInput, BirthDateInput })
                input.ViewManager = ViewModel.ViewManager;

            this.Bind(ViewModel, vm => vm.LastName, v => v.LastNameInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.FirstName, v => v.FirstNameInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.MiddleName, v => v.MiddleNameInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.BirthDate, v => v.BirthDateInput.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.IsMale, v => v.MaleRadio.IsChecked)
                .DisposeWith(disposable);
            // Only MaleRadio writes IsMale back; FemaleRadio just shows its inverse. For example,
            // IsMale false checks FemaleRadio. So choosing female reaches the view model only when
            // MaleRadio becomes unchecked.
            this.OneWayBind(ViewModel, vm => vm.IsMale, v => v.FemaleRadio.IsChecked, isMale => !isMale)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.NotSaveCommand, v => v.NotSaveButton)
                .DisposeWith(disposable);
        });

        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public SecondaryUserEditorViewModel ViewModel
    {
        get => (SecondaryUserEditorViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (SecondaryUserEditorViewModel)value;
    }
}
