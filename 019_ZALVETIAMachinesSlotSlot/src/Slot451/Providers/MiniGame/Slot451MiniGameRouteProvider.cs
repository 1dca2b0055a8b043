/*
 * Builds a spin model for the mini-game route: the next route, free-spin award and orb mode come
 * from the response, while the reels are reused from whichever model the two response providers
 * currently hold. Win lines and jackpot icons are always left empty.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.MiniGame
{
    public class Slot451MiniGameRouteProvider : IProvider<Slot451MiniGameResponse, Slot451MaasSpinModel>
    {
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;

        public Slot451MiniGameRouteProvider(
            IResponseProvider<Slot451MaasSpinModel> spinModel,
            IResponseProvider<Slot451MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _startModel = startModel;
        }

        public Slot451MaasSpinModel ConvertObject(Slot451MiniGameResponse obj)
        {
            var model = new Slot451MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot451MiniGameResponse source, Slot451MaasSpinModel target)
        {
            target.NextRoute = source.NextRoute;
            // When no spin model is held yet, the start-game reels are used and transposed here,
            // because the start-game route stores them untransposed while the spin routes
            // transpose theirs; _startModel.Current must then be non-null.
            target.ViewReels = _spinModel.Current == null
                ? _startModel.Current.ViewReels.Transpose()
                : _spinModel.Current.ViewReels;
            target.WinLines = new();
            // No jackpot icons land with the mini game (the wheel reads them at its free spins' start).
            target.JackpotIcons = new List<IconIndex>();
            // All three counts take the same awarded count, so an award of 8 gives current, total
            // and new of 8; a missing reward gives 0 and IsAnyFreeSpins false.
            target.CurrentFreeSpinCount = source.Rewards?.freeSpin?.Count ?? 0;
            target.TotalFreeSpinCount = source.Rewards?.freeSpin?.Count ?? 0;
            target.NewFreeSpinCount = source.Rewards?.freeSpin?.Count ?? 0;
            target.IsAnyFreeSpins = target.NewFreeSpinCount > 0;
            target.FreeSpinsModeId = source.OrbMode;
        }
    }
}
