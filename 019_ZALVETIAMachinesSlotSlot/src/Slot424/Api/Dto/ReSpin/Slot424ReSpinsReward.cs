/*
 * One respin award: the mode it belongs to and its amount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    public class Slot424ReSpinsReward
    {
        public int ModeId { get; set; }

        public int Amount { get; set; }
    }
}
