/*
 * Locale codes for EpaymentsSettings.Locale; English is the one that EpaymentsSettings.Default
 * uses.
 */
namespace InAppPurchases.EPayments
{
    public static class  EpaymentsSupportedLanguages
    {
        public const string English = "en";
        public const string German = "de";
        public const string Japanese = "ja";
        public const string Russian = "ru";
        public const string ChineseTaiwan = "zh-tw";
    }
}
