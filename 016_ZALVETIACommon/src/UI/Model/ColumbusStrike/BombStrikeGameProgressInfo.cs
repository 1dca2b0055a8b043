/*
 * Turns bomb-strike server responses into UI models: the game progress with its ships, prizes,
 * boosters and board progress, plus inventory, shot and freeze-activation results. The progress
 * model is built from a progress response, and callers then keep it current through its Update
 * methods and the mutators of the objects it holds. Server durations arrive as milliseconds
 * relative to now and become absolute UTC times at construction, so the times stay fixed however
 * late the model is read. Ships are matched to shot results by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.BombStrike;
using Evtero.Ext;
using Vector2D = Evtero.Vector2D;

namespace ZALVETIA.Common.UI.Model.ColumbusStrike
{
    /// <summary>
    /// Snapshot of one board's game state. BombsCount and BombMultiplier are the only properties it
    /// replaces itself; ship, booster and board state change through the objects it holds.
    /// </summary>
    public class BombStrikeGameProgressInfo
    {
        public int BoardId { get; }

        public int BombsCount { get; private set; }

        public int BombCapacity { get; }

        public IEnumerable<GamePrizeInfo> Rewards { get; }

        public IList<ShipInfo> ShipInfos { get; }

        public BoostersInfo Boosters { get; }

        public BoardProgressInfo BoardProgressInfo { get; }

        public bool Welcomed { get; }

        public DateTime GameTime { get; }

        public int BombMultiplier { get; private set; }

        public int Round { get; }

        public BombStrikeGameProgressInfo(BombStrikeProgressResponse response)
        {
            BoardId = response.BoardId;
            BombsCount = response.Bombs;
            BombCapacity = response.BombCapacity;
            // Both lists are built with ToList, so each prize and ship object is created once and
            // later changes to them persist.
            Rewards = response.Prizes.Select(r => new GamePrizeInfo(r)).ToList();
            ShipInfos = response.Targets.Select(x => new ShipInfo(x)).ToList();
            Boosters = new BoostersInfo(response.Booster);
            BoardProgressInfo = new BoardProgressInfo(response);
            Welcomed = response.Welcomed;
            // A positive GameTime of 60000 ms gives an end time one minute after construction;
            // zero or negative gives DateTime.MinValue, earlier than any real time.
            GameTime = response.GameTime > 0L
                ? DateTime.UtcNow + TimeSpan.FromMilliseconds(response.GameTime)
                : DateTime.MinValue;
            Round = response.Round;
            BombMultiplier = response.BombMultiplier;
        }

        public void UpdateBombAmount(int bombAmount)
        {
            BombsCount = bombAmount;
        }

        /// <summary>
        /// Copies the shot's health onto the ship whose Id equals TargetId, and ignores an unknown
        /// target. BoardProgressInfo is not touched, so the defeat count moves only through
        /// IncreaseProgress.
        /// </summary>
        public void UpdateShipInfo(BombStrikeShotInfo shotInfo)
        {
            var shipInfo = ShipInfos.FirstOrDefault(s => s.Id == shotInfo.TargetId);
            if (shipInfo == null) return;
            shipInfo.UpdateShipInfo(shotInfo);
        }

        public void UpdateBombMultiplier(int multiplier)
        {
            BombMultiplier = multiplier;
        }
    }

    public class BoardProgressInfo
    {
        public int DefeatedShipAmount { get; private set; }

        public int ShipAmountToComplete { get; }

        /// <summary>
        /// With TargetsToDestroy of 3 the board completes once three ships are counted; a target of
        /// 0 or less reads as completed from the start.
        /// </summary>
        public bool IsCompleted => DefeatedShipAmount >= ShipAmountToComplete;

        public BoardProgressInfo(BombStrikeProgressResponse response)
        {
            ShipAmountToComplete = response.TargetsToDestroy;
            // The starting count is the ships already flagged Destroyed in the response, so a
            // resumed board keeps its earlier kills.
            DefeatedShipAmount = response.Targets.Count(t => t.Destroyed);
        }

        public void IncreaseProgress()
        {
            DefeatedShipAmount++;
        }
    }

    public class BoostersInfo
    {
        public int MegaBombsCount { get; private set; }

        public int FreezesCount { get; private set; }

        public DateTime ActiveFreezeDuration { get; }

        public bool IsFreezeActive => ActiveFreezeDuration >= DateTime.UtcNow;

        public BoostersInfo(BoostersData boostersData)
        {
            // A null BoostersData yields zero counts for both boosters.
            MegaBombsCount = boostersData?.MegaBombs ?? 0;
            FreezesCount = boostersData?.Freezes ?? 0;
            // When boostersData is null, the lifted comparison null > 0 is false, which guards the
            // dereference in the true branch. A missing or non-positive duration sets the end to
            // the construction moment, so IsFreezeActive turns false as soon as the clock moves
            // on.
            ActiveFreezeDuration = boostersData?.FreezeDuration > 0L
                ? DateTime.UtcNow + TimeSpan.FromMilliseconds(boostersData.FreezeDuration)
                : DateTime.UtcNow;
        }

        /// <summary>
        /// Overwrites a count with the given total for the two booster product types; any other
        /// product type leaves both counts unchanged.
        /// </summary>
        public void UpdateBoosterAmount(Slots.Common.PaymentsV2.ProductType boosterType, int amount)
        {
            switch (boosterType)
            {
                case Slots.Common.PaymentsV2.ProductType.ColumbusStrikeMegaBombs:
                    MegaBombsCount = amount;
                    break;
                case Slots.Common.PaymentsV2.ProductType.ColumbusStrikeTimerDecrease:
                    FreezesCount = amount;
                    break;
            }
        }

        /// <summary>
        /// Unlike UpdateBoosterAmount, this adds to the current counts: 2 mega bombs held plus 3
        /// bought gives 5.
        /// </summary>
        public void UpdateBoosterAfterPurchase(int megaBombs, int timerFreeze)
        {
            MegaBombsCount += megaBombs;
            FreezesCount += timerFreeze;
        }
    }

    public class GamePrizeInfo
    {
        public PrizeType Type { get; }

        public IList<global::ZALVETIA.Common.UI.Model.Reward.RewardInfo> Rewards { get; }

        public GamePrizeInfo(PrizeInfo prizeInfo)
        {
            Type = prizeInfo.Type.ParseValuedEnum(PrizeType.Board);
            Rewards = prizeInfo.Rewards.Select(r => new global::ZALVETIA.Common.UI.Model.Reward.RewardInfo(r)).ToList();

            // Any non-zero coin amount, not only a positive one, is appended as one extra coin
            // reward at the end of the list. Rewards is declared IList but holds the List from
            // ToList, so Add succeeds.
            if (prizeInfo.Coins != 0)
            {
                var coinsRewardItem = new global::ZALVETIA.Common.UI.Model.Reward.RewardInfo(new Slots.Common.API.Model.Reward.BenefitInfo
                {
                    SkuId = Slots.Common.PaymentsV2.SkuId.Coins,
                    SkuData = new Slots.Common.API.Model.SkuData.CoinsSkuData { Amount = (long)prizeInfo.Coins }
                });
                Rewards.Add(coinsRewardItem);
            }
        }
    }

    public class ShipInfo
    {
        public int Id { get; }

        public ShipType Type { get; }

        public Vector2D Position { get; }

        public int Health { get; private set; }

        public int TotalHealth { get; }

        public TimeSpan TimeLeft { get; }

        public TimeSpan TimeToRepair { get; }

        public bool IsDestroyed { get; private set; }

        public bool IsDamaged => Health < TotalHealth;

        public ShipInfo(ShipData shipData)
        {
            Id = shipData.Id;
            Type = shipData.Type.ParseValuedEnum(ShipType.Small);
            // Coordinates are narrowed to float for the position, and the millisecond timers
            // become TimeSpans that stay relative rather than counting down.
            Position = new Vector2D((float)shipData.Coordinate.X, (float)shipData.Coordinate.Y);
            Health = shipData.Health;
            TotalHealth = shipData.TotalHealth;
            TimeLeft = TimeSpan.FromMilliseconds(shipData.TimeLeft);
            TimeToRepair = TimeSpan.FromMilliseconds(shipData.TimeToRepair);
            IsDestroyed = shipData.Destroyed;
        }

        /// <summary>
        /// Only health and the destroyed flag follow a shot; a ship counts as destroyed only at
        /// exactly 0 health, and the timers keep their constructed values.
        /// </summary>
        public void UpdateShipInfo(BombStrikeShotInfo shotInfo)
        {
            Health = shotInfo.Health;
            IsDestroyed = shotInfo.Health == 0;
        }
    }

    public class BombStrikeInventoryInfo
    {
        public int BombAmount { get; }

        public int BombCapacity { get; }

        public DateTime ExpirationTime { get; }

        public DateTime DoubleBombsExpirationTime { get; }

        public BombStrikeInventoryInfo(BombStrikeInventoryResponse response)
        {
            BombAmount = response.Bombs;
            BombCapacity = response.BombCapacity;
            // Each expiry with a non-positive duration becomes DateTime.MinValue.
            ExpirationTime = response.GameTime > 0L
                ? DateTime.UtcNow + TimeSpan.FromMilliseconds(response.GameTime)
                : DateTime.MinValue;
            DoubleBombsExpirationTime = response.DoubleBombsTime > 0L
                ? DateTime.UtcNow + TimeSpan.FromMilliseconds(response.DoubleBombsTime)
                : DateTime.MinValue;
        }
    }

    public class BombStrikeShotInfo
    {
        public int TargetId { get; set; }

        public int Health { get; }

        public int TotalHealth { get; }

        public TimeSpan TimeToRepair { get; }

        public List<global::ZALVETIA.Common.UI.Model.Reward.RewardInfo> Rewards { get; }

        public List<global::ZALVETIA.Common.UI.Model.Reward.RewardInfo> BoardRewards { get; }

        public bool IsDefeated => Health == 0;

        public bool IsDemaged => Health < TotalHealth;

        public int LeftBombAmount { get; }

        public int ShotCoinsReward { get; }

        /// <summary>
        /// A null response gives a shot on target 0 with 0 health, which also reads as defeated,
        /// and empty reward lists.
        /// </summary>
        /// <summary>
        /// A shot with no server response, as a ship sunk on its own reports it (its target set
        /// by the caller).
        /// </summary>
        public BombStrikeShotInfo()
            : this(null)
        {
        }

        public BombStrikeShotInfo(BombStrikeShotResponse response)
        {
            TargetId = response?.TargetId ?? 0;
            Health = response?.Health ?? 0;
            TotalHealth = response?.TotalHealth ?? 0;
            LeftBombAmount = response?.Bombs ?? 0;
            ShotCoinsReward = response?.SqueezyCoins ?? 0;

            // TimeToRepair comes from the response's TimeLeft milliseconds.
            TimeToRepair = TimeSpan.FromMilliseconds(response?.TimeLeft ?? 0);
            Rewards = GetInitializedReward(response?.Rewards);
            BoardRewards = GetInitializedReward(response?.BoardRewards);
            // Runs after Rewards is filled, because it searches that list.
            TryToExcludeShipFromBombStrikeTargetList();
        }

        /// <summary>
        /// A null source gives an empty list; otherwise each benefit becomes a RewardInfo and those
        /// typed NoReward are dropped, so three benefits with one NoReward leave two rewards.
        /// </summary>
        private List<global::ZALVETIA.Common.UI.Model.Reward.RewardInfo> GetInitializedReward(IEnumerable<Slots.Common.API.Model.Reward.BenefitInfo> benefitInfos)
        {
            if (benefitInfos == null)
            {
                return new List<global::ZALVETIA.Common.UI.Model.Reward.RewardInfo>();
            }

            var rewards = benefitInfos.Select(b => new global::ZALVETIA.Common.UI.Model.Reward.RewardInfo(b)).ToList();
            rewards.RemoveAll(r => r.RewardType == Reward.RewardType.NoReward);
            return rewards;
        }

        /// <summary>
        /// Removes this shot's TargetId from the AditionalValues of the first ColumbusStrikeShot
        /// reward, if there is one; later rewards of that type are left unchanged.
        /// </summary>
        private void TryToExcludeShipFromBombStrikeTargetList()
        {
            if (Rewards == null)
            {
                return;
            }

            var columbusStrikeShotReward = Rewards.FirstOrDefault(r => r.RewardType == Reward.RewardType.ColumbusStrikeShot);
            columbusStrikeShotReward?.AditionalValues.Remove(TargetId);
        }
    }

    public class ColumbusStrikeFreezeActivateInfo
    {
        public DateTime Duration { get; }

        public int LeftFreezeAmount { get; }

        public ColumbusStrikeFreezeActivateInfo(BombStrikeFreezeActivatedResponse response)
        {
            // As in BoostersInfo, a non-positive duration sets the end to the construction moment
            // rather than to DateTime.MinValue.
            Duration = response.Duration > 0L
                ? DateTime.UtcNow + TimeSpan.FromMilliseconds(response.Duration)
                : DateTime.UtcNow;

            LeftFreezeAmount = response.Freezes;
        }
    }
}
