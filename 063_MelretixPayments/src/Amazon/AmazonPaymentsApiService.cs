using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Serialization;
using Melretix.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Api.Extensions;
using Melretix.Payments.Amazon.Dto;


namespace Melretix.Payments.Amazon
{
    /// <summary>
    /// Service provides functionality to work with Amazon AppStore purchases
    ///
    /// All service methods are thread-safe
    /// </summary>
    [PublicAPI]
    public class AmazonPaymentsApiService : UpdateTransactionApiService, IAmazonPaymentsApiService
    {
        /// <summary>
        /// This path starts with a slash, so the base url is only trimmed and concatenated with no
        /// separator added.
        /// </summary>
        private const string UserSubscriptionPath = "/amazon-api/public/user-subscription";

        private readonly string _userSubscriptionUrl;

        /// <param name="baseUrl">Base url of service</param>
        /// <param name="httpService">Service instance which provides HTTP-connectivity</param>
        /// <param name="dtoFormatter">Dto formatter instance</param>
        public AmazonPaymentsApiService(string baseUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(PaymentsServicesConfiguration.GetAmazonUpdateTransactionServiceUrl(baseUrl), httpService, dtoFormatter)
        {
            _userSubscriptionUrl = $"{baseUrl.TrimEnd('/')}{UserSubscriptionPath}";
        }

        /// <summary>
        /// Get user's active subscriptions
        /// </summary>
        public async Task<AmazonSubscriptions> GetUserSubscriptionAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequest(HttpMethod.Get, _userSubscriptionUrl);

            // Transport failures are rethrown as API exceptions tagged with this url, and the
            // continuation may run on a pool thread.
            var response = await HttpService.GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(_userSubscriptionUrl)
                .ConfigureAwaitSafe(false);

            var dto = ParseStringResponse<UserSubscriptionResponseDto>(response);

            // receiptIds is passed through unchecked, so ReceiptIds is null if the response omits
            // it, despite the non-null declaration.
            return new AmazonSubscriptions
            {
                ReceiptIds = dto.receiptIds,
            };
        }
    }
}
