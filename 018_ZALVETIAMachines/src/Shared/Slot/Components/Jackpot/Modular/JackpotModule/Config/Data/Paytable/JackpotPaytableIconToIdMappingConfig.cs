using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Paytable
{
    /// <summary>The jackpots' paytable icons as the machine's module sets them.</summary>
    public class JackpotPaytableIconToIdMappingConfig : IJackpotPaytableIconToIdMappingConfig
    {
        public Dictionary<int, int> JackpotIdToIconId { get; set; }
    }
}
