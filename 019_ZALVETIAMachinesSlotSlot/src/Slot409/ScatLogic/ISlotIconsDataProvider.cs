using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    /// <summary>
    /// The cells of the icons a feature plays on (409's and 424's scatters).
    /// </summary>
    public interface ISlotIconsDataProvider
    {
        IList<IconIndex> GetIcons();
    }
}
