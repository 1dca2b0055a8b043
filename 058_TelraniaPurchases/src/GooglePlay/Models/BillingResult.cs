/*
 * Base result holding a billing response code and a debug message.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class BillingResult
    {
        public BillingResponseCode ResponseCode { get; set; }

        public string DebugMessage { get; set; }
    }
}
