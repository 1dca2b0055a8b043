/*
 * Makes request-body builders for a route that all share the one guid manager given here, so
 * SetAutoGuid reads the same kept guid in each.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Request.Builder
{
    /// <summary>
    /// Makes the builders of a route's request body.
    /// </summary>
    public class MaasRequestDtoBuilderFactory
    {
        private readonly IRequestGuidManager _requestGuidManager;

        public MaasRequestDtoBuilderFactory(IRequestGuidManager requestGuidManager)
        {
            _requestGuidManager = requestGuidManager;
        }

        /// <summary>
        /// Each call returns a new builder with no steps.
        /// </summary>
        public MaasRequestDtoBuilder<TDto> Create<TDto>(string route) where TDto : IGuidRequestDto, new()
        {
            return new MaasRequestDtoBuilder<TDto>(route, _requestGuidManager);
        }
    }
}
