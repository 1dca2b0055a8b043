/*
 * Names which reel to nudge by id and how to rotate it: a number of times and a direction string.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Nudging
{
    public class Slot421ReelToNudgeDto
    {
        public int ReelId { get; set; }
        
        public Slot421RotationDto Rotation { get; set; }
    }

    public class Slot421RotationDto
    {
        public int Times{ get; set; }
        
        public string Direction{ get; set; }
    }
}
