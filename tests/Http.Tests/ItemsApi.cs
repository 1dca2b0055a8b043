/*
 * A DTO and a small API service used by the HTTP tests. Calls build an HttpRequest from
 * CompleteUrl, send it through the IHttpService, turn transport and status failures into API
 * exceptions keyed on the request url, and parse the string body into ItemDto. Build makes the
 * HttpService with a 10-second timeout and optional builder changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Api;
using Melretix.Api.Extensions;
using Melretix.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Serialization.NewtonsoftJson;

namespace Http.Tests
{
    public class ItemDto
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    /// <summary>An API service as the parts write theirs: request, wrap, parse.</summary>
    public class ItemsApi : ApiServiceBase
    {
        /// <summary>
        /// One JsonDtoFormatter serializes posted bodies and parses every answer.
        /// </summary>
        public ItemsApi(string serviceUrl, IHttpService httpService) : base(serviceUrl, httpService, new JsonDtoFormatter())
        {
        }

        public Task<ItemDto> GetAsync(string path, CancellationToken token = default)
        {
            return SendAsync(new HttpRequest(HttpMethod.Get, CompleteUrl(path)), token);
        }

        public Task<ItemDto> PostAsync(string path, ItemDto body)
        {
            var request = new HttpRequest(HttpMethod.Post, CompleteUrl(path)).WithJsonContent(DtoFormatter.Serialize(body));
            return SendAsync(request, CancellationToken.None);
        }

        public async Task<ItemDto> SendAsync(HttpRequest request, CancellationToken token)
        {
            // Failures are wrapped with the request url before parsing, so callers see API
            // exceptions rather than raw HTTP ones.
            var response = await HttpService.GetStringResponseAsync(request, token)
                .WrapWithApiExceptionsAsync(request.Url)
                .ConfigureAwaitSafe(false);
            return ParseStringResponse<ItemDto>(response);
        }

        public static IHttpService Build(Func<HttpServiceBuilder, HttpServiceBuilder> configure = null)
        {
            // If configure is null or returns null, the unmodified builder is built; otherwise the
            // builder it returns is built.
            HttpServiceBuilder builder = new NetHttpServiceBuilder().Timeout(TimeSpan.FromSeconds(10));
            return (configure?.Invoke(builder) ?? builder).Build();
        }
    }
}
