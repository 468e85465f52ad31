/*
 * Checks the plug-in's order services against the in-memory front and the fake SailPlay server
 * that PluginTest builds for each test. The services cover coupons and clients kept on an order,
 * points counted from its payments, purchase attributes taken from its payment mix, and the worker
 * that sends closed orders. Each test resolves a service from the plug-in's container and builds
 * orders through Front. It then reads back the order's external data, its client ids or what the
 * server recorded.
 */
using System.Linq;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Workers;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.App.Tests
{
    public class OrderServicesTests : PluginTest
    {
        /// <summary>
        /// Adding A1, B2, A1 keeps two coupons in first-added order. The repeated A1 does not
        /// become current, so GetCoupon gives "B2", and the list is stored under the order's
        /// "promocodes" key. After each DeleteCoupon the current coupon reads as the empty string.
        /// A1, added again after the deletes, becomes current.
        /// </summary>
        [Fact]
        public void Coupons_AreKeptInTheOrdersExternalData_EachOnce_TheLastIsCurrent_UntilDeleted()
        {
            var coupons = Resolve<IOrderCouponService>();
            var order = Front.CreateOrder();
            Assert.Empty(coupons.GetCoupons(order));

            coupons.AddCoupon(order, "A1", Front);
            coupons.AddCoupon(order, "B2", Front);
            coupons.AddCoupon(order, "A1", Front);

            Assert.Equal(new[] { "A1", "B2" }, coupons.GetCoupons(order));
            Assert.Equal("B2", coupons.GetCoupon(order));
            Assert.Contains("B2", Front.TryGetOrderExternalDataByKey(order, "promocodes"));

            coupons.DeleteCoupon(order, Front);
            Assert.Equal("", coupons.GetCoupon(order));
            coupons.AddCoupon(order, "C3", Front);
            coupons.DeleteCoupon(order, Front);
            Assert.Equal("", coupons.GetCoupon(order));
            coupons.AddCoupon(order, "A1", Front);
            Assert.Equal("A1", coupons.GetCoupon(order));
        }

        /// <summary>
        /// Both orders are expected to share one front client, so each order's CustomerIds holds
        /// the same single id. The client's name joins the first and middle names. Phone, card and
        /// points come back through the second order, and DeleteUser clears them from it.
        /// </summary>
        [Fact]
        public void AddUser_CreatesTheClientOnce_AndTheOrderGivesBackItsPhoneCardAndGuest()
        {
            var users = Resolve<IOrderUserService>();
            var guest = SailPlay.AddUser("+79001112233", "1234567890", "Анна", points: 70);
            guest.MiddleName = "Петровна";
            var first = Front.CreateOrder();
            var second = Front.CreateOrder();

            users.AddUser(first, guest, Front);
            users.AddUser(second, guest, Front);

            var client = Front.GetClientById(Front.GetOrderById(first.Id).CustomerIds.Single());
            Assert.Equal("Анна Петровна", client.Name);
            Assert.Equal(client.Id, Front.GetOrderById(second.Id).CustomerIds.Single());
            Assert.Equal("+79001112233", users.GetUserPhone(second));
            Assert.Equal("1234567890", users.GetUserCard(second));
            Assert.Equal(70, users.GetUserData(second).Points);

            users.DeleteUser(second, Front);
            Assert.Null(users.GetUserPhone(second));
        }

        /// <summary>
        /// The first order's client has the second guest's phone but the first guest's card, and it
        /// resolves to the card's guest, so the card wins. Without a card the phone is used, and an
        /// order with no client gives null.
        /// </summary>
        [Fact]
        public void GetUserData_ByTheOrdersCard_ElseByItsPhone()
        {
            SailPlay.AddUser("+79001112233", "1111111111", "По карте");
            SailPlay.AddUser("+79004445566", null, "По телефону");
            var users = Resolve<IOrderUserService>();

            Assert.Equal("По карте", users.GetUserData(OrderWithClient("+79004445566", "1111111111")).FirstName);
            Assert.Equal("По телефону", users.GetUserData(OrderWithClient("+79004445566", null)).FirstName);
            Assert.Null(users.GetUserData(Front.CreateOrder()));
        }

        /// <summary>
        /// Points payments add up: 30 added by the front plus 20 written by AddPoints make 50, and
        /// the 100 in cash is left out. With no Discount-type payment, the discount count is 0.
        /// </summary>
        [Fact]
        public void PointsWrittenIntoTheOrder_AreCountedWithTheOrdersOtherPointsPayments()
        {
            var payments = Resolve<IOrderPaymentService>();
            var order = Front.CreateOrder();
            Front.AddPayment(order, Points, 30);
            payments.AddPoints(order, 20, Front);
            Front.AddPayment(order, Cash, 100);

            Assert.Equal(Points.Id, payments.GetPointPaymentType().Id);
            Assert.Equal(50, payments.GetPointsCount(order));
            Assert.Equal(0, payments.GetDiscountCount(order));
        }

        /// <summary>
        /// With no payments the attributes read "none", "Common", WriteOff false and NotDiscount
        /// true. Points 10, discount 5 and card 100 give "card_offline", so points and discount do
        /// not count as a method, while WriteOff turns true and NotDiscount false. Card plus cash
        /// reads "combined".
        /// </summary>
        [Fact]
        public void Attributes_PaymentMethodLeavesOutPointsAndDiscount_WriteOffAndNotDiscount()
        {
            var attributes = Resolve<ISailPlayAttributesService>();
            var order = Front.CreateOrder();
            var none = attributes.GetOrderAttributes(order);
            Assert.Equal(("none", "Common", false, true), (none.PaymentMethod, none.DeliveryType, none.WriteOff, none.NotDiscount));

            Front.AddPayment(order, Points, 10);
            Front.AddPayment(order, Discount, 5);
            Front.AddPayment(order, Card, 100);
            var card = attributes.GetOrderAttributes(order);
            Assert.Equal(("card_offline", true, false), (card.PaymentMethod, card.WriteOff, card.NotDiscount));

            Front.AddPayment(order, Cash, 100);
            Assert.Equal("combined", attributes.GetOrderAttributes(order).PaymentMethod);
        }

        /// <summary>
        /// Latte 2 × 250 = 500 is paid with 100 points and 400 cash. Only the closed anonymous
        /// order and the closed carded order are sent: the refused order's phone has no SailPlay
        /// guest, and the open one is never closed. Two Elapsed runs still record each purchase
        /// once. The guest ends at 100 − 100 + 40 = 40 points, and SALE, used by both sent orders,
        /// drops from 5 to 3. OrderBy on the bool puts the anonymous order first, since false sorts
        /// before true.
        /// </summary>
        [Fact]
        public void Worker_SendsEachClosedOrderOnce_AnonymousToo_AndLeavesARefusedOneUnsent()
        {
            var guest = SailPlay.AddUser("+79001112233", "1234567890", "Анна", points: 100);
            SailPlay.PromoCodes["SALE"] = 5;
            var order = OrderWithClient(null, "1234567890");
            Resolve<IOrderCouponService>().AddCoupon(order, "SALE", Front);
            Front.AddItem(order, Latte, 2);
            Front.AddPayment(order, Points, 100);
            Front.AddPayment(order, Cash, 400);
            var refused = OrderWithClient("+79009999999", null);
            var open = OrderWithClient(null, "1234567890");
            var anonymous = Front.CreateOrder();
            Resolve<IOrderCouponService>().AddCoupon(anonymous, "SALE", Front);
            Front.CloseOrder(anonymous);
            Front.CloseOrder(order);
            Front.CloseOrder(refused);
            var worker = Resolve<SendOrdersWorker>();

            worker.Elapsed();
            worker.Elapsed();

            Assert.Equal(new[] { anonymous.Id.ToString(), order.Id.ToString() }, SailPlay.Purchases.Select(item => item.OrderId).OrderBy(id => id == order.Id.ToString()));
            var purchase = SailPlay.Purchases.Single(item => item.OrderId == order.Id.ToString());
            Assert.Equal(order.Id.ToString(), purchase.OrderId);
            Assert.Equal(("111", 2m, 250m), (purchase.Items.Single().Sku, purchase.Items.Single().Quantity, purchase.Items.Single().Price));
            Assert.Equal(new[] { "SALE" }, purchase.PromoCodes);
            Assert.Contains("\"close_date_time\"", JsonConvert.SerializeObject(purchase.Attributes));
            Assert.Equal((100m, 40m, 40m, 3), (purchase.PointsSpent, purchase.PointsAdded, guest.Points, SailPlay.PromoCodes["SALE"]));
            Assert.Equal("True", Front.TryGetOrderExternalDataByKey(order, "CheckSended"));
            Assert.Null(Front.TryGetOrderExternalDataByKey(refused, "CheckSended"));
            Assert.Null(Front.TryGetOrderExternalDataByKey(open, "CheckSended"));
        }
    }
}
