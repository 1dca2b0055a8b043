using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;

namespace ZALVETIA.Machines.Shared.Maas.Request.Configuration
{
    /// <summary>
    /// A machine's routes: each machine's configuration names its routes with Request and registers
    /// what each builds.
    /// </summary>
    public abstract class MaasRequestRouteConfiguration : IMaasRequestRouteConfiguration, IRawResponseProcessor
    {
        private readonly MaasRequestBuilderFactory _builderFactory;
        private readonly Dictionary<string, IMaasRequest> _requests = new Dictionary<string, IMaasRequest>();

        protected MaasRequestRouteConfiguration(MaasRequestBuilderFactory builderFactory)
        {
            _builderFactory = builderFactory;
        }

        public string NextRoute { get; private set; }

        public bool HasRoute(string route)
        {
            return route != null && _requests.ContainsKey(route);
        }

        public Task<object> ExecuteAsync(string route, object dto, CancellationToken token = default)
        {
            if (!HasRoute(route))
            {
                throw new InvalidOperationException("No request is configured for the route " + route);
            }

            return ExecuteRequestAsync(_requests[route], dto, token);
        }

        private async Task<object> ExecuteRequestAsync(IMaasRequest request, object dto, CancellationToken token)
        {
            var result = await request.ExecuteAsync(dto, token).ConfigureAwait(false);
            NextRoute = request.NextRoute ?? NextRoute;
            return result;
        }

        /// <summary>
        /// An answer got outside a route's request (a wheel's spin): the route named handles it where it
        /// answers that kind and may name the next route; else the route named is the one asked next.
        /// </summary>
        public void ProcessResponse(string route, object response)
        {
            if (HasRoute(route) && _requests[route].TryProcess(response, out _))
            {
                NextRoute = _requests[route].NextRoute ?? route;
                return;
            }

            NextRoute = route;
        }

        public void Register(IMaasRequest request)
        {
            _requests[request.Route] = request;
        }

        /// <summary>
        /// A route whose request has no body.
        /// </summary>
        protected MaasRequestBuilder<TModel, TResponse, object> Request<TModel, TResponse>(string route, Func<Task<TResponse>> request)
            where TModel : class
        {
            return _builderFactory.Create<TModel, TResponse, object>(route, _ => request());
        }

        /// <summary>
        /// A route whose request sends the body the machine's DTO configuration builds.
        /// </summary>
        protected MaasRequestBuilder<TModel, TResponse, TDto> Request<TModel, TResponse, TDto>(string route, Func<TDto, Task<TResponse>> request)
            where TModel : class
        {
            return _builderFactory.Create<TModel, TResponse, TDto>(route, request);
        }
    }
}
