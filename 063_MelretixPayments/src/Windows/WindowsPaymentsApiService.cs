/*
 * Client for the Windows payment endpoints: fetch an access token, fetch the user's subscribed
 * product ids and post a transaction update. The constructor resolves all three URLs once from
 * fixed paths. The two reads are plain GETs whose DTO replies are copied into public result types,
 * so callers never handle the internal DTOs. The update serializes a request DTO with the
 * inherited DtoFormatter and sends it as JSON, unlike the form-encoded updates elsewhere.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Utils;
using Telrania.Serialization;
using Melretix.Api;
using Melretix.Api.Extensions;
using Melretix.Payments.Models.Transactions;
using Melretix.Payments.Windows.Dto;
using Melretix.Threading.Tasks;

namespace Melretix.Payments.Windows
{
    public class WindowsPaymentsApiService : ApiServiceBase, IWindowsPaymentsApiService
    {
        /// <summary>
        /// Each path carries the windows-payments prefix itself.
        /// </summary>
        private const string GetAccessTokenPath = "windows-payments/public/access-token";
        private const string UpdateTransactionPath = "windows-payments/public/transaction/update";
        private const string UserSubscriptionsPath = "windows-payments/public/user-subscription";

        private readonly string _getAccessTokenUrl;
        private readonly string _updateTransactionUrl;
        private readonly string _userSubscriptionsUrl;

        public WindowsPaymentsApiService(string baseUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(baseUrl, httpService, dtoFormatter)
        {
            _getAccessTokenUrl = CompleteUrl(GetAccessTokenPath);
            _updateTransactionUrl = CompleteUrl(UpdateTransactionPath);
            _userSubscriptionsUrl = CompleteUrl(UserSubscriptionsPath);
        }

        /// <summary>
        /// A GET with no arguments that keeps only the reply's accessToken field.
        /// </summary>
        public async Task<WindowsAccessToken> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequest(HttpMethod.Get, _getAccessTokenUrl);
            var response = await HttpService
                .GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(_getAccessTokenUrl)
                .ConfigureAwaitSafe();

            var dto = ParseStringResponse<AccessTokenResponseDto>(response);
            return new WindowsAccessToken
                       {
                           AccessToken = dto.accessToken
                       };
        }

        /// <summary>
        /// A GET with no arguments whose reply array storeProductIds becomes StoreProductIds.
        /// </summary>
        public async Task<WindowsSubscriptions> GetUserSubscriptionAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequest(HttpMethod.Get, _userSubscriptionsUrl);
            var response = await HttpService
                .GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(_userSubscriptionsUrl)
                .ConfigureAwaitSafe();

            var dto = ParseStringResponse<UserSubscriptionResponseDto>(response);
            return new WindowsSubscriptions
                       {
                           StoreProductIds = dto.storeProductIds
                       };
        }

        public async Task<TransactionStatus> UpdateTransactionAsync(WindowsUpdateTransactionParameters parameters, CancellationToken token)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // apiVersion goes in the query string here because the body is JSON rather than form
            // fields.
            var url = new UriQueryBuilder(_updateTransactionUrl)
                .AppendArgument("apiVersion", "3.0")
                .Build();

            // DtoFormatter serializes the internal DTO, not the public parameters object.
            var dto = ToRequestDto(parameters);
            var content = DtoFormatter.Serialize(dto);
            var request = new HttpRequest(HttpMethod.Post, url)
                .WithJsonContent(content);

            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(url)
                .ConfigureAwaitSafe();

            // The reply is parsed straight into TransactionStatus, with no
            // TransactionResponseModel envelope as in the other update services.
            return ParseStringResponse<TransactionStatus>(response);
        }

        /// <summary>
        /// Copies six fields one to one with no validation, so null strings pass through unchanged.
        /// </summary>
        private static UpdateTransactionRequestDto ToRequestDto(WindowsUpdateTransactionParameters parameters)
        {
            return new UpdateTransactionRequestDto()
                       {
                           transactionTicket = parameters.TransactionTicket,
                           productStoreId = parameters.ProductStoreId,
                           storeIdKey = parameters.StoreIdKey,
                           purchaseApiStoreIdKey = parameters.PurchaseApiStoreIdKey,
                           inAppOfferToken = parameters.InAppOfferToken,
                           marketTransactionId = parameters.MarketTransactionId
                       };
        }
    }
}
