/*
 * Reads, adds and deletes an order's promo codes; adding and deleting take an operation service to
 * edit the order.
 */
using System.Collections.Generic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary> Промокоды, добавленные в заказ. </summary>
    public interface IOrderCouponService
    {
        string GetCoupon(IOrder order);
        string AddCoupon(IOrder order, string coupon, IOperationService operationService);
        List<string> GetCoupons(IOrder order);
        void DeleteCoupon(IOrder order, IOperationService operationService);
    }
}
