using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.ReSpin.Boost
{
    /// <summary>
    /// The boosts a re-spin gave the coins (read by the boost upgrades' provider): by the coin's cell, each
    /// side's upgrade.
    /// </summary>
    public class Slot367IconBoostUpgradesDto
    {
        public Dictionary<string, Dictionary<string, Slot367IconUpgradeDto>> IconUpgrades { get; set; }
    }

    /// <summary>One side's boost of a coin: the coin's value before it.</summary>
    public class Slot367IconUpgradeDto
    {
        public long InitialValue { get; set; }
    }
}
