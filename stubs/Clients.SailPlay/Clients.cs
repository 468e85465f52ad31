// Stand-in for the SailPlay client library (Clients.SailPlay): the clients, answering from the in-memory SailPlay.
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;

namespace Clients.SailPlay.Interfaces
{
    public interface IBasketClient
    {
        Response AddCategory(string name, string number, string parentNumber);
        Response AddProduct(string name, string number, string parentNumber);
        Response EditProduct(string name, string number, string parentNumber);
    }

    public interface IUsersClient
    {
        UserData GetUserByPhone(string phone);
        UserData GetUserByCard(string card);
        Response UpdateUser(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender);
        Response SendSmsCode(string phone);
        /// <summary> Registers a guest whose phone got the SMS code. </summary>
        UserData Register(string phone, string card, string smsCode);
        Response ChangeCard(string phone, string card);
    }

    public interface IPurchasesClient
    {
        Response CheckPromoCode(string code);
        Response NewPurchase(Purchase purchase);
        List<Purchase> GetPurchases(string phone, string card);
        List<PointsOperation> GetPointsHistory(string phone, string card);
    }
}

namespace Clients.SailPlay
{
    using Clients.SailPlay.Interfaces;

    public sealed class BasketClient : BaseClient, IBasketClient
    {
        public BasketClient(Func<SailPlayConfig> account) : base(account) { }

        public Response AddCategory(string name, string number, string parentNumber)
        {
            if (Refused)
                return Refusal;
            lock (Server) Server.Categories[number] = (name, parentNumber);
            return Ok();
        }

        public Response AddProduct(string name, string number, string parentNumber)
        {
            if (Refused)
                return Refusal;
            lock (Server)
            {
                if (Server.Products.ContainsKey(number))
                    return Error($"product {number} already exist");
                Server.Products[number] = (name, parentNumber);
                return Ok();
            }
        }

        public Response EditProduct(string name, string number, string parentNumber)
        {
            if (Refused)
                return Refusal;
            lock (Server)
            {
                if (!Server.Products.ContainsKey(number))
                    return Error($"product {number} not found");
                Server.Products[number] = (name, parentNumber);
                return Ok();
            }
        }
    }

    public sealed class UsersClient : BaseClient, IUsersClient
    {
        public UsersClient(Func<SailPlayConfig> account) : base(account) { }

        public UserData GetUserByPhone(string phone) => Copy(Refused ? null : Server.FindUser(phone, null));

        public UserData GetUserByCard(string card) => Copy(Refused ? null : Server.FindUser(null, card));

        public Response UpdateUser(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender)
        {
            if (Refused)
                return Refusal;
            var user = Server.FindUser(phone, null);
            if (user == null)
                return Error("user not found");
            user.BirthDate = birthDate;
            user.LastName = lastName;
            user.FirstName = firstName;
            user.MiddleName = middleName;
            user.Gender = gender;
            return Ok();
        }

        public Response SendSmsCode(string phone)
        {
            if (Refused)
                return Refusal;
            lock (Server) Server.SmsCodes[phone] = new Random().Next(1000, 10000).ToString();
            return Ok($"sms code sent to {phone}");
        }

        public UserData Register(string phone, string card, string smsCode)
        {
            lock (Server)
            {
                if (Refused || !Server.SmsCodes.TryGetValue(phone, out var sent) || sent != smsCode || Server.FindUser(phone, card) != null)
                    return Copy(null);
                Server.SmsCodes.Remove(phone);
                return Copy(Server.AddUser(phone, card, null));
            }
        }

        public Response ChangeCard(string phone, string card)
        {
            if (Refused)
                return Refusal;
            lock (Server)
            {
                var user = Server.FindUser(phone, null);
                if (user == null || Server.FindUser(null, card) != null)
                    return Error("user not found or card already used");
                user.OriginUserId = card;
                return Ok();
            }
        }

        private static UserData Copy(UserData user) => user == null
            ? new UserData { Status = ResponceUserDataStatus.Error }
            : user.Copy();
    }

    public sealed class PurchasesClient : BaseClient, IPurchasesClient
    {
        public PurchasesClient(Func<SailPlayConfig> account) : base(account) { }

        public Response CheckPromoCode(string code)
        {
            if (Refused)
                return Refusal;
            if (code == null || !Server.PromoCodes.TryGetValue(code, out var usesLeft))
                return Error("promocode not found");
            return usesLeft > 0 ? Ok() : Error("promocode not available");
        }

        public Response NewPurchase(Purchase purchase)
        {
            if (Refused)
                return Refusal;
            lock (Server)
            {
                // a purchase with neither phone nor card is anonymous: it adds no points and spends none
                var user = Server.FindUser(purchase.Phone, purchase.OriginUserId);
                if (user == null && (purchase.Phone != null || purchase.OriginUserId != null))
                    return Error("user not found");
                if (purchase.PointsSpent > (user?.Points ?? 0))
                    return Error("not enough points");
                purchase.Date = DateTime.Now;
                if (user != null)
                {
                    var paid = purchase.Items.Sum(item => item.Price * item.Quantity) - purchase.PointsSpent;
                    purchase.PointsAdded = decimal.Floor(paid * Server.PointsPercent / 100);
                    user.Points += purchase.PointsAdded - purchase.PointsSpent;
                }
                foreach (var code in purchase.PromoCodes.Where(code => Server.PromoCodes.TryGetValue(code, out var usesLeft) && usesLeft > 0))
                    Server.PromoCodes[code]--;
                Server.Purchases.Add(purchase);
                return Ok($"purchase {purchase.OrderId}: {purchase.PointsAdded} points added, {purchase.PointsSpent} spent");
            }
        }

        public List<Purchase> GetPurchases(string phone, string card)
        {
            var user = Refused ? null : Server.FindUser(phone, card);
            lock (Server)
                return Server.Purchases.Where(purchase => user != null && Server.FindUser(purchase.Phone, purchase.OriginUserId) == user).ToList();
        }

        public List<PointsOperation> GetPointsHistory(string phone, string card)
            => GetPurchases(phone, card)
                .SelectMany(purchase => new[] { -purchase.PointsSpent, purchase.PointsAdded }
                    .Where(points => points != 0)
                    .Select(points => new PointsOperation { Date = purchase.Date, Points = points, OrderId = purchase.OrderId }))
                .ToList();
    }
}
