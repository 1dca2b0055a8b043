using System.Collections.Generic;
using Slots.Common.API.Model.Reward;

namespace Slots.Common.API.Model.BombStrike
{
    /// <summary>
    /// The bomb strike game's state as the server reports it. Times are milliseconds left.
    /// </summary>
    public class BombStrikeProgressResponse
    {
        public int BoardId { get; set; }

        public int Bombs { get; set; }

        public int BombCapacity { get; set; }

        public int BombMultiplier { get; set; }

        public int Round { get; set; }

        public bool Welcomed { get; set; }

        public long GameTime { get; set; }

        public int TargetsToDestroy { get; set; }

        public IList<PrizeInfo> Prizes { get; set; } = new List<PrizeInfo>();

        public IList<ShipData> Targets { get; set; } = new List<ShipData>();

        public BoostersData Booster { get; set; }
    }

    /// <summary>
    /// The boosters the user holds, and the time left of a freeze running (milliseconds).
    /// </summary>
    public class BoostersData
    {
        public int MegaBombs { get; set; }

        public int Freezes { get; set; }

        public long FreezeDuration { get; set; }
    }

    /// <summary>
    /// A prize of the game: its kind, the benefits it gives and its coins.
    /// </summary>
    public class PrizeInfo
    {
        public string Type { get; set; }

        public double Coins { get; set; }

        public IList<BenefitInfo> Rewards { get; set; } = new List<BenefitInfo>();
    }

    /// <summary>
    /// A target ship: where it stands, its health, and its times (milliseconds).
    /// </summary>
    public class ShipData
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public Coordinate Coordinate { get; set; }

        public int Health { get; set; }

        public int TotalHealth { get; set; }

        public long TimeLeft { get; set; }

        public long TimeToRepair { get; set; }

        public bool Destroyed { get; set; }
    }

    public class Coordinate
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// The user's bombs and how long the game and the double bombs last (milliseconds).
    /// </summary>
    public class BombStrikeInventoryResponse
    {
        public int Bombs { get; set; }

        public int BombCapacity { get; set; }

        public long GameTime { get; set; }

        public long DoubleBombsTime { get; set; }
    }

    /// <summary>
    /// What a shot did: the target's health after it, the bombs left and what it won.
    /// </summary>
    public class BombStrikeShotResponse
    {
        public int TargetId { get; set; }

        public int Health { get; set; }

        public int TotalHealth { get; set; }

        public int Bombs { get; set; }

        public int SqueezyCoins { get; set; }

        public long TimeLeft { get; set; }

        public IList<BenefitInfo> Rewards { get; set; }

        public IList<BenefitInfo> BoardRewards { get; set; }
    }

    /// <summary>
    /// A freeze started: how long it lasts (milliseconds) and the freezes left.
    /// </summary>
    public class BombStrikeFreezeActivatedResponse
    {
        public long Duration { get; set; }

        public int Freezes { get; set; }
    }
}
