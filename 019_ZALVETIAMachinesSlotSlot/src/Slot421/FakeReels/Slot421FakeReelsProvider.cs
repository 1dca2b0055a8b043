/*
 * Supplies the reel strips shown while reels spin, chosen by game mode. The base game strips are
 * used when IsBaseGameMode holds. Otherwise the free spin strips are used, or, in super free
 * spins, the strips from the main config. The free spin mode comes from the latest spin response,
 * or from the start-game response before any spin response exists. Every path returns a new outer
 * list of new inner lists, so callers may edit the result without altering any config.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot421.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReels
{
    public class Slot421FakeReelsProvider : IFakeReelsProvider
    {
        private readonly IGameConfig _gameConfig;
        private readonly ICondition _isBaseGameMode;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot421MainConfig _mainConfig;

        public Slot421FakeReelsProvider(IConditionProvider conditionProvider, IGameConfig gameConfig,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            Slot421MainConfig mainConfig)
        {
            _gameConfig = gameConfig;
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _mainConfig = mainConfig;
            // The condition is fetched once here but evaluated on every GetFakeReels call, so a
            // mode change between spins is picked up.
            _isBaseGameMode = conditionProvider.GetCondition<ICondition>(Slot421ConditionConstants.IsBaseGameMode);
        }

        public List<List<int>> GetFakeReels()
        {
            return _isBaseGameMode.IsSatisfied() ? GetFakeReelsBaseGame() : GetFakeReelsFreeSpins();
        }

        private List<List<int>> GetFakeReelsFreeSpins()
        {
            // The start-game response covers requests made before any spin response exists. This
            // path assumes that response is present whenever Current is null.
            var freeSpinModeEnum = _responseProvider.Current != null
                ? _responseProvider.Current.FreeSpinMode
                : _startGameResponseProvider.Current.FreeSpinMode;

            // Every mode other than SuperFreeSpins, including ordinary free spins, uses the free
            // spin strips from the game config.
            if (freeSpinModeEnum != Providers.FreeSpins.Slot421FreeSpinModeEnum.SuperFreeSpins)
            {
                return _gameConfig.FreeSpinConfig.SpinedReels.Select(l => l.ToList()).ToList();
            }

            return _mainConfig.SuperFreeSpinsFakeReels.Select(l => l.ToList()).ToList();
        }

        private List<List<int>> GetFakeReelsBaseGame() =>
            _gameConfig.RegularSpinConfig.SpinedReels.Select(l => l.ToList()).ToList();
    }
}
