/*
 * Reel column X and icon row Y of a grid cell, with a stamp flag and the animation state a path
 * starts in.
 */
namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
    public class Node
    {
        public int X { get; set; }
        public int Y { get; set; }

        public bool HasStamp;
        public AnimationState InitState { get; set; }

        public Node (int x, int y, bool hasStamp = false)
        {
            X = x;
            Y = y;
            HasStamp = hasStamp;
        }
    }
}
