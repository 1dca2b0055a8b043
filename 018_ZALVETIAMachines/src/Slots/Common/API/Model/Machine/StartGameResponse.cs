using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's answer when a machine starts (or its state is asked for): the bets and pay table, the
    /// last spin to restore, the bonus left unfinished, and the player's level and status.
    /// </summary>
    public class StartGameResponse
    {
        public List<GameFeature> gameFeatures;
        public double typedBetValue;
        public int linesCount;
        public List<PaytableItem> payTable;
        /// <summary>The icons shown before the first spin, row by row (reelsToSpin[row][reel]).</summary>
        public List<List<int>> reelsToSpin;
        public SpinResult lastSpinResult;
        public bool bonusGameCompleted;
        public int bonusLevel;
        public bool needToRestoreReplayBonus;
        public UserLevelModel userLevel;
        public UserStatusModel userStatus;
    }
}
