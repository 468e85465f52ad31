// Stand-in for the SailPlay client library (Clients.SailPlay): the models and enums of its answers.
using System;
using System.Collections.Generic;
using Clients.SailPlay.Enums;

namespace Clients.SailPlay.Enums
{
    public enum ResponceStatus { OK, Error }

    public enum Gender { Male, Female }
}

namespace Clients.SailPlay.Models
{
    /// <summary> A SailPlay account of the restaurant. </summary>
    public class SailPlayConfig
    {
        public string Server { get; set; }
        public string PinCode { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    /// <summary> SailPlay's answer: its status and what it said. </summary>
    public class Response
    {
        public ResponceStatus Status { get; set; }
        public string Content { get; set; }
    }

    public enum ResponceUserDataStatus { Success, Error }

    /// <summary> A SailPlay guest. </summary>
    public class UserData
    {
        public ResponceUserDataStatus Status { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        /// <summary> The guest's card number. </summary>
        public string OriginUserId { get; set; }
        public string BirthDate { get; set; }
        public Gender? Gender { get; set; }
        public decimal Points { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        /// <summary> Products offered to the guest: their numbers or ids. </summary>
        public List<string> Offers { get; set; } = new List<string>();
        /// <summary> The guest's status and what it gives. </summary>
        public string Level { get; set; }
        public List<string> Privileges { get; set; } = new List<string>();

        internal UserData Copy() => (UserData)MemberwiseClone();
    }

    public class PurchaseItem
    {
        public string Sku { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary> A purchase: asked by the plug-in, recorded by SailPlay with the points it added. </summary>
    public class Purchase
    {
        public DateTime Date { get; set; }
        public string OrderId { get; set; }
        public string Phone { get; set; }
        public string OriginUserId { get; set; }
        public List<PurchaseItem> Items { get; set; } = new List<PurchaseItem>();
        public List<string> PromoCodes { get; set; } = new List<string>();
        public decimal PointsSpent { get; set; }
        public decimal PointsAdded { get; set; }
        public object Attributes { get; set; }
    }

    /// <summary> Points added to or spent from a guest's balance. </summary>
    public class PointsOperation
    {
        public DateTime Date { get; set; }
        public decimal Points { get; set; }
        public string OrderId { get; set; }
    }
}
