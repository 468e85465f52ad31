// Stand-in for ReactiveUI.WPF's RoutedViewHost: shows the view of its router's current view model, found through
// ReactiveUI's view locator.
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty =
            DependencyProperty.Register(nameof(Router), typeof(RoutingState), typeof(RoutedViewHost), new PropertyMetadata(null, OnRouterChanged));

        private IDisposable _subscription;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private static void OnRouterChanged(DependencyObject host, DependencyPropertyChangedEventArgs args)
        {
            var viewHost = (RoutedViewHost)host;
            viewHost._subscription?.Dispose();
            viewHost._subscription = (args.NewValue as RoutingState)?.CurrentViewModel
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(viewHost.Show);
        }

        private void Show(IRoutableViewModel viewModel)
        {
            if (viewModel == null)
            {
                // A null view model leaves the host empty in this stub, whereas ReactiveUI's
                // RoutedViewHost shows its DefaultContent in that case.
                Content = null;
                return;
            }
            var view = ViewLocator.Current.ResolveView(viewModel)
                ?? throw new InvalidOperationException($"No view for {viewModel.GetType().FullName}");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
