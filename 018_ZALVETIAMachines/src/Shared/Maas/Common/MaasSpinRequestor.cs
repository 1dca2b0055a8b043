using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.StagesBase;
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
        private readonly IStageHolder _stageHolder;

        public MaasSpinRequestor(IMaasRequestRouteConfiguration routeConfiguration, IMaasRequestDtoConfiguration dtoConfiguration)
        {
            _routeConfiguration = routeConfiguration;
            _dtoConfiguration = dtoConfiguration;
        }

        /// <summary>Where the machine has a stage, a spin still out as it closes (its stage cancelled) is answered by nothing.</summary>
        public MaasSpinRequestor(IMaasRequestRouteConfiguration routeConfiguration, IMaasRequestDtoConfiguration dtoConfiguration, IStageHolder stageHolder)
            : this(routeConfiguration, dtoConfiguration)
        {
            _stageHolder = stageHolder;
        }

        public async Task<SpinResponse> DoRequest()
        {
            var route = _routeConfiguration.NextRoute;
            if (route == StartRoute || !_routeConfiguration.HasRoute(route))
            {
                route = SpinRoute;
            }

            var token = _stageHolder?.CurrentStage.StageCancellationToken ?? CancellationToken.None;
            try
            {
                var response = await _routeConfiguration.ExecuteAsync(route, _dtoConfiguration.CreateDto(route), token).ConfigureAwait(false);
                return response as SpinResponse;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // (No answer: the state machine of a closed machine goes no further.)
                return null;
            }
        }
    }
}
