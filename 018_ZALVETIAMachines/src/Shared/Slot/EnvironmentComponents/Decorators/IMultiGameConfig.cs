using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>Each engine's game config of a multi-engine slot (its spins' configs), by the engine's index.</summary>
    public interface IMultiGameConfig
    {
        IReadOnlyList<IGameConfig> GameConfigs { get; }

        /// <summary>The config of the engine that plays now.</summary>
        IGameConfig CurrentConfig { get; }
    }
}
