// Stand-in for iikoFront's plug-in API (Resto.Front.Api.Data.*): the front's entities as a plug-in sees them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public enum OrderServiceType { Common, DeliveryByCourier, DeliveryPickUp }

    public interface IOrder
    {
        Guid Id { get; }
        OrderStatus Status { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        IUser Cashier { get; }
        IUser Waiter { get; }
        IReadOnlyList<IGuest> Guests { get; }
        IReadOnlyList<IOrderProductItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IOrderType OrderType { get; }
        string OriginName { get; }
    }

    public interface IOrderType
    {
        OrderServiceType OrderServiceType { get; }
    }

    public interface IGuest
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOrderProductItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Unknown, Cash, Card, Credit, WriteOff, Voucher, External, SmartSale, SberOnline, FiscalAggregator }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        bool IsActive { get; }
        IProductGroup TryGetParent();
    }

    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        IProductGroup TryGetParent();
        IReadOnlyList<IProduct> TryGetChildProducts();
        IReadOnlyList<IProductGroup> TryGetChildGroups();
    }

    /// <summary> A group of modifiers that a product is sold with. </summary>
    public interface IGroupModifier
    {
        string Name { get; }
        IReadOnlyList<IProduct> Items { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }
        string Name { get; }
        string CardNumber { get; }
        IReadOnlyList<ClientPhone> Phones { get; }
        IReadOnlyList<ClientEmail> Emails { get; }
    }

    public sealed class ClientPhone
    {
        public bool IsMain { get; set; }
        public string Value { get; set; }
    }

    public sealed class ClientEmail
    {
        public bool IsMain { get; set; }
        public string Value { get; set; }
    }

    public sealed class PhoneDto
    {
        public bool IsMain { get; set; }
        public string PhoneValue { get; set; }
    }

    public sealed class EmailDto
    {
        public bool IsMain { get; set; }
        public string EmailValue { get; set; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType { Equals, Contains }

    [Flags]
    public enum ClientFields { None = 0, CustomerId = 1 }
}

namespace Resto.Front.Api.Data.Security
{
    /// <summary> Who makes a change: a user signed in by PIN. </summary>
    public interface ICredentials
    {
        IUser User { get; }
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        bool IsAdmin { get; }
    }
}

namespace Resto.Front.Api.Data.View
{
    /// <summary> A button that a plug-in added to the front. </summary>
    public sealed class ButtonInfo
    {
        public string Screen { get; set; }
        public string Caption { get; set; }
        public Action<Orders.IOrder> Press { get; set; }
    }
}
