using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId
{
    /// <summary>Each of the machine's jackpots by its index in the jackpot panel's structure.</summary>
    public interface IJackpotTypeToIntegrationMappingConfig
    {
        Dictionary<NamedJackpot, int> TypeToIdMapping { get; }
    }
}
