using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>
    /// Slot311's fake reels: the free spins' reels while free spins play, else the regular reels; copies, so that a
    /// caller may change them.
    /// </summary>
    public class Slot311FakeReelsProvider : IFakeReelsProvider
    {
        private readonly IGameConfig _gameConfig;
        private readonly ICondition _isFreeSpins;

        public Slot311FakeReelsProvider(IGameConfig gameConfig, IConditionProvider conditionProvider)
        {
            _gameConfig = gameConfig;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        }

        public List<List<int>> GetFakeReels()
        {
            var spinConfig = _isFreeSpins.IsSatisfied() ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
            return spinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }
    }
}
