using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Serialization;
using JetBrains.Annotations;
using Melretix.Api.Extensions;
using Melretix.Threading.Tasks;

#nullable enable

namespace Melretix.Payments.EPayments
{
    /// <summary>
    /// Service provides functionality to work with PRAS EPayments
    ///
    /// All service methods are thread-safe
    /// </summary>
    [PublicAPI]
    public class EPaymentsApiService : UpdateTransactionApiService, IEPaymentsApiService
    {
        /// <summary>
        /// Relative to the base url passed to the constructor, not to the update-transaction url
        /// given to the base class.
        /// </summary>
        private const string GetPrasTokenPath = "epayments-api/public/pras-token";

        private readonly string _getPrasTokenUrl;

        /// <param name="baseUrl">Base url of service</param>
        /// <param name="httpService">Service instance which provides HTTP-connectivity</param>
        /// <param name="dtoFormatter">Dto formatter instance</param>
        public EPaymentsApiService(string baseUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(PaymentsServicesConfiguration.GetPrasUpdateTransactionServiceUrl(baseUrl), httpService, dtoFormatter)
        {
            // The PRAS token path has no leading slash, so the separator is inserted here after
            // trimming any trailing slash from the base url.
            _getPrasTokenUrl = $"{baseUrl.TrimEnd('/')}/{GetPrasTokenPath}";
        }

        /// <summary>
        /// Get token for work with PRAS services
        /// </summary>
        public async Task<PrasToken> GetPrasTokenAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequest(HttpMethod.Post, _getPrasTokenUrl);

            // Transport failures are rethrown as API exceptions tagged with this url, and the
            // continuation may run on a pool thread.
            var response = await HttpService.GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(_getPrasTokenUrl)
                .ConfigureAwaitSafe(false);

            var dto = ParseStringResponse<PrasTokenResponseDto>(response);

            // A response without a result or without an auth token throws, so a returned PrasToken
            // always carries a non-null AuthToken.
            return new PrasToken
            {
                AuthToken = dto.result?.authToken ?? throw new Api.Exceptions.InvalidApiResponseException(response, "Invalid response Data"),
            };
        }
    }
}
