/*
 * Checks the plug-in's SailPlay services against the fake server that PluginTest sets up. The
 * tests cover guest lookup by card and phone, profile updates, registration by SMS code, card
 * changes, promo code checks, offers and history, and the worker's behaviour under a wrong account
 * key. Guests and promo codes are seeded on the server directly. Each failure is expected as an
 * Error status in the response, since the tests read Status from every result.
 */
using System.Linq;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Plugin.App.Workers;
using Xunit;

namespace Plugin.App.Tests
{
    public class SailPlayServicesTests : PluginTest
    {
        /// <summary>
        /// Card lookup and phone lookup reach the same guest: the phone lookup's OriginUserId is
        /// the card number.
        /// </summary>
        [Fact]
        public void GuestLookUp_ByCardAndByPhone_UnknownIsAnError()
        {
            SailPlay.AddUser("+79001112233", "1234567890", "Анна");
            var users = Resolve<ISailPlayUserService>();

            Assert.Equal("Анна", users.GetUserData("1234567890").FirstName);
            Assert.Equal("1234567890", users.GetUserDataByPhone("+79001112233").OriginUserId);
            Assert.Equal(ResponceUserDataStatus.Error, users.GetUserData("0000000000").Status);
            Assert.Equal(ResponceUserDataStatus.Error, users.GetUserDataByPhone("+79000000000").Status);
        }

        /// <summary>
        /// With a wrong key saved through the plug-in's settings, the next Elapsed and later
        /// lookups fail, and the closed order stays unmarked and unsent. Saving Key again lets the
        /// following Elapsed send it without reloading the plug-in.
        /// </summary>
        [Fact]
        public void AccountWithAWrongKey_IsRefused_UntilTheRightOneIsSaved()
        {
            SailPlay.AddUser("+79001112233", "1234567890", "Анна");
            var settings = Resolve<SailPlayPluginConfigurationService>();
            var order = OrderWithClient(null, "1234567890");
            Front.AddItem(order, Latte, 1);
            Front.CloseOrder(order);
            var worker = Resolve<SendOrdersWorker>();

            SaveAccount(settings, "wrong-key");
            worker.Elapsed();
            Assert.Equal(ResponceUserDataStatus.Error, Resolve<ISailPlayUserService>().GetUserData("1234567890").Status);
            Assert.Null(Front.TryGetOrderExternalDataByKey(order, "CheckSended"));
            Assert.Empty(SailPlay.Purchases);

            SaveAccount(settings, Key);
            worker.Elapsed();
            Assert.Equal("True", Front.TryGetOrderExternalDataByKey(order, "CheckSended"));
            Assert.Equal(order.Id.ToString(), SailPlay.Purchases.Single().OrderId);
        }

        /// <summary>
        /// The birth date travels as the string "1990-05-01". The update is read back by card to
        /// check every changed field.
        /// </summary>
        [Fact]
        public void UpdateUserDataByPhone_ChangesTheGuest_UnknownPhoneIsAnError()
        {
            SailPlay.AddUser("+79001112233", "1234567890", "Анна");
            var users = Resolve<ISailPlayUserService>();

            Assert.Equal(ResponceStatus.OK, users.UpdateUserDataByPhone("+79001112233", "1990-05-01", "Иванова", "Мария", "Петровна", Gender.Female).Status);
            Assert.Equal(ResponceStatus.Error, users.UpdateUserDataByPhone("+79000000000", null, null, "Никто", null, Gender.Male).Status);

            var guest = users.GetUserData("1234567890");
            Assert.Equal(("Мария", "Иванова", "Петровна", "1990-05-01", Gender.Female), (guest.FirstName, guest.LastName, guest.MiddleName, guest.BirthDate, guest.Gender));
        }

        /// <summary>
        /// The guest's offers name Latte by its number "111", Water by its id, and "999", which
        /// matches no product, so GetOffers gives Latte and Water. The points history shows the 100
        /// spent as −100 and the 40 earned on the purchase.
        /// </summary>
        [Fact]
        public void GuestWithAPurchase_HistoryOffersAndStatus_OffersMissingFromTheCatalogueLeftOut()
        {
            var guest = SailPlay.AddUser("+79001112233", "1234567890", "Анна", points: 100);
            guest.Offers.AddRange(new[] { "111", Water.Id.ToString(), "999" });
            guest.Level = "Золото";
            var order = OrderWithClient(null, "1234567890");
            Front.AddItem(order, Latte, 2);
            Front.AddPayment(order, Points, 100);
            Front.CloseOrder(order);
            Resolve<SendOrdersWorker>().Elapsed();

            var userData = Resolve<IOrderUserService>().GetUserData(order);
            var users = Resolve<ISailPlayUserService>();
            Assert.Equal("Золото", userData.Level);
            Assert.Equal(new[] { Latte, Water }, Resolve<ILoyaltySailPlayService>().GetOffers(userData));
            Assert.Equal(order.Id.ToString(), users.GetPurchases(userData).Single().OrderId);
            Assert.Equal(new[] { -100m, 40m }, users.GetPointsHistory(userData).Select(operation => operation.Points));
            Assert.Empty(users.GetPurchases(SailPlay.AddUser("+79004445566", null, "Без покупок")));
        }

        /// <summary>
        /// The code that SendSmsCode produced is read from the fake server's SmsCodes for that
        /// phone. After a wrong-code refusal, the right code still registers the guest with that
        /// card.
        /// </summary>
        [Fact]
        public void Registration_WithTheSmsCodeSentToThePhone_RefusedWithAWrongOne()
        {
            var users = Resolve<ISailPlayUserService>();
            Assert.Equal(ResponceStatus.OK, users.SendSmsCode("+79001112233").Status);

            Assert.Equal(ResponceUserDataStatus.Error, users.RegisterUser("+79001112233", "1234567890", "wrong").Status);
            Assert.Equal(ResponceUserDataStatus.Success, users.RegisterUser("+79001112233", "1234567890", SailPlay.SmsCodes["+79001112233"]).Status);
            Assert.Equal("+79001112233", users.GetUserData("1234567890").Phone);
        }

        /// <summary>
        /// Moving the first guest to the second guest's card is refused. Moving them to a free card
        /// works, and the old card then finds no guest.
        /// </summary>
        [Fact]
        public void ChangeCard_ReplacesTheGuestsCard_ACardInUseIsRefused()
        {
            SailPlay.AddUser("+79001112233", "1111111111", "Анна");
            SailPlay.AddUser("+79004445566", "2222222222", "Борис");
            var users = Resolve<ISailPlayUserService>();

            Assert.Equal(ResponceStatus.Error, users.ChangeCard("+79001112233", "2222222222").Status);
            Assert.Equal(ResponceStatus.OK, users.ChangeCard("+79001112233", "3333333333").Status);
            Assert.Equal("Анна", users.GetUserData("3333333333").FirstName);
            Assert.Equal(ResponceUserDataStatus.Error, users.GetUserData("1111111111").Status);
        }

        /// <summary>
        /// A code with a count of 1 is Ok, an unknown code is NotFound, and a code whose count is 0
        /// is NotAvailable.
        /// </summary>
        [Fact]
        public void CheckPromocode_Ok_NotFound_NotAvailable()
        {
            SailPlay.PromoCodes["SALE"] = 1;
            SailPlay.PromoCodes["USED"] = 0;
            var loyalty = Resolve<ILoyaltySailPlayService>();

            Assert.Equal(LoyaltySailPlayService.PromocodeStatus.Ok, loyalty.CheckPromocode("SALE", null));
            Assert.Equal(LoyaltySailPlayService.PromocodeStatus.NotFound, loyalty.CheckPromocode("NONE", null));
            Assert.Equal(LoyaltySailPlayService.PromocodeStatus.NotAvailable, loyalty.CheckPromocode("USED", null));
        }
    }
}
