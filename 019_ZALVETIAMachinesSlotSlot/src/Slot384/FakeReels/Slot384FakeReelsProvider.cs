using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels
{
    /// <summary>
    /// Slot384's fake reels: the base game's reels in the base mode, the free spins' reels in any free spins' mode (as
    /// its free spin mode provider tells the mode); copies, so that a caller may change them.
    /// </summary>
    public class Slot384FakeReelsProvider : IFakeReelsProvider
    {
        private readonly IGameConfig _gameConfig;
        private readonly ISlot384FreeSpinModeProvider _freeSpinModeProvider;

        public Slot384FakeReelsProvider(IGameConfig gameConfig, ISlot384FreeSpinModeProvider freeSpinModeProvider)
        {
            _gameConfig = gameConfig;
            _freeSpinModeProvider = freeSpinModeProvider;
        }

        public List<List<int>> GetFakeReels()
        {
            var spinConfig = _freeSpinModeProvider.GetCurrentMode() == _freeSpinModeProvider.GetBaseMode()
                ? _gameConfig.RegularSpinConfig
                : _gameConfig.FreeSpinConfig;
            return spinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }
    }
}
