/*
 * Finds the iikoFront payment types for SailPlay points and discount by their fixed names and sums
 * an order's payments of each type. AddPoints adds a points payment to the order through an edit
 * session. If a payment type is missing, its sum is 0.
 */
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class OrderPaymentService : IOrderPaymentService
    {
        /// <summary> Тип оплаты iikoFront для списания баллов SailPlay. </summary>
        public const string PointPaymentTypeName = "SailPlay баллы";
        /// <summary> Тип оплаты iikoFront для скидки SailPlay. </summary>
        public const string DiscountPaymentTypeName = "SailPlay скидка";

        /// <summary>
        /// This service is used only to list payment types, while AddPoints edits through the
        /// operation service passed to it.
        /// </summary>
        private readonly IOperationService _operationService;
        /// <summary>
        /// These credentials sign the changes AddPoints submits.
        /// </summary>
        private readonly ICredentials _credentials;

        public OrderPaymentService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _credentials = credentials;
        }

        /// <inheritdoc />
        public IPaymentType GetPointPaymentType() => GetPaymentType(PointPaymentTypeName);

        /// <inheritdoc />
        public IPaymentType GetDiscountPaymentType() => GetPaymentType(DiscountPaymentTypeName);

        /// <inheritdoc />
        public decimal GetPointsCount(IOrder order) => GetSum(order, GetPointPaymentType());

        /// <inheritdoc />
        public decimal GetDiscountCount(IOrder order) => GetSum(order, GetDiscountPaymentType());

        /// <inheritdoc />
        public void AddPoints(IOrder order, decimal points, IOperationService operationService)
        {
            var editSession = operationService.CreateEditSession();
            // The order is looked up again by Id through the given operation service, rather than
            // using the instance that was passed in.
            editSession.AddPaymentItem(points, GetPointPaymentType(), operationService.GetOrderById(order.Id));
            // The payment is added to the order only when the edit session is submitted.
            operationService.SubmitChanges(_credentials, editSession);
        }

        /// <summary>
        /// Returns the first payment type whose name matches exactly, case included, or null if
        /// none does.
        /// </summary>
        private IPaymentType GetPaymentType(string name)
            => _operationService.GetPaymentTypes().FirstOrDefault(type => type.Name == name);

        /// <summary>
        /// Payments are matched by type Id, not by name: with payments of 100 points and 400 cash,
        /// the points sum is 100.
        /// </summary>
        private static decimal GetSum(IOrder order, IPaymentType paymentType)
            => paymentType == null ? 0 : order.Payments.Where(payment => payment.Type.Id == paymentType.Id).Sum(payment => payment.Sum);
    }
}
