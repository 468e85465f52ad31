// Plays iikoFront's part and no more: sets up the in-memory front and SailPlay, loads the plug-in as iikoFront
// would, then does what a cashier does with an order, and shows what reached SailPlay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Payments;
using Serilog.Core;

// The restaurant's SailPlay account: SailPlay serves it, and the plug-in's settings hold it.
var account = new SailPlayConfig { Server = "https://sailplay.ru", PinCode = "4321", StoreDepartmentId = "1001", StoreDepartmentKey = "department-key" };
// SailPlayServer.Current and the local sailPlay variable hold the same server, and the checks at
// the end read purchases, basket items and the guest's balance from it.
var sailPlay = SailPlayServer.Current = new SailPlayServer(account);
// This guest has a phone, a card number and 500 points, and the balance is compared before and
// after the order closes.
var guest = sailPlay.AddUser("+79001234567", "1234567890", "Анна", points: 500);
// The code is registered here so that the WELCOME coupon added to the order later is one the
// server knows.
sailPlay.PromoCodes["WELCOME"] = 10;

using var front = new InMemoryFront();
var admin = front.AddUser("Администратор", "1111", isAdmin: true);
// The plug-in's container signs in with IikoUserPin to get the credentials it edits orders with,
// so a front user with that PIN must exist before LoadPlugin.
front.AddUser("SailPlay", new GeneralConstantsService().IikoUserPin);
var drinks = front.AddProductGroup("Напитки", "100");
var coffee = front.AddProductGroup("Кофе", "110", drinks);
var latte = front.AddProduct("Латте", "111", 250, coffee);
front.AddProduct("Капучино", "112", 220, coffee);
front.AddProduct("Вода", "101", 100, drinks);
front.AddProduct("Хлеб", "900", 50);
front.AddPaymentType("Наличные", PaymentTypeKind.Cash);
// OrderPaymentService finds its payment types by these exact names, so without them the points and
// discount sums come out as 0.
front.AddPaymentType(OrderPaymentService.PointPaymentTypeName, PaymentTypeKind.External);
front.AddPaymentType(OrderPaymentService.DiscountPaymentTypeName, PaymentTypeKind.External);
var settings = new SailPlayPluginConfigurationService(front, new CachingService(), Logger.None);
var config = settings.Load();
// The account must be saved before the plug-in loads, because the SailPlay clients read
// FirstSailPlayAccount from these settings.
config.FirstSailPlayAccount = account;
settings.Save(config);

// The plug-in's constructor runs here: it adds the buttons, sends the nomenclature and sets
// PluginContext.Container, which the coupon call below needs.
front.LoadPlugin<SailPlayPlugin>();
Console.WriteLine("Buttons the plug-in added:");
front.Buttons.ForEach(button => Console.WriteLine($"  {button.Screen}: {button.Caption}"));
Console.WriteLine("SailPlay basket categories: " + string.Join(", ", sailPlay.Categories.Select(item => $"{item.Key} {item.Value.Name}")));
Console.WriteLine("SailPlay basket products: " + string.Join(", ", sailPlay.Products.Select(item => $"{item.Key} {item.Value.Name}")));

// A cashier's order: the guest's card read by the front, a promo code put in by the plug-in, two lattes,
// 100 points and the rest in cash.
var cashier = front.AuthenticateByPin("1111");
var order = front.CreateOrder(admin);
// The client carries the guest's phone as its main phone and the guest's card number.
var client = front.CreateClient(Guid.NewGuid(), guest.FirstName, new List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = guest.Phone } }, guest.OriginUserId, DateTime.Now, cashier);
front.AddClientToOrder(cashier, order, client);
PluginContext.Container.Resolve<IOrderCouponService>().AddCoupon(order, "WELCOME", front);
front.AddItem(order, latte, 2);
// The total is 2 × 250 = 500, paid as 100 in points plus 400 in cash; the 100 paid with the points
// type becomes the purchase's PointsSpent.
front.AddPayment(order, front.GetPaymentTypes().First(type => type.Name == OrderPaymentService.PointPaymentTypeName), 100);
front.AddPayment(order, front.GetPaymentTypes().First(type => type.Kind == PaymentTypeKind.Cash), 400);
var before = guest.Points;
front.CloseOrder(order);

Console.WriteLine("Order closed; waiting for the plug-in's worker to send it (it runs every 30 s)...");
// This polls at most 45 times, one second apart, until the order has the CheckSended mark, which
// is longer than the worker's 30-second period.
for (var i = 0; i < 45 && front.TryGetOrderExternalDataByKey(order, "CheckSended") == null; i++)
    Thread.Sleep(1000);

// Single throws unless exactly one purchase reached the server.
var purchase = sailPlay.Purchases.Single();
Console.WriteLine($"SailPlay recorded purchase of order {purchase.OrderId}: card {purchase.OriginUserId}, phone {purchase.Phone}, "
    + $"items {string.Join(", ", purchase.Items.Select(item => $"{item.Sku} x{item.Quantity} at {item.Price}"))}, "
    + $"promo codes {string.Join(", ", purchase.PromoCodes)}, points spent {purchase.PointsSpent}, added {purchase.PointsAdded}");
Console.WriteLine($"Guest's balance: {before} before, {guest.Points} after");
Console.WriteLine($"Order's CheckSended mark: {front.TryGetOrderExternalDataByKey(order, "CheckSended")}");
