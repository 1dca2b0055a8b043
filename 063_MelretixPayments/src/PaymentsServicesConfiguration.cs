/*
 * Builds the base URL of each payments service from one gateway URL. Every public method joins the
 * gateway URL with a fixed relative path through CombineUrl, with no caching or validation. The
 * five update-related paths differ in shape, some with a public segment and some without, so each
 * is spelled out rather than derived from a pattern.
 */
using System;

namespace Melretix.Payments
{
    public static class PaymentsServicesConfiguration
    {
        /// <summary>
        /// Relative paths with no leading slash, because CombineUrl supplies the single separator.
        /// </summary>
        private const string PaymentPageApiServicePath = "payment-page-service/public";
        private const string TransactionsApiServicePath = "transaction-service/public/transaction";
        private const string GoogleUpdateTransactionApiServicePath = "android-api/transaction";
        private const string AppleUpdateTransactionApiServicePath = "ios/transaction";
        private const string AmazonUpdateTransactionApiServicePath = "amazon-api/public/transaction";
        private const string PrasUpdateTransactionApiServicePath = "epayments-api/public/transaction";
        private const string FacebookTransactionApiServicePath = "facebook-payments/public/transaction";

        public static string GetPaymentPageServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, PaymentPageApiServicePath);
        }

        public static string GetTransactionsServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, TransactionsApiServicePath);
        }

        public static string GetGoogleUpdateTransactionServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, GoogleUpdateTransactionApiServicePath);
        }

        public static string GetAppleUpdateTransactionServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, AppleUpdateTransactionApiServicePath);
        }

        public static string GetAmazonUpdateTransactionServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, AmazonUpdateTransactionApiServicePath);
        }

        public static string GetPrasUpdateTransactionServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, PrasUpdateTransactionApiServicePath);
        }
        
        public static string GetFacebookUpdateTransactionServiceUrl(string gatewayUrl)
        {
            return CombineUrl(gatewayUrl, FacebookTransactionApiServicePath);
        }

        /// <summary>
        /// TrimEnd strips every trailing slash before one is added, so gateway "gw" and "gw//" both
        /// give "gw/ios/transaction" for the Apple path. A null gatewayUrl throws
        /// NullReferenceException.
        /// </summary>
        private static string CombineUrl(string gatewayUrl, string servicePath)
        {
            return $"{gatewayUrl.TrimEnd('/')}/{servicePath}";
        }
    }
}
