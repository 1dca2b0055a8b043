using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId
{
    /// <summary>The jackpots' panel indexes as the machine's module sets them.</summary>
    public class JackpotTypeToIntegrationMappingConfig : IJackpotTypeToIntegrationMappingConfig
    {
        public Dictionary<NamedJackpot, int> TypeToIdMapping { get; set; }
    }
}
