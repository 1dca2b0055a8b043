/*
 * Settings holding a mutable locale code, with English ("en") as the default.
 */
namespace InAppPurchases.EPayments
{
    public class EpaymentsSettings : IEpaymentsSettings
    {
        public EpaymentsSettings(string locale)
        {
            Locale = locale;
        }

        public string Locale { get; set; }

        /// <summary>
        /// Default is a single shared instance, so setting Locale on it changes it for every user
        /// of Default.
        /// </summary>
        public static EpaymentsSettings Default { get; } = new EpaymentsSettings(EpaymentsSupportedLanguages.English);
    }
}
