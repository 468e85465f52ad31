using Autofac;
using Plugin.Sdk.Wpf;
using ReactiveUI;

namespace Plugin.App.Wpf.Helpers
{
    /// <summary>
    /// Находит представление модели в контейнере плагина: представлениям нужны параметры конструктора.
    /// </summary>
    public sealed class ContainerViewLocator : IViewLocator
    {
        public IViewFor ResolveView<T>(T viewModel, string contract = null)
        {
            var viewType = typeof(IViewFor<>).MakeGenericType(viewModel.GetType());
            return PluginContext.Container.TryResolve(viewType, out var view) ? (IViewFor)view : null;
        }
    }
}
