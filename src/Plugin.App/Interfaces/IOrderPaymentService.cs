using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary> Оплаты заказа баллами и скидкой SailPlay. </summary>
    public interface IOrderPaymentService
    {
        IPaymentType GetPointPaymentType();
        IPaymentType GetDiscountPaymentType();
        decimal GetPointsCount(IOrder order);
        decimal GetDiscountCount(IOrder order);
    }
}
