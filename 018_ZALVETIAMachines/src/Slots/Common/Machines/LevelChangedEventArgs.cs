using System;
using Slots.Common.API.Model.Machine;

namespace Slots.Common.Machines
{
    /// <summary>What a spin's level change brings: the level rewards, the boost level up, and whether to offer rating the game.</summary>
    public class LevelChangedEventArgs : EventArgs
    {
        public LevelChangedEventArgs(object rewards, object boostLevelUpInfo, RateStatus rateStatus)
        {
            Rewards = rewards;
            BoostLevelUpInfo = boostLevelUpInfo;
            RateStatus = rateStatus;
        }

        public object Rewards { get; }

        public object BoostLevelUpInfo { get; }

        public RateStatus RateStatus { get; }
    }
}
