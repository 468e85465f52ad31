// Stand-in for the SailPlay service itself, kept in memory: the one restaurant account it serves, guests, promo codes,
// purchases and the product basket. The example or a test puts in the state that a run needs.
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Models;

namespace Clients.SailPlay.Base
{
    public sealed class SailPlayServer
    {
        /// <summary> The SailPlay that the clients talk to. </summary>
        public static SailPlayServer Current { get; set; }

        /// <summary> The restaurant's account (server, store department id and key, PIN) that this SailPlay serves. </summary>
        private readonly SailPlayConfig _account;

        public SailPlayServer(SailPlayConfig account) => _account = account;

        /// <summary> Points that a purchase adds, in percent of the sum paid in money. </summary>
        public decimal PointsPercent { get; set; } = 10;
        public List<UserData> Users { get; } = new List<UserData>();
        /// <summary> Promo codes with the number of purchases that may still use them. </summary>
        public Dictionary<string, int> PromoCodes { get; } = new Dictionary<string, int>();
        public List<Purchase> Purchases { get; } = new List<Purchase>();
        /// <summary> The last SMS code sent to each phone. </summary>
        public Dictionary<string, string> SmsCodes { get; } = new Dictionary<string, string>();
        /// <summary> Basket categories and products by number: (name, parent number). </summary>
        public Dictionary<string, (string Name, string ParentNumber)> Categories { get; } = new Dictionary<string, (string, string)>();
        public Dictionary<string, (string Name, string ParentNumber)> Products { get; } = new Dictionary<string, (string, string)>();

        public UserData AddUser(string phone, string card, string firstName, decimal points = 0)
        {
            var user = new UserData { Status = ResponceUserDataStatus.Success, Phone = phone, OriginUserId = card, FirstName = firstName, Points = points };
            Users.Add(user);
            return user;
        }

        internal bool Serves(SailPlayConfig account)
            => account.Server == _account.Server && account.StoreDepartmentId == _account.StoreDepartmentId
               && account.StoreDepartmentKey == _account.StoreDepartmentKey && account.PinCode == _account.PinCode;

        internal UserData FindUser(string phone, string card)
            => Users.FirstOrDefault(user => (phone != null && user.Phone == phone) || (card != null && user.OriginUserId == card));
    }

    /// <summary> What every client shares: the SailPlay it talks to, the account it calls with, and its answers. </summary>
    public abstract class BaseClient
    {
        private readonly Func<SailPlayConfig> _account;

        /// <param name="account"> The account, read at each call. </param>
        protected BaseClient(Func<SailPlayConfig> account) => _account = account;

        protected SailPlayServer Server => SailPlayServer.Current;

        /// <summary> SailPlay refuses a call made with an account that it does not serve. </summary>
        protected bool Refused => !Server.Serves(_account());

        protected static Response Refusal => Error("wrong store department, key or PIN");

        protected static Response Ok(string content = "ok") => new Response { Status = Enums.ResponceStatus.OK, Content = content };

        protected static Response Error(string content) => new Response { Status = Enums.ResponceStatus.Error, Content = content };
    }
}
