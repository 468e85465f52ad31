/*
 * Base fixture for the plug-in's tests. Each test gets a new fake SailPlay server installed as
 * SailPlayServer.Current, and an in-memory front with a PIN user, a small catalogue and four
 * payment types. The SailPlay account is saved in the plug-in's settings, and the plug-in is
 * loaded last, after all of this exists. Dispose disposes the front, which disposes the plug-in
 * and deletes its configuration folder. The current server, the plug-in's container and the front
 * services are all reached through static members, so the assembly attribute keeps tests from
 * running in parallel.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Serilog.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>
    /// A restaurant's front with a small catalogue, a fresh SailPlay serving the restaurant's account, that account in
    /// the plug-in's settings, and the plug-in started on them.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected const string Key = "department-key";
        /// <summary>
        /// Field initializers run before the constructor body, so this test's server is already
        /// Current when the plug-in loads. The server is built for the account with Key.
        /// </summary>
        protected readonly SailPlayServer SailPlay = SailPlayServer.Current = new SailPlayServer(Account(Key));
        protected readonly InMemoryFront Front = new InMemoryFront();
        protected readonly ICredentials Credentials;
        protected readonly IProductGroup Drinks, Coffee;
        protected readonly IProduct Latte, Water, Bread, OldBread;
        protected readonly IPaymentType Cash, Card, Points, Discount;

        protected PluginTest()
        {
            // The user carries the plug-in's own constant PIN, so AuthenticateByPin finds it
            // instead of throwing EntityNotFoundException.
            Front.AddUser("SailPlay", new GeneralConstantsService().IikoUserPin);
            Credentials = Front.AuthenticateByPin(new GeneralConstantsService().IikoUserPin);
            Drinks = Front.AddProductGroup("Напитки", "100");
            Coffee = Front.AddProductGroup("Кофе", "110", Drinks);
            // Tests rely on these values: Latte's number "111" is the SKU sent with its purchases,
            // 250 is its price, and OldBread is inactive.
            Latte = Front.AddProduct("Латте", "111", 250, Coffee);
            Water = Front.AddProduct("Вода", "101", 100, Drinks);
            Bread = Front.AddProduct("Хлеб", "900", 50);
            OldBread = Front.AddProduct("Старый хлеб", "901", 50, isActive: false);
            Cash = Front.AddPaymentType("Наличные", PaymentTypeKind.Cash);
            Card = Front.AddPaymentType("Карта", PaymentTypeKind.Card);
            // These two types are named after OrderPaymentService's constants, so the plug-in
            // finds its points and discount types among the front's payment types.
            Points = Front.AddPaymentType(OrderPaymentService.PointPaymentTypeName, PaymentTypeKind.External);
            Discount = Front.AddPaymentType(OrderPaymentService.DiscountPaymentTypeName, PaymentTypeKind.External);
            SaveAccount(new SailPlayPluginConfigurationService(Front, new CachingService(), Logger.None), Key);
            Front.LoadPlugin<SailPlayPlugin>();
        }

        private static SailPlayConfig Account(string key)
            => new SailPlayConfig { Server = "https://sailplay.ru", PinCode = "4321", StoreDepartmentId = "1001", StoreDepartmentKey = key };

        /// <summary> Saves the restaurant's SailPlay account with this key in the plug-in's settings, as the settings dialog does. </summary>
        protected static void SaveAccount(BaseConfigurationService<SailPlayPluginConfig> settings, string key)
        {
            var config = settings.Load();
            config.FirstSailPlayAccount = Account(key);
            settings.Save(config);
        }

        protected static T Resolve<T>() => PluginContext.Container.Resolve<T>();

        /// <summary> An order with the guest's client, as the front's card reader adds it. </summary>
        protected IOrder OrderWithClient(string phone, string card)
        {
            var order = Front.CreateOrder();
            // A null phone gives a client with no phones, since CreateClient turns a null list
            // into an empty one.
            var phones = phone == null ? null : new List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = phone } };
            Front.AddClientToOrder(Credentials, order, Front.CreateClient(Guid.NewGuid(), "Гость", phones, card, DateTime.Now, Credentials));
            return order;
        }

        public void Dispose() => Front.Dispose();
    }
}
