using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest
{
    /// <summary>
    /// A chest's kind, by the text its answers and its scene node ("black_chest"...) name it.
    /// </summary>
    public enum Slot409ChestType
    {
        [Value("BLACK")]
        Black,

        [Value("BROWN")]
        Brown,

        [Value("WHITE")]
        White
    }

    /// <summary>
    /// The grid a reward belongs to, by its tag (the re-spins' counters' and panels' tags).
    /// </summary>
    public enum Slot409GridType
    {
        [Value("GRID_0")]
        Grid0,

        [Value("GRID_1")]
        Grid1,

        [Value("GRID_2")]
        Grid2
    }

    /// <summary>
    /// The chests' rewards by kind, all the chests collected and those this spin collected.
    /// </summary>
    public class Slot409ChestRewardsModel
    {
        public List<Slot409ChestRewardModel> ChestsReward { get; set; } = new List<Slot409ChestRewardModel>();

        public List<Slot409CollectedChestModel> CollectedChests { get; set; } = new List<Slot409CollectedChestModel>();

        public List<Slot409CollectedChestModel> CollectedChestsOnSpin { get; set; } = new List<Slot409CollectedChestModel>();
    }

    public class Slot409ChestRewardModel
    {
        public Slot409ChestType ChestType { get; set; }

        public long Reward { get; set; }

        public Slot409GridType GridType { get; set; }
    }

    public class Slot409CollectedChestModel
    {
        public Slot409ChestType Type { get; set; }

        public IconIndex Position { get; set; }

        public long Reward { get; set; }
    }
}
