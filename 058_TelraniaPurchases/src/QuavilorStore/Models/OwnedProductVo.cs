/*
 * Describes an owned item: id, name, price as a double and as display text, currency unit and
 * code, description, type, consumable flag, payment and purchase ids, a pass-through parameter,
 * and nullable subscription-end and purchase dates.
 */
using System;

namespace Telrania.Purchases.QuavilorStore.Models
{
    public class OwnedProductVo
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
        public DateTimeOffset? SubscriptionEndDate { get; set; }
        public string PaymentId { get; set; }
        public string PurchaseId { get; set; }

        public DateTimeOffset? PurchaseDate { get; set; }
        public string PassThroughParam { get; set; }
    }
}
