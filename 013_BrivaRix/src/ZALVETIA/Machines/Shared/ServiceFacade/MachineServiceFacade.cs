using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace ZALVETIA.Machines.Shared.ServiceFacade
{
    /// <summary>
    /// A machine's feature requests, as the program hands them to each machine it opens: a scatter
    /// selection is the game server's bonus step (repeated while it fails), its message converted by
    /// the converters the machine registered in the slots' shared provider factory.
    /// </summary>
    public class MachineServiceFacade : IMachineServiceFacade
    {
        private readonly IGameService _gameService;
        private readonly IRequestFacade _requestFacade;
        private readonly ResponseConverter _converter;

        public MachineServiceFacade(IGameService gameService, IRequestFacade requestFacade, IProviderFactory providerFactory)
        {
            _gameService = gameService;
            _requestFacade = requestFacade;
            _converter = new ResponseConverter(providerFactory);
        }

        public async Task<TResponse> GetScatterAsync<TMessage, TResponse>(ScatterRequestParams requestParams, CancellationToken token)
        {
            var message = await _requestFacade.CallAndRepeatWhileFails(
                () => _gameService.BonusAsync<TMessage>(requestParams.Selection, requestParams.SubGameId, BonusAction.Select), token);
            return _converter.Convert<TMessage, TResponse>(message);
        }
    }
}
