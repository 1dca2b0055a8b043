/*
 * Unlike the list-based results, Results here holds a single PurchaseVo, alongside error info and
 * a processed flag.
 */
namespace Telrania.Purchases.QuavilorStore.Models
{
    public class PurchasedInfo
    {
        public ErrorVo ErrorInfo { get; set; }
        public PurchaseVo Results { get; set; }
        public bool WasProcessed { get; set; }
    }
}
