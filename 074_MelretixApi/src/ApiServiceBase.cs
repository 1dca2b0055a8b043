/*
 * Base for API clients that keeps a root URL, an HTTP service and a DTO formatter, builds request
 * URLs from relative paths and turns string responses into typed results or exceptions. Subclasses
 * pass responses to ParseStringResponse, which rejects any status other than 200 before it
 * deserializes the content.
 */
using System;
using System.Net;
using Telrania.Http;
using Telrania.Http.Response;
using Telrania.Serialization;
using Melretix.Api.Exceptions;

namespace Melretix.Api
{
    public abstract class ApiServiceBase
    {
        protected readonly string ServiceUrl;
        protected readonly IHttpService HttpService;
        protected readonly IDtoFormatter DtoFormatter;

        protected ApiServiceBase(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
        {
            if (string.IsNullOrWhiteSpace(serviceUrl))
                throw new ArgumentException("Service url cannot be empty.", nameof(serviceUrl));

            // Trailing slashes are trimmed so CompleteUrl can add exactly one separator; for
            // example "root/" becomes "root".
            ServiceUrl = serviceUrl.TrimEnd('/');
            HttpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
            DtoFormatter = dtoFormatter ?? throw new ArgumentNullException(nameof(dtoFormatter));
        }

        protected string CompleteUrl(string path)
        {
            // With the trimmed root, "root" plus either "/items" or "items" gives "root/items".
            return ServiceUrl + "/" + path.TrimStart('/');
        }

        protected virtual T ParseStringResponse<T>(HttpResponseWithStringContent response)
        {
            if (response.StatusCode != (int)HttpStatusCode.OK)
                throw new ApiResponseException(response);

            try
            {
                return DtoFormatter.Deserialize<T>(response.Content);
            }
            catch (Exception ex)
            {
                throw new InvalidApiResponseException(response, message: "Failed to parse result.", ex);
            }
        }
    }
}
