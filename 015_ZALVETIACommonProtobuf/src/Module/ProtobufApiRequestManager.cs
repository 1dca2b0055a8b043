/*
 * Implements the request contract in four steps. It resolves the address to an absolute URI, wraps
 * the request in an HttpRequest, sends it through the HTTP service with client configuration for
 * that address, and decodes the response stream into T with protobuf-net. The container shares one
 * instance, so the three injected services serve every call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProtoSerializer = ProtoBuf.Serializer;
using Core.Http;
using ApiCommunication.API.Infra;
using ApiCommunication.Network;

namespace ZALVETIA.Common.Protobuf.Module
{
    internal class ProtobufApiRequestManager : IProtobufApiRequestManager
    {
        private readonly IHttpService _httpService;
        private readonly IHttpClientConfigurator _httpClientConfigurator;
        private readonly IApiUriResolver _uriResolver;

        public ProtobufApiRequestManager(IHttpService httpService, IHttpClientConfigurator httpClientConfigurator, IApiUriResolver uriResolver)
        {
            _httpService = httpService;
            _httpClientConfigurator = httpClientConfigurator;
            _uriResolver = uriResolver;
        }

        public async Task<T> ExecuteRequest<T>(
            ProtobufRpcAddress rpcAddress,
            object request,
            Func<object, string> createQuery,
            string mediaType,
            CancellationToken cancellationToken)
            where T : class
        {
            var absoluteUri = _uriResolver.Resolve(rpcAddress);
            // The last argument is the inverse of ExpectNonSuccessStatusCode, so it is true for
            // addresses that do not expect non-success status codes.
            var httpRequest = new HttpRequest(
                rpcAddress.HttpMethod,
                absoluteUri,
                request,
                rpcAddress.RequestPlacement,
                createQuery,
                mediaType,
                !rpcAddress.ExpectNonSuccessStatusCode
            );

            // The configurator lambda receives this call's rpcAddress. ConfigureAwait(false) lets
            // the rest of the method run without returning to the caller's synchronization
            // context.
            var httpResponse = await _httpService.GetStreamResponse(
                httpRequest,
                cancellationToken,
                httpClient => _httpClientConfigurator.Configure(httpClient, rpcAddress)
            ).ConfigureAwait(false);
            // The stream is disposed only after Deserialize has read it into T, and also when
            // decoding throws.
            using (var responseStream = httpResponse.GetResult())
            {
                return ProtoSerializer.Deserialize<T>(responseStream);
            }
        }
    }
}
