/*
 * Converts a start answer into 424's start model by delegating the mapping to 424's start route
 * provider. It then passes the answer's progressions, if it is 376's start answer, to the
 * progress-by-bet store shared with the spin route provider.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot376.Api;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers.StartGame
{
    /// <summary>Slot376's start answer read as 424's; the progress of the bets it tells is kept for the bets' progress.</summary>
    public class Slot376StartGameRouteProvider : IProvider<Slot424MaasStartGameResponse, Slot424MaasStartGameModel>
    {
        private readonly Slot424StartGameRouteProvider _routeProvider;
        private readonly ProgressByBetDataProvider _progressByBetDataProvider;

        public Slot376StartGameRouteProvider(Slot424StartGameRouteProvider routeProvider, ProgressByBetDataProvider progressByBetDataProvider)
        {
            _routeProvider = routeProvider;
            _progressByBetDataProvider = progressByBetDataProvider;
        }

        public Slot424MaasStartGameModel ConvertObject(Slot424MaasStartGameResponse obj)
        {
            // A plain 424 start model is created, because the start answer adds no fields to the
            // model, only progress.
            var model = new Slot424MaasStartGameModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot424MaasStartGameResponse source, Slot424MaasStartGameModel target)
        {
            _routeProvider.Map(source, target);
            // When the source is not 376's start answer, the cast yields null and Update is still
            // called with null rather than skipped.
            _progressByBetDataProvider.Update((source as Slot376MaasStartGameResponse)?.Progressions);
        }
    }
}
