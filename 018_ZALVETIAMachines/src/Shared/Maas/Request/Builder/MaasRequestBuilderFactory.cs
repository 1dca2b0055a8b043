/*
 * Holds the provider factory, component context, event aggregator and guid manager, and hands them
 * to each request builder it creates. A machine then supplies only a route and its request
 * function.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Shared.Maas.Request.Builder
{
    /// <summary>
    /// Makes the builders of a machine's route requests with the services they use.
    /// </summary>
    public class MaasRequestBuilderFactory
    {
        private readonly IProviderFactory _providerFactory;
        private readonly IComponentContext _context;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRequestGuidManager _requestGuidManager;

        public MaasRequestBuilderFactory(IProviderFactory providerFactory, IComponentContext context,
            IEventAggregator eventAggregator, IRequestGuidManager requestGuidManager)
        {
            _providerFactory = providerFactory;
            _context = context;
            _eventAggregator = eventAggregator;
            _requestGuidManager = requestGuidManager;
        }

        /// <summary>
        /// Each call gives a new builder with no step chosen: the guid is not cleared, no message
        /// is sent, failures are not logged, and the model is returned unadapted until the caller
        /// chains its With steps and calls Build or BuildAndRegister.
        /// </summary>
        public MaasRequestBuilder<TModel, TResponse, TDto> Create<TModel, TResponse, TDto>(string route, Func<TDto, Task<TResponse>> request)
            where TModel : class
        {
            return new MaasRequestBuilder<TModel, TResponse, TDto>(route, request, _providerFactory, _context, _eventAggregator, _requestGuidManager);
        }
    }
}
