using System.Collections.Generic;
using Slots.Common.API.Model.Reward;

namespace Slots.Common.API.Model.MonsterMiniGame
{
    /// <summary>
    /// Whether the user's monster game exists, and how far it is.
    /// </summary>
    public class MonsterMiniGameStateResponse
    {
        public int SpinNumber { get; set; }

        public bool GameCreated { get; set; }

        public bool GameFinished { get; set; }
    }

    /// <summary>
    /// The monster game's progress: spins, the wheel, the monster being fought and the grand prizes
    /// (one monster each).
    /// </summary>
    public class MonsterMiniGameProgressResponse
    {
        public int Spins { get; set; }

        public int ObtainedSpins { get; set; }

        public int Rareness { get; set; }

        public long GrandPrizesPool { get; set; }

        public int PromotionMultiplier { get; set; }

        public IList<SegmentInfo> Wheel { get; set; }

        public ActiveMonsterInfo Monster { get; set; }

        public IList<MonsterInfo> GrandPrizes { get; set; } = new List<MonsterInfo>();
    }

    /// <summary>
    /// A monster and the coins beating it gives.
    /// </summary>
    public class MonsterInfo
    {
        public int MonsterId { get; set; }

        public bool Killed { get; set; }

        public double Amount { get; set; }

        public double InitialAmount { get; set; }
    }

    /// <summary>
    /// The monster being fought, and its health.
    /// </summary>
    public class ActiveMonsterInfo
    {
        public int Id { get; set; }

        public int Health { get; set; }

        public int TotalHealth { get; set; }
    }

    /// <summary>
    /// A segment of the wheel: how many shots it gives, and whether it holds a prize.
    /// </summary>
    public class SegmentInfo
    {
        public int ShotNumber { get; set; }

        public bool Prize { get; set; }
    }

    /// <summary>
    /// What a spin did to the monster, and what it gave.
    /// </summary>
    public class MonsterMiniGameSpinResponse
    {
        public int MonsterId { get; set; }

        public int WedgeNumber { get; set; }

        public int ShotNumber { get; set; }

        public int Damage { get; set; }

        public int TotalDamage { get; set; }

        public int Health { get; set; }

        public int SpinNumber { get; set; }

        public IList<BenefitInfo> RewardInfoList { get; set; } = new List<BenefitInfo>();
    }
}
