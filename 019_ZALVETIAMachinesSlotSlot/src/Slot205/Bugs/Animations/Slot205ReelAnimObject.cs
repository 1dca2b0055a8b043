/*
 * Fixed pairing of a reel position and a line position with the scene node that holds animations
 * for that cell.
 */
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Bugs.Animations
{
    class Slot205ReelAnimObject
    {
        public int Reel { get; }
        public int Line { get; }

        public ControlNode Holder { get;}

        public Slot205ReelAnimObject(int reel, int line, ControlNode holder)
        {
            Reel = reel;
            Line = line;
            Holder = holder;
        }

    }
}
