/*
 * Turns a grid cell (reel X, row Y) into a local position for a sticky icon. X comes from the
 * measured spacing between reels. Y comes from the symbol height of the reel engine chosen for
 * that cell.
 */
using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.StickyIcons;

public class Slot424StickyPositionCalculator : ISlotStickyPositionCalculator
{
    private readonly Slot424ReelOffsetProvider _reelOffsetProvider;
    private readonly IDynamicReelEnginesProvider _dynamicReelEnginesProvider;

    public Slot424StickyPositionCalculator(Slot424ReelOffsetProvider reelOffsetProvider, IDynamicReelEnginesProvider dynamicReelEnginesProvider)
    {
        _reelOffsetProvider = reelOffsetProvider;
        _dynamicReelEnginesProvider = dynamicReelEnginesProvider;
    }
    
    public Vector2D CalculatePosition(Point iconIndex)
    {
        // The engine list is requested for this exact cell, and it is indexed by iconIndex.X. It
        // must therefore hold an entry for that reel.
        var reelEngines = _dynamicReelEnginesProvider.GetNewReelEnginesByPosition(iconIndex);
        var reelConfig = reelEngines[iconIndex.X];
        // The spacing is multiplied before rounding up. For example, reel 2 with a spacing of
        // 150.4 gives 300.8, which becomes 301.
        var reelOffset = (float)Math.Ceiling(iconIndex.X * _reelOffsetProvider.GetSlotReelOffset());
        // Row times symbol height with no rounding. For example, row 1 with a height of 120 gives
        // 120.
        var iconYOffset = iconIndex.Y * reelConfig.ReelConfig.SymbolSize.Y;
        
        return new Vector2D(reelOffset, iconYOffset);
    }
}
