/*
 * Builds the OrderAttributes record for an order. Delivery orders get their service type and
 * origin name, and any other order gets the fixed type "Common" and no source. Both branches share
 * the same payment-method classification. Both ask the injected payment service for points and
 * discount counts: WriteOff is set when any points were counted, and NotDiscount is set when no
 * discounts were. Failures while reading payments or the origin are logged and replaced with
 * fallback values instead of being thrown.
 */
using System;
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class SailPlayAttributesService : ISailPlayAttributesService
    {
        private readonly ILogger _logger;
        private readonly IOrderPaymentService _paymentService;

        public SailPlayAttributesService(ILogger logger, IOrderPaymentService paymentService)
        {
            _logger = logger;
            _paymentService = paymentService;
        }

        /// <inheritdoc />
        public OrderAttributes GetOrderAttributes(IOrder order)
        {
            // The delivery check must come first, because only IDeliveryOrder exposes OrderType
            // and OriginName. When OrderType is null, the type falls back to the literal
            // "Delivery" rather than an enum name.
            if (order is IDeliveryOrder deliveryOrder)
            {
                return new OrderAttributes
                {
                    PaymentMethod = PaymentMethod(deliveryOrder),
                    DeliveryType = deliveryOrder.OrderType?.OrderServiceType.ToString() ?? "Delivery",
                    OpenDateTime = deliveryOrder.OpenTime,
                    CloseDateTime = deliveryOrder.CloseTime,
                    CashierId = deliveryOrder.Cashier?.Id,
                    WaiterId = deliveryOrder.Waiter?.Id,
                    Source = GetSourceValue(deliveryOrder),
                    WriteOff = _paymentService.GetPointsCount(deliveryOrder) > 0,
                    NotDiscount = _paymentService.GetDiscountCount(deliveryOrder) == 0
                };
            }

            // A non-delivery order always reports "Common" and a null Source, so GetSourceValue is
            // never called for it.
            return new OrderAttributes
            {
                PaymentMethod = PaymentMethod(order),
                DeliveryType = "Common",
                OpenDateTime = order.OpenTime,
                CloseDateTime = order.CloseTime,
                CashierId = order.Cashier?.Id,
                WaiterId = order.Waiter?.Id,
                Source = null,
                WriteOff = _paymentService.GetPointsCount(order) > 0,
                NotDiscount = _paymentService.GetDiscountCount(order) == 0
            };
        }

        /// <summary> Получить значение атрибута Source </summary>
        private string GetSourceValue(IOrder order)
        {
            // Any exception raised while reading the origin is logged and turned into a null
            // Source, so the attribute build continues.
            try
            {
                if (order is IDeliveryOrder deliveryOrder)
                    return deliveryOrder?.OriginName;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}",
                    ex.Message);
            }

            return null;
        }

        /// <summary> Получить платежный метод </summary>
        private string PaymentMethod(IOrder order)
        {
            try
            {
                var discountPaymentType = _paymentService.GetDiscountPaymentType();
                var pointsPaymentType = _paymentService.GetPointPaymentType();

                // Discount and points payments are dropped so that they never affect the method,
                // and the remaining payments are reduced to their distinct kinds. For example, two
                // cash payments plus a points payment leave the single kind Cash, which gives
                // "cash".
                var paymentTypes = order.Payments
                    .Where(item => item.Type.Id != discountPaymentType.Id)
                    .Where(item => item.Type.Id != pointsPaymentType.Id)
                    .GroupBy(item => item.Type.Kind)
                    .Select(item => item.Key);

                // The number of distinct kinds chooses the result. A single kind is mapped by the
                // switch, a cash payment plus a card payment gives 2 and so "combined", and no
                // remaining payments gives 0 and so "none".
                var count = paymentTypes?.Count() ?? 0;

                if (count == 1)
                {
                    switch (paymentTypes.First())
                    {
                        case PaymentTypeKind.Unknown:
                            return "unknown";
                        case PaymentTypeKind.Cash:
                            return "cash";
                        case PaymentTypeKind.Card:
                            return "card_offline";
                        case PaymentTypeKind.Credit:
                            return "credit";
                        case PaymentTypeKind.WriteOff:
                            return "writeoff";
                        case PaymentTypeKind.Voucher:
                            return "voucher";
                        case PaymentTypeKind.External:
                            return "external";
                        case PaymentTypeKind.SmartSale:
                            return "smart_sale";
                        case PaymentTypeKind.SberOnline:
                            return "sberbank";
                        case PaymentTypeKind.FiscalAggregator:
                            return "trpos";
                        default:
                            return "unknown";
                    }
                }

                if (count > 1)
                {
                    return "combined";
                }

                return "none";
            }
            catch (Exception e)
            {
                // An exception thrown by the payment service or while enumerating payments is
                // logged, and the method reports "none".
                _logger.Error(e, e.Message);
                return "none";
            }
        }
    }
}
