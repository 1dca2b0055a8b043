/*
 * Describes an item for sale: id, name, price as a double and as display text, currency unit and
 * code, description, type, consumable flag, image and download URLs, trial and subscription
 * fields, and nullable show start and end dates.
 */
using System;

namespace Telrania.Purchases.QuavilorStore.Models
{
    public class ProductVo
    {
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public double ItemPrice { get; set; }
        public string ItemPriceString { get; set; }
        public string CurrencyUnit { get; set; }
        public string CurrencyCode { get; set; }
        public string ItemDesc { get; set; }
        public string Type { get; set; }
        public bool IsConsumable { get; set; }
        public string ItemImageUrl { get; set; }
        public string ItemDownloadUrl { get; set; }
        public string FreeTrialPeriod { get; set; }
        /// <summary>
        /// Subscription and tiered-price values are kept as strings, even the multipliers and
        /// counts, so any numeric use needs parsing; TieredSubscriptionYN is the only boolean among
        /// them.
        /// </summary>
        public string SubscriptionDuration { get; set; }
        public string SubscriptionDurationMultiplier { get; set; }
        public string TieredPrice { get; set; }
        public string TieredPriceString { get; set; }
        public bool TieredSubscriptionYN { get; set; }
        public string TieredSubscriptionDurationUnit { get; set; }
        public string TieredSubscriptionDurationMultiplier { get; set; }
        public string TieredSubscriptionCount { get; set; }
        public DateTimeOffset? ShowStartDate { get; set; }
        public DateTimeOffset? ShowEndDate { get; set; }
    }
}
