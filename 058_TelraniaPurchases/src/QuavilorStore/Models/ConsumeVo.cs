/*
 * One consume outcome: a purchase id with its status given both as a string and as a code.
 */
namespace Telrania.Purchases.QuavilorStore.Models
{
    public class ConsumeVo
    {
        public string PurchaseId { get; set; }
        public string StatusString { get; set; }
        public StatusCode StatusCode { get; set; }
    }
}
