using System;
using System.Collections.Generic;
using System.Linq;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A progressive (meter or jackpot) of a machine as the server reports it.</summary>
    public class ProgressiveState
    {
        public const string TotalBetMultiplierPrize = "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE";

        public int id;
        public bool active;

        /// <summary>The slot's progress bar reads the active flag under this name.</summary>
        public bool isActive
        {
            get => active;
            set => active = value;
        }
        public int currentProgress;
        public int progressiveSize;
        public double coinsPrizePool;
        public List<ProgressiveCheckpoint> checkpoints;

        public bool HasCheckpoint(Func<ProgressiveCheckpoint, bool> predicate)
        {
            return checkpoints != null && checkpoints.Any(predicate);
        }

        /// <summary>The total bet multiplier the state's checkpoints win (of several, the last counts); 0 when none.</summary>
        public double GetTotalBetMultiplier()
        {
            var checkpoint = checkpoints?.LastOrDefault(c => c.winType == TotalBetMultiplierPrize);
            return checkpoint == null ? 0 : checkpoint.ValueAsDouble();
        }
    }
}
