using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Shared.Slot.WalkingIcons
{
    /// <summary>The cells on which the walking icons stand (machine 343's spin answer's and its decorator's).</summary>
    public interface IWalkingIconsDataProvider
    {
        IList<IconIndex> GetData();
    }
}
