/*
 * Holds order-level attributes that Json.NET serializes under snake_case names; nullable members
 * are left out of the JSON when they are null.
 */
using Newtonsoft.Json;
using System;

namespace Plugin.App.Services.SailPlay {
    public class OrderAttributes {
        #region properties
        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }
        [JsonProperty("delivery_type")]
        public string DeliveryType { get; set; }
        /// <summary>
        /// This is non-nullable, so it is always written, as DateTime.MinValue if it was never set.
        /// </summary>
        [JsonProperty("open_date_time")]
        public DateTime OpenDateTime { get; set; }
        [JsonProperty("close_date_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CloseDateTime { get; set; }
        [JsonProperty("cashier_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? CashierId { get; set; }
        [JsonProperty("waiter_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? WaiterId { get; set; }
        [JsonProperty("before_total_points", NullValueHandling = NullValueHandling.Ignore)]
        public int? BeforeTotalPoints { get; set; }
        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }
        /// <summary>
        /// Both flags are always written and default to false.
        /// </summary>
        [JsonProperty("write_off")]
        public bool WriteOff { get; set; }
        [JsonProperty("not_discount")]
        public bool NotDiscount { get; set; }
        #endregion
    }
}
