/*
 * Client for the transaction lifecycle: create a transaction for a page attribute, read its
 * status, acknowledge it and cancel it. The constructor resolves four endpoint URLs once, two of
 * them templates whose {0} slot takes the ticket on each call. Create and cancel send their
 * arguments as a form-encoded POST body, while status and acknowledge put apiVersion in the query
 * string. Create and status return only the result of a TransactionResponseModel. Cancel and
 * acknowledge check nothing but the HTTP status code.
 */
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Utils;
using Telrania.Serialization;
using Melretix.Api;
using Melretix.Api.Exceptions;
using Melretix.Api.Extensions;
using Melretix.Payments.Models.Transactions;
using Melretix.Threading.Tasks;

namespace Melretix.Payments
{
    public class TransactionsApiService : ApiServiceBase, ITransactionsApiService
    {
        private readonly string _createTransactionUrl;
        private readonly string _getTransactionStatusUrlFormatted;
        private readonly string _acknowledgeTransactionUrlFormatted;
        private readonly string _cancelTransactionUrl;

        public TransactionsApiService(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
            _createTransactionUrl = CompleteUrl("create");
            // Format templates: the {0} placeholder passes through CompleteUrl so that
            // string.Format can insert the ticket later.
            _getTransactionStatusUrlFormatted = CompleteUrl("{0}/status");
            _acknowledgeTransactionUrlFormatted = CompleteUrl("{0}/client/acknowledge");
            _cancelTransactionUrl = CompleteUrl("status/cancel");
        }

        public async Task<Transaction> CreateTransactionAsync(long pageAttributeId, long? transactionSourceTypeId, CancellationToken token)
        {
            // Built without a base URL because its string becomes the request body, not a URL.
            var queryBuilder = new UriQueryBuilder();
            queryBuilder.AppendArgument("apiVersion", "3.0");
            queryBuilder.AppendArgument("pageAttributeId", pageAttributeId);

            // A null source type adds no argument.
            if (transactionSourceTypeId.HasValue)
            {
                queryBuilder.AppendArgument("transactionSourceTypeId", transactionSourceTypeId);
            }

            var request = new HttpRequest(HttpMethod.Post, _createTransactionUrl)
                .WithFormUrlEncodedContent(queryBuilder.Build());

            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(_createTransactionUrl)
                .ConfigureAwaitSafe();

            return ParseStringResponse<TransactionResponseModel<Transaction>>(response).result;
        }

        public async Task<TransactionStatus> GetTransactionStatusAsync(long transactionTicket, CancellationToken token)
        {
            // Ticket 42 turns the template ending in {0}/status into one ending in 42/status.
            var url = string.Format(_getTransactionStatusUrlFormatted, transactionTicket);

            var queryBuilder = new UriQueryBuilder(url);
            queryBuilder.AppendArgument("apiVersion", "3.0");

            var request = new HttpRequest(HttpMethod.Get, queryBuilder.Build());
            // The wrapper receives the path without the apiVersion query.
            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(url)
                .ConfigureAwaitSafe();

            return ParseStringResponse<TransactionResponseModel<TransactionStatus>>(response).result;
        }

        public async Task CancelTransactionAsync(long transactionTicket, CancellationToken token)
        {
            var queryBuilder = new UriQueryBuilder();
            queryBuilder.AppendArgument("apiVersion", "3.0");
            queryBuilder.AppendArgument("transactionTicket", transactionTicket);
            // The cancel reason is always the fixed value 1, and callers cannot choose it.
            queryBuilder.AppendArgument("clientCancelReasonId", 1);

            var request = new HttpRequest(HttpMethod.Post, _cancelTransactionUrl)
                .WithFormUrlEncodedContent(queryBuilder.Build());

            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(_cancelTransactionUrl)
                .ConfigureAwaitSafe();

            // Only exactly 200 counts as success. Any other code, including other 2xx values,
            // raises ApiResponseException with the response.
            if (response.StatusCode != 200)
            {
                throw new ApiResponseException(response);
            }
        }

        public async Task AcknowledgeTransactionAsync(long transactionTicket, CancellationToken token)
        {
            // Unlike cancel, the ticket goes in the path and the POST carries no body.
            var url = string.Format(_acknowledgeTransactionUrlFormatted, transactionTicket);
            var queryBuilder = new UriQueryBuilder(url)
                .AppendArgument("apiVersion", "3.0");

            var request = new HttpRequest(HttpMethod.Post, queryBuilder.Build());
            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(url)
                .ConfigureAwaitSafe();

            if (response.StatusCode != 200)
            {
                throw new ApiResponseException(response);
            }
        }
    }
}
