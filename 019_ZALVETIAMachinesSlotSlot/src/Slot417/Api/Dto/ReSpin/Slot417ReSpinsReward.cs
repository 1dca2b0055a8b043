/*
 * One re-spin reward: a mode id and the amount won.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    public class Slot417ReSpinsReward
    {
        public int ModeId { get; set; }
        public int Amount { get; set; }
    }
}
