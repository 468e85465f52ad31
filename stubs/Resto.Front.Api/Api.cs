// Stand-in for iikoFront's plug-in API (Resto.Front.Api): the services that iikoFront hands to a plug-in.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary> A plug-in: created by the front with no arguments, disposed when the front stops. </summary>
    public interface IFrontPlugin : IDisposable { }

    /// <summary> What the front hands to the plug-ins it loads. </summary>
    public static class FrontServices
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        /// <summary> The country's telephone code of the restaurant, such as "+7". </summary>
        string GetHostCountryPhoneCode();
        void AddButtonToOrderEditScreen(string caption, Action<IViewManager, IOperationService, IOrder> callback);
        void AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);

        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IOrder GetOrderById(Guid id);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);

        IClient GetClientById(Guid id);
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime created, ICredentials credentials);
        void ChangeClientName(string name, IClient client, ICredentials credentials);
        void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client);
        IClient TryGetClientByPhone(ICredentials credentials, string phone);
        IReadOnlyList<IClient> SearchClients(ICredentials credentials, string text, SearchType searchType, ClientFields fields);

        void AddErrorMessage(string message);
        void AddWarningMessage(string message);
        void AddNotificationMessage(string message);

        IReadOnlyList<IProductGroup> GetProductGroups();
        IReadOnlyList<IProduct> GetAllProducts();
        IProduct GetProductById(Guid id);
        IProduct TryGetProductById(Guid id);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product);
        IReadOnlyList<IPaymentType> GetPaymentTypes();

        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
    }

    /// <summary> Changes of the order that are made together by <see cref="IOperationService.SubmitChanges"/>. </summary>
    public interface IEditSession
    {
        /// <summary> Adds the product to the order; the item given back takes the modifiers added in the same session. </summary>
        IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IGuest guest);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IOrder order, IOrderProductItem productItem);
        void AddPaymentItem(decimal sum, IPaymentType paymentType, IOrder order);
    }

    public interface INotificationService
    {
        IObservable<IProduct> ProductChanged { get; }
    }

    public interface IPluginIntegrationService
    {
        /// <summary> The folder where the plug-in keeps its configuration. </summary>
        string ConfigurationFolder { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    using Resto.Front.Api.Exceptions;

    public static class OperationServiceExtensions
    {
        public static IOrder TryGetOrderById(this IOperationService operationService, Guid id)
        {
            try { return operationService.GetOrderById(id); }
            catch (EntityNotFoundException) { return null; }
        }

        public static IClient TryGetClientById(this IOperationService operationService, Guid id)
        {
            try { return operationService.GetClientById(id); }
            catch (EntityNotFoundException) { return null; }
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        /// <summary> Shows the front's on-screen keyboard; what the user typed, null when cancelled. </summary>
        string ShowKeyboard(string title, string text);
    }
}
