using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;

namespace ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration
{
    /// <summary>
    /// A machine's request bodies: each machine's configuration names the body of a route and what
    /// fills it. A route without a body sends none (null).
    /// </summary>
    public abstract class MaasRequestDtoConfiguration : IMaasRequestDtoConfiguration
    {
        private readonly MaasRequestDtoBuilderFactory _builderFactory;
        private readonly Dictionary<string, Func<object>> _dtos = new Dictionary<string, Func<object>>();

        protected MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory)
        {
            _builderFactory = builderFactory;
        }

        public object CreateDto(string route)
        {
            return route != null && _dtos.TryGetValue(route, out var create) ? create() : null;
        }

        protected void DtoForRoute<TDto>(string route, Action<MaasRequestDtoBuilder<TDto>> configure)
            where TDto : IGuidRequestDto, new()
        {
            var builder = _builderFactory.Create<TDto>(route);
            configure(builder);
            _dtos[route] = () => builder.Build();
        }
    }
}
