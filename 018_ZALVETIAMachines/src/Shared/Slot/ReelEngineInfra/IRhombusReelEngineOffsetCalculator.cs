using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineInfra
{
    /// <summary>
    /// Where a rhombus slot's reel stands from the grid: the shift of its cells by its height among the slot's rows.
    /// </summary>
    public interface IRhombusReelEngineOffsetCalculator
    {
        Vector2D CalculateOffset(int reel, IReadOnlyList<int> reelsHeight, int lineCount, Vector2D symbolSize);
    }
}
