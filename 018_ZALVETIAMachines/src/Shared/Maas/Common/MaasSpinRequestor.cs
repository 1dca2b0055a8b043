using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;

namespace ZALVETIA.Machines.Shared.Maas.Common
{
    /// <summary>
    /// A MAAS machine's spin: the route the server named next (a free spin, a re-spin...) or a spin,
    /// with the body the machine's DTO configuration makes for it, answered as the engine's spin response.
    /// </summary>
    public class MaasSpinRequestor : ISpinRequestor<SpinResponse>
    {
        public const string SpinRoute = "spin";
        public const string StartRoute = "start";

        private readonly IMaasRequestRouteConfiguration _routeConfiguration;
        private readonly IMaasRequestDtoConfiguration _dtoConfiguration;

        public MaasSpinRequestor(IMaasRequestRouteConfiguration routeConfiguration, IMaasRequestDtoConfiguration dtoConfiguration)
        {
            _routeConfiguration = routeConfiguration;
            _dtoConfiguration = dtoConfiguration;
        }

        public async Task<SpinResponse> DoRequest()
        {
            var route = _routeConfiguration.NextRoute;
            if (route == StartRoute || !_routeConfiguration.HasRoute(route))
            {
                route = SpinRoute;
            }

            var response = await _routeConfiguration.ExecuteAsync(route, _dtoConfiguration.CreateDto(route)).ConfigureAwait(false);
            return response as SpinResponse;
        }
    }
}
