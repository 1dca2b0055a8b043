using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Paytable
{
    /// <summary>The paytable's icon of each jackpot, by the jackpot's id.</summary>
    public interface IJackpotPaytableIconToIdMappingConfig
    {
        Dictionary<int, int> JackpotIdToIconId { get; }
    }
}
