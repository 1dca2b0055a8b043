using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The parameters of a slot that names its bonus icons by id.</summary>
    public interface ICustomBonusGraphicsSlotParams
    {
        List<int> BonusIcons { get; }
    }
}
