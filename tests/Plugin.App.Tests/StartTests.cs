/*
 * Checks what plug-in start-up sets up and the services it registers, using the fake front, fake
 * SailPlay basket and `Resolve` from the shared `PluginTest` base. After start, the front should
 * show two buttons and the basket should hold the catalogue's categories and products. Other tests
 * cover resending the catalogue, product lookups, configuration saving and change notifications,
 * and phone and card validation.
 */
using System;
using System.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.App.Wpf.Helpers;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Splat;
using Xunit;

namespace Plugin.App.Tests
{
    public class StartTests : PluginTest
    {
        [Fact]
        public void Start_AddsButtonsAndSendsTheCatalogueToTheBasket()
        {
            // Each button is flattened to "screen: caption", so both the set and the order of the
            // buttons are asserted.
            Assert.Equal(new[] { "order: SailPlay", "plug-ins menu: SailPlay" }, Front.Buttons.Select(button => $"{button.Screen}: {button.Caption}"));
            Assert.Equal(("Кофе", "100"), SailPlay.Categories["110"]);
            Assert.Equal(("Латте", "110"), SailPlay.Products["111"]);
            // A product with no category is sent with a null category, not left out.
            Assert.Equal(("Хлеб", null), SailPlay.Products["900"]);
            // Sorting the keys makes the check independent of send order while pinning exactly
            // three products.
            Assert.Equal(new[] { "101", "111", "900" }, SailPlay.Products.Keys.OrderBy(number => number));
            Assert.IsType<ContainerViewLocator>(Locator.Current.GetService<IViewLocator>());
            Assert.NotNull(Resolve<IDialogService>());
        }

        [Fact]
        public void SendNomenclature_Again_EditsKnownProducts()
        {
            // The number stays "111", so a resend has to edit the existing entry rather than add a
            // second one.
            Front.ChangeProduct(Latte, "Латте большой", "111");

            Resolve<ISailPlayBasketService>().SendNomenclature();

            Assert.Equal(("Латте большой", "110"), SailPlay.Products["111"]);
        }

        [Fact]
        public void ProductService_FindsByNumberAndId_AndDropsItsCacheOnProductChanged()
        {
            var products = Resolve<IProductService>();
            Assert.Same(Latte, products.GetProductByIdentifier("111"));
            // The identifier lookup also accepts the product's Id as a string, not only its
            // number.
            Assert.Same(Water, products.GetProductByIdentifier(Water.Id.ToString()));
            Assert.Null(products.GetProductByNumber("555"));

            var soup = Front.AddProduct("Суп", "555", 300);

            // The new product is found right after `AddProduct` with no new resolve, so a stale
            // cache would fail here.
            Assert.Same(soup, products.GetProductByNumber("555"));
        }

        [Fact]
        public void Configuration_DefaultWithoutFile_SavedValuesReadBackAndPushed_HttpReadAsHttps()
        {
            var configuration = Resolve<BaseConfigurationService<SailPlayPluginConfig>>();
            // Both registrations must yield one instance, or a save through one would not be seen
            // through the other.
            Assert.Same(Resolve<SailPlayPluginConfigurationService>(), configuration);
            Assert.Equal("https://sailplay.ru", configuration.Get().FirstSailPlayAccount.Server);
            Assert.Equal("10", configuration.Get().RangeCountCharCardNumber);
            SailPlayPluginConfig pushed = null;
            configuration.Changed.Subscribe(config => pushed = config);

            var saved = configuration.Get();
            saved.FirstSailPlayAccount.Server = "http://sailplay.example";
            saved.RangeCountCharCardNumber = "8-12";
            saved.TagList.Add("VIP");
            configuration.Save(saved);

            // The saved "http" server comes back through `Changed` rewritten to "https".
            Assert.Equal("https://sailplay.example", pushed.FirstSailPlayAccount.Server);
            Assert.Equal("8-12", configuration.Load().RangeCountCharCardNumber);
            Assert.Equal(new[] { "VIP" }, configuration.Get().TagList);
        }

        [Theory]
        [InlineData("+79001234567", true)]
        [InlineData("79001234567", true)]
        [InlineData("+7900", false)]
        [InlineData(null, false)]
        public void ValidateService_Phone(string phone, bool valid) => Assert.Equal(valid, Resolve<IValidateService>().Phone(phone));

        [Theory]
        [InlineData("1234567890", "10", true)]
        [InlineData("12345678901", "10", false)]
        [InlineData("12345678", "8-12", true)]
        [InlineData("1234567", "8-12", false)]
        [InlineData("1234567890123", "8-12", false)]
        [InlineData("12345abc", "8-12", false)]
        [InlineData(null, "10", false)]
        public void ValidateService_CardLength(string card, string range, bool valid) => Assert.Equal(valid, Resolve<IValidateService>().Card(card, range));
    }
}
