using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model
{
    /// <summary>
    /// The machine's jackpots: each jackpot's value (its multiplier of the bet) by its id, as Slot336's answers give
    /// the same pair in a list.
    /// </summary>
    public class MaasJackpots
    {
        public Dictionary<string, int> Jackpots { get; set; } = new Dictionary<string, int>();
    }
}
