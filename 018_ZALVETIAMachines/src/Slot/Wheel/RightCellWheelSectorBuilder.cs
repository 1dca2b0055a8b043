namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>Sectors follow each other to the right: the first from 0, each next one at a greater angle.</summary>
    public class RightCellWheelSectorBuilder : WheelSectorBuilderBase
    {
        protected override WheelSegment CreateSegment(float startAngle, float endAngle)
        {
            return new WheelSegment(startAngle, endAngle);
        }
    }
}
