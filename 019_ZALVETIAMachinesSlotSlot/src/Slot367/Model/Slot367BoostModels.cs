using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>A side's boost step of a re-spin: each boosted cell with its new value.</summary>
    public class Slot367StickyIconsUpgradeStepModel
    {
        public Slot367ScatPrizeSide Side { get; set; }

        public Dictionary<Point, long> UpgradeSteps { get; set; }
    }

    /// <summary>A booster coin of a re-spin: its cell and the sides it boosts.</summary>
    public class Slot367BoostIconModel
    {
        public Point Position { get; set; }

        public List<Slot367ScatPrizeSide> Sides { get; set; }
    }
}
