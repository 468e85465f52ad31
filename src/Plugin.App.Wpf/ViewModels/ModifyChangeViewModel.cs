/*
 * Lets the user pick modifiers for a product, then adds the product with the chosen modifiers to
 * its order in a single edit session. The constructor flattens every modifier group into
 * ModifierChoice entries that the view binds to. AddProduct reads their IsChosen flags, submits
 * the session with the product item's credentials, and navigates back on success. Both commands
 * run their method on a background task, and navigation goes through the host view's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.Data.Assortment;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Выбор модификаторов продукта перед добавлением его в заказ.
    /// </summary>
    public class ModifyChangeViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary> Модификатор группы и выбран ли он. </summary>
        public class ModifierChoice
        {
            public string Name { get; set; }
            public IProduct Product { get; set; }
            public bool IsChosen { get; set; }
        }

        private readonly ILogger _logger;
        private readonly AddProductItem _productItem;

        public ModifyChangeViewModel(ILogger logger, AddProductItem productItem, IReadOnlyList<IGroupModifier> modifiers, IScreen screen)
        {
            _logger = logger;
            _productItem = productItem;
            HostScreen = screen;
            // Group structure is dropped here. A group named Sauce with items Ketchup and Mayo
            // yields two choices, "Sauce: Ketchup" and "Sauce: Mayo", each holding its item as
            // Product.
            Modifiers = modifiers.SelectMany(group => group.Items.Select(item => new ModifierChoice { Name = $"{group.Name}: {item.Name}", Product = item })).ToList();
            AddProductCommand = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(AddProduct), RxApp.MainThreadScheduler));
            BackCommand = ReactiveCommand.CreateFromObservable(() => Observable.StartAsync(() => Task.Factory.StartNew(Back), RxApp.MainThreadScheduler));
            AddProductCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            BackCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
        }

        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "ModifyChangeView";
        public IScreen HostScreen { get; }
        public List<ModifierChoice> Modifiers { get; }
        public ReactiveCommand<Unit, Unit> AddProductCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        public void AddProduct()
        {
            var operationService = _productItem.OperationService;
            try
            {
                // The product and the order are fetched by id, so the edit session works on the
                // current state rather than on the objects held by AddProductItem.
                var product = operationService.GetProductById(_productItem.Id);
                var order = operationService.GetOrderById(_productItem.Order.Id);
                // The item goes to the order's first guest. If the order has no guests, null is
                // passed as the guest.
                var guest = order.Guests.FirstOrDefault();
                var editSession = operationService.CreateEditSession();
                // The product is added with amount 1. Every chosen modifier is attached to this
                // new item, also with amount 1.
                var productItem = editSession.AddOrderProductItem(1, product, order, guest);
                foreach (var modifier in Modifiers.Where(item => item.IsChosen))
                    editSession.AddOrderModifierItem(1, modifier.Product, order, productItem);
                // All additions reach the operation service in this one call, after the loop has
                // queued them.
                operationService.SubmitChanges(_productItem.Credentials, editSession);
                operationService.AddNotificationMessage($"Блюдо '{product.Name}' было добавлено.");
                // Back is reached only after a successful submit. On an exception the screen stays
                // open and an error notification is shown.
                Back();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                operationService.AddErrorMessage("Не удалось добавить позицию.");
            }
        }

        public void Back()
        {
            try
            {
                Dispatcher.Invoke(() => HostScreen.Router.NavigateBack.Execute().Subscribe());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
    }
}
