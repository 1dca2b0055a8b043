/*
 * Options object holding a locale string and a preloader flag.
 */
namespace Telrania.Purchases.EPayments.Models
{
    public class OpenPaymentSettingsExtras
    {
        public string Locale { get; set; }
        public bool ShowPreloader { get; set; }
    }
}
