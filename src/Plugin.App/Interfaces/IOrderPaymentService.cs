using Resto.Front.Api;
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

        /// <summary> Списать баллы в заказ оплатой типа баллов SailPlay. </summary>
        void AddPoints(IOrder order, decimal points, IOperationService operationService);
    }
}
