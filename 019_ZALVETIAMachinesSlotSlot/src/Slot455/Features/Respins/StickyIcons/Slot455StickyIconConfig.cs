/*
 * Maps scatter icon ids to the state names the processor passes to SetScatterState.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;

public class Slot455StickyIconConfig
{
    public Dictionary<int, string> ScatterIdToState { get; set; } = null!;
}
