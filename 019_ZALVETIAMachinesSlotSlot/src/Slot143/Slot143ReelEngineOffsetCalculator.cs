using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Slot.Slot.Slot143
{
    /// <summary>
    /// 143's rhombus: a reel shorter than the slot's rows is raised by half the rows it lacks, as its braking system
    /// shifts its stops.
    /// </summary>
    public class Slot143ReelEngineOffsetCalculator : IRhombusReelEngineOffsetCalculator
    {
        public Vector2D CalculateOffset(int reel, IReadOnlyList<int> reelsHeight, int lineCount, Vector2D symbolSize)
        {
            return new Vector2D(0, -symbolSize.Y * ((lineCount - reelsHeight[reel]) * 0.5f));
        }
    }
}
