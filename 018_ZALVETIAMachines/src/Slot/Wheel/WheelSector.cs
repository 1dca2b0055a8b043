/*
 * Holds a sector's index, angle segment and content, fixed at construction; WheelSectorBuilderBase
 * gives each sector its position in the built list as its index.
 */
namespace ZALVETIA.Machines.Slot.Wheel
{
    using SectorContent;

    public class WheelSector : IWheelSector
    {
        public WheelSector(int index, WheelSegment segment, IWheelSectorContent content)
        {
            Index = index;
            Segment = segment;
            Content = content;
        }

        public int Index { get; }

        public WheelSegment Segment { get; }

        public IWheelSectorContent Content { get; }
    }
}
