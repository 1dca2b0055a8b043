using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model
{
    /// <summary>
    /// The machine's personal jackpots: each jackpot's id by its name.
    /// </summary>
    public class MaasJackpots
    {
        public Dictionary<string, int> Jackpots { get; set; } = new Dictionary<string, int>();
    }
}
