/*
 * One respin award pairing a mode id with an amount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451ReSpinsReward
    {
        public int ModeId { get; set; }
        public int Amount { get; set; }
    }
}
