/*
 * Describes one receipt by its id, SKU, term SKU, product type and canceled flag. ToString wraps
 * the receipt in brackets so a list of receipts stays readable.
 */
namespace Telrania.Purchases.Amazon.Models
{
    public class Receipt
    {
        public string ReceiptId { get; set; }
        public string Sku { get; set; }
        public string TermSku { get; set; }
        public string ProductType { get; set; }
        public bool IsCanceled { get; set; }

        public override string ToString()
        {
            return $"[ReceiptId: {ReceiptId}, Sku: {Sku}, TermSku: {TermSku}, ProductType: {ProductType}, IsCanceled: {IsCanceled}]";
        }
    }
}
