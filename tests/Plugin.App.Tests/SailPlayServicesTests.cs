using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Xunit;

namespace Plugin.App.Tests
{
    public class SailPlayServicesTests : PluginTest
    {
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
