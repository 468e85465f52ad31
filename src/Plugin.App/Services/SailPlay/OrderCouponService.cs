/*
 * Stores an order's promo codes as an indented JSON list of strings in the order's external data
 * under one key. GetCoupons reads that list, or returns a new empty list when nothing is stored,
 * and the other methods build on it. GetCoupon treats the last entry as the current code, and
 * DeleteCoupon appends an empty string so the current code becomes empty while earlier codes stay
 * stored.
 */
using System.Collections.Generic;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Newtonsoft.Json;
using System.Linq;
using Plugin.Sdk.Extensions;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderCouponService : IOrderCouponService
    {
        private const string _promocodesKey = "promocodes";

        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;
        
        public OrderCouponService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _credentials = credentials;
        }

        public string GetCoupon(IOrder order)
        {
            var coupons = GetCoupons(order);
            return coupons != null ? coupons.LastOrDefault() : string.Empty;
        }

        public string AddCoupon(IOrder order, string coupon, IOperationService operationService)
        {
            var coupons = GetCoupons(order);
            // A code already in the list is rewritten only when it is empty or the list ends in an
            // empty entry. For example, with ["A", ""], adding "A" removes and re-appends it,
            // giving ["", "A"], so A is current again. On an empty list the first test is already
            // true, so Last is never reached.
            if (!coupons.Contains(coupon) || coupon == string.Empty || coupons.Last() == string.Empty) 
            {
                coupons.Remove(coupon);
                coupons.Add(coupon);
                // Reads use the injected service, but the write goes through the service passed in
                // by the caller.
                operationService.AddOrderExternalData(_promocodesKey, coupons.ToJson(Formatting.Indented), true, order, _credentials);
            }
            return coupon;
        }

        public List<string> GetCoupons(IOrder order)
        {
            var externalData = _operationService.TryGetOrderExternalDataByKey(order, _promocodesKey);

            return string.IsNullOrEmpty(externalData)
                ? new List<string>()
                : externalData.GetObjectFromJson<List<string>>();
        }

        public void DeleteCoupon(IOrder order, IOperationService operationService) => AddCoupon(order, string.Empty, operationService);
    }
}
