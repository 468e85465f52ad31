/*
 * Talks to SailPlay's purchases API for the plug-in: it checks a promo code, sends a closed
 * iikoFront order as a SailPlay purchase, and maps a guest's offers to iikoFront products.
 * SendOrder collects the guest's phone and card, the items, the promo codes, the points paid and
 * the order attributes from other services, then posts them in one call. CheckPromocode and
 * SendOrder log errors and return a status or null instead of throwing. GetOffers catches nothing
 * and drops offers whose identifier matches no product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class LoyaltySailPlayService : ILoyaltySailPlayService
    {
        /// <summary> Ответ SailPlay о промокоде. </summary>
        public enum PromocodeStatus
        {
            Ok,
            NotFound,
            NotAvailable,
            /// <summary> SailPlay не ответил. </summary>
            Error
        }

        private readonly ILogger _logger;
        private readonly IPurchasesClient _purchasesClient;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderCouponService _couponService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayAttributesService _attributesService;
        private readonly IProductService _productService;

        public LoyaltySailPlayService(ILogger logger, IPurchasesClient purchasesClient, IOrderUserService orderUserService,
            IOrderCouponService couponService, IOrderPaymentService paymentService, ISailPlayAttributesService attributesService,
            IProductService productService)
        {
            _productService = productService;
            _logger = logger;
            _purchasesClient = purchasesClient;
            _orderUserService = orderUserService;
            _couponService = couponService;
            _paymentService = paymentService;
            _attributesService = attributesService;
        }

        /// <inheritdoc />
        public PromocodeStatus CheckPromocode(string promocode, UserData userData)
        {
            try
            {
                var response = _purchasesClient.CheckPromoCode(promocode);
                if (response.Status == ResponceStatus.OK)
                    return PromocodeStatus.Ok;
                // A refusal whose content contains "not found" counts as NotFound, and every other
                // refusal counts as NotAvailable; a null Content throws and ends as Error.
                return response.Content.Contains("not found") ? PromocodeStatus.NotFound : PromocodeStatus.NotAvailable;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return PromocodeStatus.Error;
            }
        }

        /// <inheritdoc />
        public Response SendOrder(IOrder order)
        {
            try
            {
                var phone = _orderUserService.GetUserPhone(order);
                var card = _orderUserService.GetUserCard(order);

                // Each item sends the product's Number as Sku with its amount and price, so two
                // lattes at 250 become Sku "111", Quantity 2, Price 250. Empty promo codes are
                // dropped. PointsSpent is the sum of the order's points-type payments.
                var response = _purchasesClient.NewPurchase(new Purchase
                {
                    OrderId = order.Id.ToString(),
                    Phone = phone,
                    OriginUserId = card,
                    Items = order.Items.Select(item => new PurchaseItem { Sku = item.Product.Number, Quantity = item.Amount, Price = item.Price }).ToList(),
                    PromoCodes = _couponService.GetCoupons(order).Where(code => !string.IsNullOrEmpty(code)).ToList(),
                    PointsSpent = _paymentService.GetPointsCount(order),
                    Attributes = _attributesService.GetOrderAttributes(order)
                });
                // Only an OK status returns the response; a refusal is logged as a warning and
                // returns null, just as an exception does.
                if (response.Status == ResponceStatus.OK)
                    return response;

                _logger.Warning("SailPlay refused the purchase of order {OrderId}: {Content}", order.Id, response.Content);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return null;
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<IProduct> GetOffers(UserData userData)
            => userData.Offers.Select(_productService.GetProductByIdentifier).Where(product => product != null).ToList();
    }
}
