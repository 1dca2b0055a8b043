using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>The engines' game configs of a multi-engine slot: the machine's game config for each of its engines.</summary>
    public class MultiGameConfig : IMultiGameConfig
    {
        private readonly IMultiReelEngine _reelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IMultiReelsConfigs _reelsConfigs;

        public MultiGameConfig(IGameConfig gameConfig, IMultiReelsConfigs reelsConfigs, IMultiReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
            _gameConfig = gameConfig;
            _reelsConfigs = reelsConfigs;
        }

        /// <summary>The game config of each engine, counted from the reels' configs as they stand when asked (the slot
        /// parameters fill them after this config may be made).</summary>
        public IReadOnlyList<IGameConfig> GameConfigs => Enumerable.Repeat(_gameConfig, _reelsConfigs.ReelsConfigs.Count).ToList();

        public IGameConfig CurrentConfig => GameConfigs[_reelEngine.GetActiveEngineIndex()];
    }
}
