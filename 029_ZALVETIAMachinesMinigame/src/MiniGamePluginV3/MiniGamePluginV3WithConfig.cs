using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.Config;

// The mini games with the slot's custom configuration, which the reels engine's config manager
// reads (it builds with the slot core).
namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    /// <summary>A mini game of the engine with the slot's custom configuration (ReelsEngineConfigManager's).</summary>
    public class MiniGamePluginV3<TResponse, TConfig> : MiniGamePluginV3<TResponse>
        where TResponse : BonusLevelResponse
        where TConfig : ICustomGameConfig, new()
    {
        public MiniGamePluginV3(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameId, subGameId, gameService, startParams, game)
        {
            CustomConfig = ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager.GetCustomConfig<TConfig>(subGameId);
        }

        protected TConfig CustomConfig { get; private set; }
    }
}

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGamePluginWithIdleTimer<TResponse, TConfig> : MiniGamePluginWithIdleTimer<TResponse>
        where TResponse : BonusLevelResponse
        where TConfig : ICustomGameConfig, new()
    {
        public MiniGamePluginWithIdleTimer(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, int itemsCount, SlotsGame game)
            : base(gameId, subGameId, gameService, startParams, itemsCount, game)
        {
            CustomConfig = ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager.GetCustomConfig<TConfig>(subGameId);
        }

        /// <summary>The game id is the first (1), as most games give it.</summary>
        public MiniGamePluginWithIdleTimer(int subGameId, IGameService gameService, MinigameStartParams startParams, int itemsCount, SlotsGame game)
            : this(1, subGameId, gameService, startParams, itemsCount, game)
        {
        }

        protected TConfig CustomConfig { get; private set; }
    }
}
