/*
 * Describes a completed purchase with the same item fields as ProductVo, plus payment, purchase
 * and order ids, a nullable purchase date, a verify URL, a pass-through parameter, and image and
 * download URLs.
 */
using System;

namespace Telrania.Purchases.QuavilorStore.Models
{
    public class PurchaseVo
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
        public string PaymentId { get; set; }
        public string PurchaseId { get; set; }
        public DateTimeOffset? PurchaseDate { get; set; }
        public string VerifyUrl { get; set; }
        public string PassThroughParam { get; set; }
        public string ItemImageUrl { get; set; }
        public string ItemDownloadUrl { get; set; }
        public string OrderId { get; set; }
    }
}
