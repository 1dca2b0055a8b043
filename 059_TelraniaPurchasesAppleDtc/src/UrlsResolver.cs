/*
 * Builds the payment service base URL by inserting the environment name into the host template and
 * appending the service path with API version 3.1; AppleDtcSdk appends endpoint paths such as
 * /payment/product/details to the result.
 */
namespace Telrania.Purchases.AppleDtc
{
    internal class UrlsResolver
    {
        private const string ApiHostUrl = "https://{0}-api-epayments.example";
        private const string PpsApiVersion = "3.1";

        private readonly string _envName;

        public UrlsResolver(string envName)
        {
            _envName = envName;
        }

        private string GetApiHost() => string.Format(ApiHostUrl, _envName);

        public string GetPpsApiUrl() => $"{GetApiHost()}/payment-service/{PpsApiVersion}/public";
    }
}
