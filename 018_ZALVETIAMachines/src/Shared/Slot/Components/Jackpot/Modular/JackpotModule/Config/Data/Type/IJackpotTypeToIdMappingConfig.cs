using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type
{
    /// <summary>The id the server gives each of the machine's jackpots.</summary>
    public interface IJackpotTypeToIdMappingConfig
    {
        Dictionary<NamedJackpot, int> TypeToIdMapping { get; }
    }
}
