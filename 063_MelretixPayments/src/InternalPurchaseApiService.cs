/*
 * Sends a transaction ticket to the internal purchase update endpoint and returns the resulting
 * TransactionStatus. The constructor fixes the endpoint once. Each call adds the ticket as a query
 * argument, posts through the inherited HttpService and unwraps the parsed envelope.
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
using Melretix.Threading.Tasks;

namespace Melretix.Payments
{
    public class InternalPurchaseApiService : ApiServiceBase, IInternalPurchaseApiService
    {
        private readonly string _updateUrl;

        public InternalPurchaseApiService(string gatewayUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(gatewayUrl, httpService, dtoFormatter)
        {
            _updateUrl = CompleteUrl("ips-api/public/v2/transaction/update");
        }

        public async Task<TransactionStatus> UpdateTransactionAsync(long transactionTicket, CancellationToken token)
        {
            // The ticket goes in the query string, so this POST is built with no body content.
            var url = new UriQueryBuilder(_updateUrl)
                .AppendArgument("transactionTicket", transactionTicket)
                .Build();

            var response = await HttpService.GetStringResponseAsync(new HttpRequest(HttpMethod.Post, url), token)
                .WrapWithApiExceptionsAsync(_updateUrl)
                .ConfigureAwaitSafe();

            // Only result is returned, and the envelope's resultCode is discarded.
            return ParseStringResponse<TransactionResponseModel<TransactionStatus>>(response).result;
        }
    }
}
