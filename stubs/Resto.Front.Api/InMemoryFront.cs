// Stand-in for iikoFront itself: an in-memory front that implements the plug-in API (orders, clients, assortment,
// payment types, order external data, messages, users with PINs, the buttons that plug-ins add) and loads plug-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public sealed class InMemoryFront : IOperationService, INotificationService, IPluginIntegrationService, IViewManager, IDisposable
    {
        private readonly List<User> _users = new List<User>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<ProductGroup> _groups = new List<ProductGroup>();
        private readonly List<Product> _products = new List<Product>();
        private readonly List<PaymentType> _paymentTypes = new List<PaymentType>();
        private readonly List<IFrontPlugin> _plugins = new List<IFrontPlugin>();
        private readonly Subject<IProduct> _productChanged = new Subject<IProduct>();

        public InMemoryFront()
        {
            Directory.CreateDirectory(ConfigurationFolder);
        }

        /// <summary> A folder of this front's own, removed when it stops. </summary>
        public string ConfigurationFolder { get; } = Path.Combine(Path.GetTempPath(), "iikoFront-" + Guid.NewGuid().ToString("N"));
        public List<ButtonInfo> Buttons { get; } = new List<ButtonInfo>();
        public IObservable<IProduct> ProductChanged => _productChanged;

        /// <summary> Loads a plug-in as iikoFront does: hands it the front's services and creates it. </summary>
        public T LoadPlugin<T>() where T : IFrontPlugin, new()
        {
            FrontServices.Operations = this;
            FrontServices.Notifications = this;
            FrontServices.Integration = this;
            var plugin = new T();
            _plugins.Add(plugin);
            return plugin;
        }

        public void Dispose()
        {
            _plugins.ForEach(plugin => plugin.Dispose());
            _plugins.Clear();
            Directory.Delete(ConfigurationFolder, true);
        }

        // the front's own side: what the restaurant sets up and what the cashier does

        public IUser AddUser(string name, string pin, bool isAdmin = false)
        {
            var user = new User { Id = Guid.NewGuid(), Name = name, Pin = pin, IsAdmin = isAdmin };
            _users.Add(user);
            return user;
        }

        public IProductGroup AddProductGroup(string name, string number, IProductGroup parent = null)
        {
            var group = new ProductGroup { Id = Guid.NewGuid(), Name = name, Number = number, Parent = (ProductGroup)parent, Front = this };
            _groups.Add(group);
            return group;
        }

        public IProduct AddProduct(string name, string number, decimal price, IProductGroup parent = null, bool isActive = true)
        {
            var product = new Product { Id = Guid.NewGuid(), Name = name, Number = number, Price = price, Parent = (ProductGroup)parent, IsActive = isActive };
            _products.Add(product);
            _productChanged.OnNext(product);
            return product;
        }

        public void ChangeProduct(IProduct product, string name, string number)
        {
            var changed = (Product)product;
            changed.Name = name;
            changed.Number = number;
            _productChanged.OnNext(changed);
        }

        public IPaymentType AddPaymentType(string name, PaymentTypeKind kind)
        {
            var type = new PaymentType { Id = Guid.NewGuid(), Name = name, Kind = kind };
            _paymentTypes.Add(type);
            return type;
        }

        public IOrder CreateOrder(IUser waiter = null)
        {
            var order = new Order { Id = Guid.NewGuid(), OpenTime = DateTime.Now, Waiter = waiter, Cashier = waiter };
            order.GuestList.Add(new Guest { Id = Guid.NewGuid(), Name = "Гость 1" });
            _orders.Add(order);
            return order;
        }

        public void AddItem(IOrder order, IProduct product, decimal amount)
            => Edit(session => session.AddOrderProductItem(amount, product, order, order.Guests.First()));

        public void AddPayment(IOrder order, IPaymentType type, decimal sum)
            => Edit(session => session.AddPaymentItem(sum, type, order));

        public void CloseOrder(IOrder order)
        {
            var closed = (Order)GetOrderById(order.Id);
            closed.Status = OrderStatus.Closed;
            closed.CloseTime = DateTime.Now;
        }

        private void Edit(Action<IEditSession> change)
        {
            var session = CreateEditSession();
            change(session);
            SubmitChanges(null, session);
        }

        // IOperationService

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = _users.FirstOrDefault(item => item.Pin == pin)
                ?? throw new EntityNotFoundException("Пользователь с таким PIN-кодом не найден");
            return new Credentials { User = user };
        }

        /// <summary>
        /// This stub always returns "+7", whatever country the front is set up for. The front's own
        /// method gives the phone code of its host country.
        /// </summary>
        public string GetHostCountryPhoneCode() => "+7";

        public void AddButtonToOrderEditScreen(string caption, Action<IViewManager, IOperationService, IOrder> callback)
            => Buttons.Add(new ButtonInfo { Screen = "order", Caption = caption, Press = order => callback(this, this, order) });

        public void AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
            => Buttons.Add(new ButtonInfo { Screen = "plug-ins menu", Caption = caption, Press = _ => callback(this) });

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
            => _orders.Where(order => (includeDeleted || order.Status != OrderStatus.Deleted)
                                      && (includeClosed || order.Status != OrderStatus.Closed)).ToList();

        public IOrder GetOrderById(Guid id)
            => _orders.FirstOrDefault(order => order.Id == id) ?? throw new EntityNotFoundException($"Order {id} not found");

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
            => ((Order)GetOrderById(order.Id)).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
            => ((Order)GetOrderById(order.Id)).ExternalData[key] = value;

        public IClient GetClientById(Guid id)
            => _clients.FirstOrDefault(client => client.Id == id) ?? throw new EntityNotFoundException($"Client {id} not found");

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime created, ICredentials credentials)
        {
            var client = new Client
            {
                Id = id,
                Name = name,
                CardNumber = cardNumber,
                Phones = (phones ?? new List<PhoneDto>()).Select(phone => new ClientPhone { IsMain = phone.IsMain, Value = phone.PhoneValue }).ToList(),
                Emails = new List<ClientEmail>()
            };
            _clients.Add(client);
            return client;
        }

        public void ChangeClientName(string name, IClient client, ICredentials credentials)
            => ((Client)GetClientById(client.Id)).Name = name;

        public void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials)
            => ((Client)GetClientById(client.Id)).Emails = emails.Select(email => new ClientEmail { IsMain = email.IsMain, Value = email.EmailValue }).ToList();

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            var changed = OpenOrder(order);
            if (!changed.CustomerIdList.Contains(client.Id))
                changed.CustomerIdList.Add(client.Id);
        }

        public void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client)
            => OpenOrder(order).CustomerIdList.Remove(client.Id);

        public IClient TryGetClientByPhone(ICredentials credentials, string phone)
            => _clients.FirstOrDefault(client => client.Phones.Any(item => item.Value == phone));

        public IReadOnlyList<IClient> SearchClients(ICredentials credentials, string text, SearchType searchType, ClientFields fields)
            => _clients.Where(client => fields.HasFlag(ClientFields.CustomerId) && client.CardNumber != null
                                        && (searchType == SearchType.Equals ? client.CardNumber == text : client.CardNumber.Contains(text)))
                .ToList();

        // messages shown to the cashier
        public void AddErrorMessage(string message) => Console.WriteLine("error: " + message);
        public void AddWarningMessage(string message) => Console.WriteLine("warning: " + message);
        public void AddNotificationMessage(string message) => Console.WriteLine("notification: " + message);

        public IReadOnlyList<IProductGroup> GetProductGroups() => _groups.ToList();
        public IReadOnlyList<IProduct> GetAllProducts() => _products.ToList();

        public IProduct GetProductById(Guid id)
            => TryGetProductById(id) ?? throw new EntityNotFoundException($"Product {id} not found");

        public IProduct TryGetProductById(Guid id) => _products.FirstOrDefault(product => product.Id == id);

        /// <summary> Products here are sold without modifiers. </summary>
        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product) => new List<IGroupModifier>();

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _paymentTypes.ToList();

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var changes = ((EditSession)editSession).Changes;
            var orders = changes.Select(change => OpenOrder(change.Order)).ToList();
            for (var i = 0; i < changes.Count; i++)
                changes[i].Apply(orders[i]);
        }

        // IViewManager

        public void ChangeProgressBarMessage(string message) { }

        /// <summary> No one types on this front's keyboard: the input is cancelled. </summary>
        public string ShowKeyboard(string title, string text) => null;

        private Order OpenOrder(IOrder order)
        {
            var found = (Order)GetOrderById(order.Id);
            if (found.Status != OrderStatus.New)
                throw new ConstraintViolationException($"Order {order.Id} is {found.Status} and cannot be changed");
            return found;
        }

        private sealed class EditSession : IEditSession
        {
            public List<(IOrder Order, Action<Order> Apply)> Changes { get; } = new List<(IOrder, Action<Order>)>();

            public IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IGuest guest)
            {
                var item = new OrderProductItem { Product = product, Amount = amount, Price = ((Product)product).Price };
                Changes.Add((order, changed => changed.ItemList.Add(item)));
                return item;
            }

            public void AddOrderModifierItem(decimal amount, IProduct modifier, IOrder order, IOrderProductItem productItem)
                => Changes.Add((order, changed => ((OrderProductItem)productItem).Modifiers.Add((modifier, amount))));

            public void AddPaymentItem(decimal sum, IPaymentType paymentType, IOrder order)
                => Changes.Add((order, changed => changed.PaymentList.Add(new PaymentItem { Type = paymentType, Sum = sum })));
        }

        private sealed class User : IUser
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Pin { get; set; }
            public bool IsAdmin { get; set; }
        }

        private sealed class Credentials : ICredentials
        {
            public IUser User { get; set; }
        }

        private sealed class Order : IOrder
        {
            public Guid Id { get; set; }
            public OrderStatus Status { get; set; }
            public List<Guid> CustomerIdList { get; } = new List<Guid>();
            public IReadOnlyList<Guid> CustomerIds => CustomerIdList.ToList();
            public DateTime OpenTime { get; set; }
            public DateTime? CloseTime { get; set; }
            public IUser Cashier { get; set; }
            public IUser Waiter { get; set; }
            public List<Guest> GuestList { get; } = new List<Guest>();
            public IReadOnlyList<IGuest> Guests => GuestList.ToList();
            public List<IOrderProductItem> ItemList { get; } = new List<IOrderProductItem>();
            public IReadOnlyList<IOrderProductItem> Items => ItemList.ToList();
            public List<IPaymentItem> PaymentList { get; } = new List<IPaymentItem>();
            public IReadOnlyList<IPaymentItem> Payments => PaymentList.ToList();
            public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
        }

        private sealed class Guest : IGuest
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
        }

        private sealed class OrderProductItem : IOrderProductItem
        {
            public IProduct Product { get; set; }
            public decimal Amount { get; set; }
            public decimal Price { get; set; }
            public List<(IProduct Modifier, decimal Amount)> Modifiers { get; } = new List<(IProduct, decimal)>();
        }

        private sealed class PaymentItem : IPaymentItem
        {
            public IPaymentType Type { get; set; }
            public decimal Sum { get; set; }
        }

        private sealed class PaymentType : IPaymentType
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public PaymentTypeKind Kind { get; set; }
        }

        private sealed class Client : IClient
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string CardNumber { get; set; }
            public IReadOnlyList<ClientPhone> Phones { get; set; }
            public IReadOnlyList<ClientEmail> Emails { get; set; }
        }

        private sealed class ProductGroup : IProductGroup
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public ProductGroup Parent { get; set; }
            public IProductGroup TryGetParent() => Parent;
            public IReadOnlyList<IProduct> TryGetChildProducts() => Front._products.Where(product => product.Parent == this).ToList();
            public IReadOnlyList<IProductGroup> TryGetChildGroups() => Front._groups.Where(group => group.Parent == this).ToList();
            public InMemoryFront Front { get; set; }
        }

        private sealed class Product : IProduct
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public bool IsActive { get; set; }
            public decimal Price { get; set; }
            public ProductGroup Parent { get; set; }
            public IProductGroup TryGetParent() => Parent;
        }
    }
}
