using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Model
{
    /// <summary>
    /// The credit upgrades of a re-spin: each checkpoint icon with the icons' values it upgrades.
    /// </summary>
    public class Slot442CreditUpgradesModel
    {
        public List<Slot442CreditUpgradeCheckpointModel> CreditUpgradeCheckpoints { get; set; }
    }

    /// <summary>
    /// A checkpoint icon (X the reel, Y the row), the values it upgrades, and whether it is a plus icon.
    /// </summary>
    public class Slot442CreditUpgradeCheckpointModel
    {
        public Point CreditUpgradePosition { get; set; }

        public List<Slot442IconValueModel> Upgrades { get; set; }

        public bool IsPlusUpgrade { get; set; }
    }
}
