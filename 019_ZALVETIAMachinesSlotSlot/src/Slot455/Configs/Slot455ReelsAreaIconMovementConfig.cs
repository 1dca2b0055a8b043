/*
 * Re-spin config id and vertical offset for icon movement in the reels area; both default to 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455ReelsAreaIconMovementConfig
    {
        public int RespinConfigId { get; set; }
        
        public int OffsetY { get; set; }
    }
}
