/*
 * Shared base for user service clients that checks each string response's status before any
 * parsing. ValidateResponse accepts 200–299. Otherwise it deserializes the body into
 * UserServiceErrorResponse and throws whatever the virtual CreateUserServiceApiException builds,
 * so each subclass can map its own error codes.
 */
using Telrania.Http;
using Telrania.Http.Response;
using Telrania.Serialization;
using Melretix.Api;
using Melretix.Api.Exceptions;
using System;

namespace UserService.API
{
    public abstract class UserServiceApiBase : ApiServiceBase
    {
        protected UserServiceApiBase(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
        }

        /// <summary>
        /// Parsing runs only after validation has returned, so an error body is never parsed as T.
        /// </summary>
        protected T ValidateAndParseResponse<T>(HttpResponseWithStringContent httpResponse, string methodName)
        {
            ValidateResponse(httpResponse, methodName);

            return ParseStringResponse<T>(httpResponse);
        }

        protected void ValidateResponse(HttpResponseWithStringContent httpResponse, string methodName)
        {
            // Example: 204 passes without reading the content, while 199 or 300 goes down the
            // error path.
            if(httpResponse.StatusCode < 200 || httpResponse.StatusCode >= 300)
            {
                UserServiceErrorResponse userServiceErrorResponse;

                try
                {
                    // A body that fails to deserialize, or deserializes to null, gives a plain
                    // ApiResponseException with the raw response instead of a coded exception.
                    userServiceErrorResponse = DtoFormatter.Deserialize<UserServiceErrorResponse>(httpResponse.Content);
                }
                catch (Exception)
                {
                    throw new ApiResponseException(httpResponse);
                }

                if (userServiceErrorResponse == null)
                {
                    throw new ApiResponseException(httpResponse);
                }

                throw CreateUserServiceApiException(methodName, userServiceErrorResponse, httpResponse);
            }
        }

        /// <summary>
        /// This default throws instead of returning; either way ValidateResponse ends in an
        /// exception.
        /// </summary>
        protected virtual Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            throw new UserServiceApiException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
        }
    }
}
