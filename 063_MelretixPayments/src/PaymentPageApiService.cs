/*
 * Fetches one PaymentPage from the page endpoint, chosen by id, attribute id, type id or a list of
 * ids. Each public method builds a query on a fresh builder for the same URL and hands the result
 * to GetPaymentPageAsync. That method sends a GET through the inherited HttpService and parses the
 * text reply with the overridden ParseStringResponse. The override turns any 400 reply into an
 * ApiResponseException before the base parser runs.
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
using Melretix.Api.Exceptions;
using Melretix.Api.Extensions;
using Melretix.Payments.Models.Page;
using Melretix.Threading.Tasks;

namespace Melretix.Payments
{
    public class PaymentPageApiService : ApiServiceBase, IPaymentPageApiService
    {
        /// <summary>
        /// Query argument names shared by the public methods. pageIds is also the parameter name
        /// reported on null input.
        /// </summary>
        private const string PageIdArgumentName = "pageId";
        private const string PageIdArrayArgumentName = "pageIds";
        private const string PageAttributeIdArgumentName = "pageAttributeId";
        private const string PageTypeIdArgumentName = "pageTypeId";
        private const string RestoreArgumentName = "restore";
        
        private readonly string _paymentPageUrl;

        public PaymentPageApiService(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
            _paymentPageUrl = CompleteUrl("page");
        }

        /// <summary>
        /// restoreFromCache is sent under the argument name restore.
        /// </summary>
        public Task<PaymentPage> GetPaymentPageByIdAsync(int pageId, bool restoreFromCache, CancellationToken token)
        {
            var queryString = GetPageQueryBuilder()
                .AppendArgument(PageIdArgumentName, pageId)
                .AppendArgument(RestoreArgumentName, restoreFromCache)
                .Build();

            return GetPaymentPageAsync(queryString, token);
        }
        public Task<PaymentPage> GetPaymentPageByAttributeAsync(int pageAttributeId, bool restoreFromCache, CancellationToken token)
        {
            var queryString = GetPageQueryBuilder()
                .AppendArgument(PageAttributeIdArgumentName, pageAttributeId)
                .AppendArgument(RestoreArgumentName, restoreFromCache)
                .Build();

            return GetPaymentPageAsync(queryString, token);

        }

        /// <summary>
        /// Unlike the id and attribute lookups, this one sends no restore argument.
        /// </summary>
        public Task<PaymentPage> GetPaymentPageByTypeAsync(int pageTypeId, CancellationToken token)
        {
            var queryString = GetPageQueryBuilder()
                .AppendArgument(PageTypeIdArgumentName, pageTypeId)
                .Build();

            return GetPaymentPageAsync(queryString, token);
        }

        /// <summary>
        /// Repeats the pageIds argument once per element, so ids 3, 5, 5 give three entries,
        /// duplicates included. An empty sequence sends the request with no pageIds argument. Null
        /// throws before any request.
        /// </summary>
        public Task<PaymentPage> GetPaymentPageByIdsAsync(IEnumerable<int> pageIds, CancellationToken token)
        {
            if (pageIds == null)
            {
                throw new ArgumentNullException(PageIdArrayArgumentName);
            }

            var builder = GetPageQueryBuilder();
            foreach (var pageId in pageIds)
            {
                builder.AppendArgument(PageIdArrayArgumentName, pageId);
            }

            return GetPaymentPageAsync(builder.Build(), token);
        }

        /// <summary>
        /// A new builder each call is needed because AppendArgument changes the builder it is
        /// called on.
        /// </summary>
        private UriQueryBuilder GetPageQueryBuilder()
        {
            return new UriQueryBuilder(_paymentPageUrl);
        }

        /// <summary>
        /// The exception wrapper receives the full URL, query included.
        /// </summary>
        private async Task<PaymentPage> GetPaymentPageAsync(string url, CancellationToken token)
        {
            var request = new HttpRequest(HttpMethod.Get, url);
            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(url)
                .ConfigureAwaitSafe();

            return ParseStringResponse<PaymentPage>(response);
        }

        protected override T ParseStringResponse<T>(Telrania.Http.Response.HttpResponseWithStringContent response)
        {
            // Checked before delegating to the base parser, so a 400 reply raises this exception
            // for every lookup in this class, whatever its body.
            if (response.StatusCode == 400)
            {
                throw new ApiResponseException(response, "Cannot resolve payment page due to invalid configurations");
            }

            return base.ParseStringResponse<T>(response);
        }

    }
}
