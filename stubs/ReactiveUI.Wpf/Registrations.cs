// Stand-in for ReactiveUI.WPF's registrations: views are activated when loaded, and view properties that are
// dependency properties notify bindings of their changes.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;

namespace ReactiveUI.Wpf
{
    public sealed class Registrations : IWantsToRegisterStuff
    {
        /// <summary>
        /// Registers only view activation and dependency-property change tracking, whereas
        /// ReactiveUI's WPF registrations also register other services, such as type converters,
        /// and set RxApp's main-thread scheduler to the WPF dispatcher.
        /// </summary>
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        }
    }

    public sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }

    public sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
            => typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (_, __) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return () => descriptor.RemoveValueChanged(sender, handler);
            });
        }

        private static DependencyProperty FindProperty(Type type, string propertyName)
            => type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as DependencyProperty;
    }
}
