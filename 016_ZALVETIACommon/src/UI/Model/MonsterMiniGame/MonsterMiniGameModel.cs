/*
 * Turns mini-game server responses into read-only UI models for a monster-fighting wheel game. A
 * progress response builds MonsterGameInfo, which wraps the wheel segments, the grand-prize
 * monsters and the active monster, and matches the active monster to its grand-prize entry by id.
 * A spin response builds MonsterShotInfo with the damage dealt, the remaining health and the first
 * reward. A state response yields only the spin number and the created and finished flags.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.MonsterMiniGame;

namespace ZALVETIA.Common.UI.Model.MonsterMiniGame
{
    public class MonsterGameStateInfo
    {
        public int SpinNumber { get; }

        public bool GameCreated { get; }

        public bool GameFinished { get; }

        public MonsterGameStateInfo(MonsterMiniGameStateResponse response)
        {
            SpinNumber = response.SpinNumber;
            GameCreated = response.GameCreated;
            GameFinished = response.GameFinished;
        }
    }

    public class MonsterGameInfo
    {
        public ActiveMonsterData ActiveMonsterData { get; }

        public WheelInfo WheelInfo { get; }

        /// <summary>
        /// The game counts as finished whenever the response lacked either the wheel or the active
        /// monster, because the constructor leaves that value null in each case.
        /// </summary>
        public bool IsGameFinished => WheelInfo == null || ActiveMonsterData == null;

        public IList<MonsterData> MonsterDatas { get; } = new List<MonsterData>();

        public long GrandPrizePool { get; }

        public int SpinCount { get; }

        /// <summary>
        /// Unlike the other values, this one can be changed after construction.
        /// </summary>
        public int ObtainedSpins { get; set; }

        public int Rarity { get; }

        public int PromotionMultiplier { get; }

        public MonsterGameInfo(MonsterMiniGameProgressResponse gameProgressResponse)
        {
            SpinCount = gameProgressResponse.Spins;
            ObtainedSpins = gameProgressResponse.ObtainedSpins;
            Rarity = gameProgressResponse.Rareness;
            WheelInfo = gameProgressResponse.Wheel != null ? new WheelInfo(gameProgressResponse.Wheel) : null;
            GrandPrizePool = gameProgressResponse.GrandPrizesPool;
            PromotionMultiplier = gameProgressResponse.PromotionMultiplier;
            ActiveMonsterData = gameProgressResponse.Monster != null
                ? new ActiveMonsterData(gameProgressResponse.Monster, gameProgressResponse.GrandPrizes)
                : null;
            // GrandPrizes must be non-null, since it is enumerated here and searched by
            // ActiveMonsterData. Every entry, including the active monster's, becomes a
            // MonsterData in response order.
            foreach (var info in gameProgressResponse.GrandPrizes)
            {
                MonsterDatas.Add(new MonsterData(info));
            }
        }
    }

    public class MonsterData
    {
        public MonsterNameType MonsterNameType { get; }

        public bool IsKilled { get; }

        public double InitialCoinReward { get; }

        public double CoinReward { get; }

        public MonsterData(MonsterInfo monsterInfo)
        {
            // The numeric id is cast without a range check, so an id with no matching
            // MonsterNameType member yields an unnamed enum value.
            MonsterNameType = (MonsterNameType)monsterInfo.MonsterId;
            IsKilled = monsterInfo.Killed;
            CoinReward = monsterInfo.Amount;
            InitialCoinReward = monsterInfo.InitialAmount;
        }
    }

    public class ActiveMonsterData
    {
        public MonsterData MonsterData { get; }

        /// <summary>
        /// Damage taken so far is derived rather than stored: with TotalHealth 100 and Health 35
        /// this gives 65.
        /// </summary>
        public int TotalDamage => TotalHealth - Health;

        public int Health { get; }

        public int TotalHealth { get; }

        public ActiveMonsterData(ActiveMonsterInfo activeMonsterInfo, IEnumerable<MonsterInfo> monsterInfos)
        {
            Health = activeMonsterInfo.Health;
            TotalHealth = activeMonsterInfo.TotalHealth;
            // Finds the grand-prize entry whose id equals the active monster's id. FirstOrDefault
            // yields null when none matches, and the MonsterData constructor then dereferences it,
            // so a matching entry must be present.
            MonsterData = new MonsterData(monsterInfos.FirstOrDefault(i => i.MonsterId == activeMonsterInfo.Id));
        }
    }

    public class WheelInfo
    {
        public int SegmentCount => SegmentsInfo.Count;

        public IList<WheelSegment> SegmentsInfo { get; } = new List<WheelSegment>();

        public WheelInfo(IEnumerable<SegmentInfo> segmentInfos)
        {
            foreach (var info in segmentInfos)
            {
                SegmentsInfo.Add(new WheelSegment(info));
            }
        }
    }

    public class WheelSegment
    {
        public int WeaponCount { get; }

        public bool WithBenefit { get; }

        public WheelSegment(SegmentInfo segmentInfo)
        {
            WeaponCount = segmentInfo.ShotNumber;
            WithBenefit = segmentInfo.Prize;
        }
    }

    public class MonsterShotInfo
    {
        public int MonsterId { get; }

        public int WheelSectorId { get; }

        public int ShotCount { get; }

        public int Damage { get; }

        public int TotalDamage { get; }

        public int Health { get; }

        public int SpinCount { get; }

        public Reward.RewardInfo SpinRewardInfo { get; }

        /// <summary>
        /// Zero or negative remaining health both count as defeated.
        /// </summary>
        public bool IsDefeated => Health <= 0;

        public MonsterShotInfo(MonsterMiniGameSpinResponse response)
        {
            MonsterId = response.MonsterId;
            WheelSectorId = response.WedgeNumber;
            ShotCount = response.ShotNumber;
            Damage = response.Damage;
            TotalDamage = response.TotalDamage;
            Health = response.Health;
            SpinCount = response.SpinNumber;
            // Only the first reward is used, and SpinRewardInfo stays null when the list is empty.
            var monsterReward = response.RewardInfoList.FirstOrDefault();
            if (monsterReward != null)
                SpinRewardInfo = new Reward.RewardInfo(monsterReward);
        }
    }
}
