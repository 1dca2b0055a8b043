namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>Sectors follow each other to the left: the first ends at 360, each next one at a smaller angle.</summary>
    public class LeftCellWheelSectorBuilder : WheelSectorBuilderBase
    {
        protected override WheelSegment CreateSegment(float startAngle, float endAngle)
        {
            return new WheelSegment(360f - endAngle, 360f - startAngle);
        }
    }
}
