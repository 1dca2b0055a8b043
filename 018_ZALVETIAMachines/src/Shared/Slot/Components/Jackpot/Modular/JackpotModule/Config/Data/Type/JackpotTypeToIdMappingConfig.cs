using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type
{
    /// <summary>The jackpots' ids as the machine's module sets them.</summary>
    public class JackpotTypeToIdMappingConfig : IJackpotTypeToIdMappingConfig
    {
        public Dictionary<NamedJackpot, int> TypeToIdMapping { get; set; }
    }
}
