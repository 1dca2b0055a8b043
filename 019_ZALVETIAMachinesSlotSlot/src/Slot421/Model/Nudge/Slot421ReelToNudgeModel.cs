/*
 * Data shapes for a nudge: the reel to move, and a rotation given as a count of times and a
 * direction.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model.Nudge
{
    public class Slot421ReelToNudgeModel
    {
        public int ReelId { get; set; }
        public Slot421RotationModel Rotation { get; set; }
    }
    
    public class Slot421RotationModel
    {
        public int Times { get; set; }
        public Slot421NudgeDirection Direction { get; set; }
    }
}
