/*
 * Posts a platform purchase update and returns the resulting TransactionStatus.
 * UpdateTransactionAsync builds a form body from the shared fields. The concrete parameters
 * subclass then adds its own fields through ApplyPlatformSpecificParameters, and the nullable type
 * and ticket follow only when set.
 */
using System;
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
    public class UpdateTransactionApiService : ApiServiceBase, IUpdateTransactionApiService
    {
        private readonly string _updateUrl;

        public UpdateTransactionApiService(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
            _updateUrl = CompleteUrl("update");
        }

        /// <summary>
        /// Null parameters throw before any builder or request is created.
        /// </summary>
        public async Task<TransactionStatus> UpdateTransactionAsync(UpdateTransactionParameters parameters, CancellationToken token)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Body order is apiVersion, recovery, paymentMethodId, the platform fields, then the
            // optional ones. PaymentMethod is cast to int, so its numeric value is sent.
            var queryBuilder = new UriQueryBuilder()
                .AppendArgument("apiVersion", "3.0")
                .AppendArgument("recovery", parameters.Recovery)
                .AppendArgument("paymentMethodId", (int)parameters.PaymentMethod);

            parameters.ApplyPlatformSpecificParameters(queryBuilder);

            AddOptionalParameter(queryBuilder, "paymentTypeId", parameters.PaymentTypeId);
            AddOptionalParameter(queryBuilder, "transactionTicket", parameters.TransactionTicket);
            
            var request = new HttpRequest(HttpMethod.Post, _updateUrl)
                .WithFormUrlEncodedContent(queryBuilder.Build());

            var response = await HttpService
                .GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(_updateUrl)
                .ConfigureAwaitSafe();

            return ParseStringResponse<TransactionResponseModel<TransactionStatus>>(response).result;
        }
        
        /// <summary>
        /// Skips null values, so a missing TransactionTicket leaves transactionTicket out of the
        /// body. The struct constraint limits it to nullable value types.
        /// </summary>
        private static void AddOptionalParameter<T>(UriQueryBuilder queryBuilder, string parameterName, T? parameterValue) where T : struct
        {
            if (parameterValue.HasValue)
            {
                queryBuilder.AppendArgument(parameterName, parameterValue);
            }
        }
    }
}
