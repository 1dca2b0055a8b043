using System.Collections.Generic;

namespace Slots.Common.API.Model.DragonRun.DTO
{
    /// <summary>
    /// The dragon run game's state: the user's place on the board, its tiles and wheels, and the
    /// time left until the dragon hits (milliseconds; 0 where no hit is coming).
    /// </summary>
    public class DragonRunCurrentStateResponse
    {
        public int BoardId { get; set; }

        public int Position { get; set; }

        public long TimeToHit { get; set; }

        public double SecPerStep { get; set; }

        public double SecBaseTimer { get; set; }

        public int ExtraWheelsCount { get; set; }

        public IList<DragonRunBoardTileItemResponse> Tiles { get; set; } = new List<DragonRunBoardTileItemResponse>();

        public IList<DragonRunWheelInfoResponse> Wheels { get; set; } = new List<DragonRunWheelInfoResponse>();

        public DragonRunShieldBalanceResponse ShieldBalance { get; set; }

        public DragonRunHitResponse HitResult { get; set; }
    }

    /// <summary>
    /// What the dragon's hit did.
    /// </summary>
    public class DragonRunHitResponse
    {
        public int StepsBack { get; set; }

        public int UsedShields { get; set; }

        public int Hits { get; set; }
    }

    /// <summary>
    /// The machine's side panel: extra wheels held and the time to the next hit (milliseconds).
    /// </summary>
    public class DragonRunLeftSidePanelInfoResponse
    {
        public int ExtraWheels { get; set; }

        public long TimeToHit { get; set; }
    }

    public class DragonRunShieldBalanceResponse
    {
        public long Balance { get; set; }

        public long Cap { get; set; }
    }

    /// <summary>
    /// A spin of the wheel: where it took the user, and what the tile or the board gave.
    /// </summary>
    public class DragonRunSpinResponse
    {
        public int Position { get; set; }

        public int WedgeId { get; set; }

        public int ExtraWheelsCount { get; set; }

        public string TileType { get; set; }

        public bool LastStep { get; set; }

        public bool LastBoard { get; set; }

        public long TimeToHit { get; set; }

        public bool NextStepAvailable { get; set; }

        public bool WedgeShieldAdded { get; set; }

        public TileRewardInfoResponse RewardInfo { get; set; }

        public DragonRunFinishBoardRewardResponse FinishBoardReward { get; set; }
    }

    /// <summary>
    /// What finishing a board gave.
    /// </summary>
    public class DragonRunFinishBoardRewardResponse
    {
        public long Coins { get; set; }

        public int CollectiblePackageId { get; set; }

        public List<int> ListOfItems { get; set; }
    }

    public class DragonRunBoardTileItemResponse
    {
        public int Position { get; set; }

        public string Tile { get; set; }
    }

    public class DragonRunWheelInfoResponse
    {
        public bool PaidWheel { get; set; }

        public IList<DragonRunWheelWedgeResponse> Wedges { get; set; } = new List<DragonRunWheelWedgeResponse>();
    }

    public class DragonRunWheelWedgeResponse
    {
        public int WedgeId { get; set; }

        public int WedgeValue { get; set; }

        public bool HasShield { get; set; }
    }

    public class TileRewardInfoResponse
    {
        public long Amount { get; set; }
    }
}
