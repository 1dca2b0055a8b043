using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky
{
    /// <summary>The re-spins' sticky icons on the board: all of them, those the last spin landed, and whether a cell's is new.</summary>
    public interface ISlot367StickyIconProvider
    {
        IList<IconIndex> GetStickyIcons();

        IList<IconIndex> GetNewStickyIconsIndexes();

        bool IsNewLandedIcon(Point position);
    }
}
