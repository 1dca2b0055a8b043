/*
 * Options for starting a purchase: title, currency code, app transaction id, locale, developer
 * payload, and two display flags.
 */
namespace Telrania.Purchases.EPayments.Models
{
    public class StartPurchaseExtras
    {
        public string ProductTitle { get; set; }
        public string CurrencyCode { get; set; }
        public string AppTransactionId { get; set; }
        public string Locale { get; set; }
        public string DeveloperPayload { get; set; }
        public bool ShowPreloader { get; set; }
        public bool HideOverlay { get; set; }
    }
}
