using ContentSystem.Scenes;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common.Machines
{
    /// <summary>What a slot hands to the bonus mini game it starts (or restores).</summary>
    public class MinigameStartParams
    {
        public int GameId { get; set; }

        public int SubGameId { get; set; }

        /// <summary>The round to begin with (restored games start at the level after the last played).</summary>
        public int StartRound { get; set; }

        public bool IsRestored { get; set; }

        public bool IsReplayBonusGame { get; set; }

        public int LinesCount { get; set; }

        public GameFeatureModel Bet { get; set; }

        public SceneVersion SceneVersion { get; set; }

        public bool ShowFooter { get; set; }

        public bool ClearScreen { get; set; }

        public string GamePicUrlPattern { get; set; }

        public ProgressiveBonus ProgressiveBonus { get; set; }
    }
}
