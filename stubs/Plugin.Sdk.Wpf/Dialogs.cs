// Stand-in for the maker's plug-in SDK, its dialog part: a modal window that hosts a router of view models,
// the dialog service that opens it and navigates, and the codes a barcode scanner types into an open dialog.
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Enums
{
    /// <summary> How a dialog is attached to the front's window: Strong keeps it on top. </summary>
    public enum ProcessAttachingType { Weak, Strong }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        /// <summary> Creates the view model with the parameters and the screen, and shows it on the screen. </summary>
        IRoutableViewModel Navigate<T>(IScreen screen, params Parameter[] parameters) where T : IRoutableViewModel;
        /// <summary> Creates the view model with the parameters and shows it on the router. </summary>
        IRoutableViewModel Navigate<T>(RoutingState router, params Parameter[] parameters) where T : IRoutableViewModel;
        /// <summary> Opens a modal dialog on the view model and waits until it is closed. </summary>
        void ShowDialog<T>(ProcessAttachingType attachingType, object owner, params Parameter[] parameters) where T : IRoutableViewModel;
        void ShowDialog<T>(params Parameter[] parameters) where T : IRoutableViewModel;
        void ShowNotification(string title, string message, string button);
    }

    public interface IDialogNotifyService
    {
        /// <summary> Codes scanned while a dialog is open. </summary>
        IObservable<string> BarcodeScanned { get; }
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public AppRouterScreen(Action<string> barcodeScanned)
        {
            View = new Window { Width = 900, Height = 640, WindowStartupLocation = WindowStartupLocation.CenterScreen, Title = "SailPlay" };
            View.Content = new RoutedViewHost { Router = Router };
            // a scanner types a code and Enter within moments; a person types slower
            var typed = string.Empty;
            var lastTyped = DateTime.MinValue;
            View.PreviewTextInput += (_, args) =>
            {
                typed = (DateTime.Now - lastTyped).TotalMilliseconds < 100 ? typed + args.Text : args.Text;
                lastTyped = DateTime.Now;
            };
            View.PreviewKeyDown += (_, args) =>
            {
                if (args.Key == Key.Enter && (DateTime.Now - lastTyped).TotalMilliseconds < 100 && typed.Trim().Length > 1)
                    barcodeScanned(typed.Trim());
            };
        }

        public RoutingState Router { get; } = new RoutingState();
        public Window View { get; }
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public sealed class DialogNotifyService : IDialogNotifyService
    {
        private readonly Subject<string> _barcodeScanned = new Subject<string>();

        public IObservable<string> BarcodeScanned => _barcodeScanned;

        public void OnBarcodeScanned(string code) => _barcodeScanned.OnNext(code);
    }

    public sealed class DialogService : IDialogService
    {
        private readonly DialogNotifyService _notifyService;

        public DialogService(DialogNotifyService notifyService)
        {
            _notifyService = notifyService;
        }

        public IRoutableViewModel Navigate<T>(IScreen screen, params Parameter[] parameters) where T : IRoutableViewModel
            => Navigate<T>(screen.Router, parameters.Append(new TypedParameter(typeof(IScreen), screen)).ToArray());

        public IRoutableViewModel Navigate<T>(RoutingState router, params Parameter[] parameters) where T : IRoutableViewModel
        {
            var viewModel = PluginContext.Container.Resolve<T>(parameters);
            router.Navigate.Execute(viewModel).Subscribe();
            return viewModel;
        }

        public void ShowDialog<T>(ProcessAttachingType attachingType, object owner, params Parameter[] parameters) where T : IRoutableViewModel
            => RunModal(() =>
            {
                var screen = new AppRouterScreen(_notifyService.OnBarcodeScanned);
                screen.View.Owner = owner as Window;
                screen.View.Topmost = attachingType == ProcessAttachingType.Strong;
                Navigate<T>(screen, parameters);
                return screen.View;
            });

        public void ShowDialog<T>(params Parameter[] parameters) where T : IRoutableViewModel
            => ShowDialog<T>(ProcessAttachingType.Weak, null, parameters);

        public void ShowNotification(string title, string message, string button)
            => RunModal(() =>
            {
                var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true };
                var close = new Button { Content = button, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
                close.Click += (_, __) => window.Close();
                window.Content = new StackPanel { Margin = new Thickness(16), Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 }, close } };
                return window;
            });

        /// <summary> Shows a window modally on the plug-in's UI thread and waits until it is closed. </summary>
        private static void RunModal(Func<Window> createWindow) => UiThread.Dispatcher.Invoke(() => createWindow().ShowDialog());
    }

    /// <summary> The thread on which the plug-in's windows live; ReactiveUI schedules the UI's work on it. </summary>
    internal static class UiThread
    {
        private static readonly Lazy<Dispatcher> Current = new Lazy<Dispatcher>(Start);

        public static Dispatcher Dispatcher => Current.Value;

        private static Dispatcher Start()
        {
            var started = new TaskCompletionSource<Dispatcher>();
            var thread = new Thread(() =>
            {
                started.SetResult(Dispatcher.CurrentDispatcher);
                Dispatcher.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            RxApp.MainThreadScheduler = new DispatcherScheduler(started.Task.Result);
            return started.Task.Result;
        }
    }
}
