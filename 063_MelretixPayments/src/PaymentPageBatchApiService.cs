/*
 * Fetches several payment pages in one GET, keyed by page ids or by page type ids, each on its own
 * batch endpoint. Both public methods pass their endpoint URL and argument name to
 * GetPaymentPagesBatchAsync. That method repeats the argument once per value, sends the request
 * and parses a PaymentPageBatchResponse. This class keeps the base ParseStringResponse, so the 400
 * handling in PaymentPageApiService does not apply here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Utils;
using Telrania.Serialization;
using Melretix.Api;
using Melretix.Api.Extensions;
using Melretix.Payments.Models.Batch;
using Melretix.Threading.Tasks;

namespace Melretix.Payments
{
    public class PaymentPageBatchApiService : ApiServiceBase, IPaymentPageBatchApiService
    {
        /// <summary>
        /// These names also serve as the parameter names reported when the id sequence is null.
        /// </summary>
        private const string PageIdArrayArgumentName = "pageIds";
        private const string PageTypeIdArrayArgumentName = "pageTypeIds";
        private readonly string _getByIdUrl;
        private readonly string _getByTypeUrl;

        public PaymentPageBatchApiService(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
            _getByIdUrl = CompleteUrl("page/batch/byPageId");
            _getByTypeUrl = CompleteUrl("page/batch/byPageTypeId");
        }


        public Task<PaymentPageBatchResponse> GetPaymentPagesByPageIdsAsync(IEnumerable<int> pageIds, CancellationToken token)
        {
            return GetPaymentPagesBatchAsync(_getByIdUrl, PageIdArrayArgumentName, pageIds, token);
        }

        public Task<PaymentPageBatchResponse> GetPaymentPagesByPageTypesAsync(IEnumerable<int> pageTypeIds, CancellationToken token)
        {
            return GetPaymentPagesBatchAsync(_getByTypeUrl, PageTypeIdArrayArgumentName, pageTypeIds, token);

        }

        /// <summary>
        /// With pageIds, ids 1 and 2 give two pageIds arguments in that order. An empty sequence
        /// sends no argument, and null is rejected before any URL is built.
        /// </summary>
        private async Task<PaymentPageBatchResponse> GetPaymentPagesBatchAsync(string methodUrl, string argumentName, IEnumerable<int> argumentValues, CancellationToken token)
        {
            if (argumentValues == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            var builder = new UriQueryBuilder(methodUrl);
            foreach (var argumentValue in argumentValues)
            {
                builder.AppendArgument(argumentName, argumentValue);
            }

            var url = builder.Build();
            var request = new HttpRequest(HttpMethod.Get, url);
            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(url)
                .ConfigureAwaitSafe();

            return ParseStringResponse<PaymentPageBatchResponse>(response);
        }
    }
}
