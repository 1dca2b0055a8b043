/*
 * Fly animation settings, holder and target ids plus a duration, read from the FlyConfig section.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455FlyConfig
    {
        public string FlyHolderId { get; set; }
        
        public string MultiplierTargetId { get; set; }
        
        public string FsTargetId { get; set; }

        public int FlyDuration { get; set; }
    }
}
