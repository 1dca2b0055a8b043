using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Request.Builder
{
    /// <summary>
    /// A route's request body: a new one for each request, filled by the steps added, in their order.
    /// </summary>
    public class MaasRequestDtoBuilder<TDto> where TDto : IGuidRequestDto, new()
    {
        private readonly string _route;
        private readonly IRequestGuidManager _requestGuidManager;
        private readonly List<Action<TDto>> _steps = new List<Action<TDto>>();

        public MaasRequestDtoBuilder(string route, IRequestGuidManager requestGuidManager)
        {
            _route = route;
            _requestGuidManager = requestGuidManager;
        }

        public MaasRequestDtoBuilder<TDto> Set(Action<TDto> step)
        {
            _steps.Add(step);
            return this;
        }

        /// <summary>
        /// The body carries the route's guid, the same until the server answers the route.
        /// </summary>
        public MaasRequestDtoBuilder<TDto> SetAutoGuid()
        {
            return Set(dto => dto.RequestGuid = _requestGuidManager.GetOrCreate(_route).ToString());
        }

        public TDto Build()
        {
            var dto = new TDto();
            _steps.ForEach(step => step(dto));
            return dto;
        }
    }
}
