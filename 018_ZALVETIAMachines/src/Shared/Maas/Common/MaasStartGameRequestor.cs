using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using CommonStartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Shared.Maas.Common
{
    /// <summary>
    /// A MAAS machine's start game, the slot component the slot game asks for its start: the machine's start
    /// route, answered as the server's common start response (the one the slot game reads its user level,
    /// status and features from; the engine's form stays with the start game response provider). A machine
    /// that names no start route asks none (no task), so the slot game asks the server's start.
    /// </summary>
    public class MaasStartGameRequestor : SlotComponent, IStartGameRequestor
    {
        private readonly IMaasRequestRouteConfiguration _routeConfiguration;
        private readonly IMaasRequestDtoConfiguration _dtoConfiguration;
        private readonly IStartGameResponseProvider _startGameResponses;

        public MaasStartGameRequestor(IMaasRequestRouteConfiguration routeConfiguration, IMaasRequestDtoConfiguration dtoConfiguration,
            IStartGameResponseProvider startGameResponses)
        {
            _routeConfiguration = routeConfiguration;
            _dtoConfiguration = dtoConfiguration;
            _startGameResponses = startGameResponses;
        }

        public Task<CommonStartGameResponse> DoRequest(CancellationToken token = default)
        {
            return _routeConfiguration.HasRoute(MaasSpinRequestor.StartRoute) ? RequestAsync(token) : null;
        }

        private async Task<CommonStartGameResponse> RequestAsync(CancellationToken token)
        {
            var route = MaasSpinRequestor.StartRoute;
            await _routeConfiguration.ExecuteAsync(route, _dtoConfiguration.CreateDto(route), token).ConfigureAwait(false);
            return _startGameResponses.Current;
        }
    }
}
