/*
 * Adds one unit of the bound product to its order when the button's command runs, or opens a
 * modifier dialog if the product has group modifiers. The command starts a thread-pool task that
 * marshals the work onto the screen view's dispatcher, so order edits and messages happen on the
 * UI thread. Product must be assigned before the command executes, because its Order,
 * OperationService, Screen and ViewService supply all the context.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.App.Models.SailPlay;
using Plugin.App.Workers;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Plugin.App.Wpf.Controls {
    public class AddProductButtonViewModel : ReactiveObject, IDisposable {
        private readonly CompositeDisposable _disposables;
        private readonly AddProductButton _view;
        [Reactive]
        public AddProductItem Product { get; set; }
        public ReactiveCommand<Unit, Unit> AddProductCommand { get; }
        public AddProductButtonViewModel(AddProductButton view) {
            _view = view;
            AddProductCommand = ReactiveCommand.CreateFromObservable(AddProduct);

            var disposables = new CompositeDisposable();
            // Subscribing to ThrownExceptions stops ReactiveUI from routing command errors to its
            // default handler, which would rethrow them; Dispose releases this subscription.
            AddProductCommand.ThrownExceptions.Subscribe(ex => { }).DisposeWith(disposables);
            _disposables = disposables;
        }

        /// <summary>
        /// StartNew queues AddProductOnUiThread on the thread pool, and the command completes once
        /// that task finishes.
        /// </summary>
        IObservable<Unit> AddProduct() => Observable.StartAsync(() => Task.Factory.StartNew(AddProductOnUiThread), RxApp.MainThreadScheduler);

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        private void AddProductOnUiThread() {
            (Product.Screen as AppRouterScreen)?.View.Dispatcher.Invoke(() => {
                try
                {
                    if (Product.Order == null) return;
                    if (Product.OperationService == null) return;

                    var product = Product.OperationService.GetProductById(Product.Id);
                    // The item goes to the order's first guest, or to null when the order has no
                    // guests.
                    var guest = Product.Order.Guests.AsEnumerable().FirstOrDefault();
                    var modifiers = Product.OperationService.GetGroupModifiers(product);

                    // Products with group modifiers are not added here; the modifier dialog
                    // receives the same AddProductItem and the modifier list to finish the
                    // selection.
                    if (modifiers.Any())
                    {
                        Product.ViewService.NavigateToModifyChangeDialog(Product.Screen, Product, modifiers);
                        return;
                    }

                    var editSession = Product.OperationService.CreateEditSession();
                    var order = Product.OperationService.GetOrderById(Product.Order.Id);

                    // Each press adds a fixed quantity of 1.
                    editSession.AddOrderProductItem(1,
                        product,
                        order,
                        guest);

                    Product.OperationService.SubmitChanges(Product.Credentials, editSession);

                    Product.OperationService.AddNotificationMessage($"Блюдо '{product?.Name}' было добавлено.");
                }
                catch (Resto.Front.Api.Exceptions.EntityNotFoundException)
                {
                    // Every exception type shows the same user message.
                    Product.OperationService.AddErrorMessage("Не удалось добавить позицию.");
                }
                catch (Resto.Front.Api.Exceptions.ConstraintViolationException)
                {
                    Product.OperationService.AddErrorMessage("Не удалось добавить позицию.");
                }
                catch (Exception)
                {
                    Product.OperationService.AddErrorMessage("Не удалось добавить позицию.");
                }
        });
    }
    }
}
