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

        public MultiGameConfig(IGameConfig gameConfig, IMultiReelsConfigs reelsConfigs, IMultiReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
            GameConfigs = Enumerable.Repeat(gameConfig, reelsConfigs.ReelsConfigs.Count).ToList();
        }

        public IReadOnlyList<IGameConfig> GameConfigs { get; }

        public IGameConfig CurrentConfig => GameConfigs[_reelEngine.GetActiveEngineIndex()];
    }
}
