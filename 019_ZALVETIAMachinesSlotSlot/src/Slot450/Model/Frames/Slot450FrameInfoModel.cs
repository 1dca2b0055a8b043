using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames
{
    /// <summary>A frame on the field: its cell, its level and the upgrade an answer gives it, if any.</summary>
    public class Slot450FrameInfoModel : ISlot450FrameInfoModel
    {
        public Point Position { get; set; }

        public int Level { get; set; }

        public Slot450FrameUpgradeModel Upgrades { get; set; }
    }

    /// <summary>
    /// A frame's upgrade: the cell it moves to, the level it gets there, and whether another frame upgrades the
    /// same cell higher.
    /// </summary>
    public class Slot450FrameUpgradeModel : ISlot450FrameInfoModel
    {
        public Point Position { get; set; }

        public int Level { get; set; }

        public bool HasHigherUpgrades { get; set; }
    }

    /// <summary>The frames a bet keeps.</summary>
    public class Slot450FramesByBetInfoModel
    {
        public double Bet { get; set; }

        public List<Slot450FrameInfoModel> FramesInfo { get; set; }
    }

    /// <summary>The frames of free spins: those they start with and those an answer updates.</summary>
    public class Slot450FramesFreeSpinsModel
    {
        public List<Slot450FrameInfoModel> FramesInitial { get; set; }

        public List<Slot450FrameInfoModel> FramesUpdate { get; set; }
    }
}
