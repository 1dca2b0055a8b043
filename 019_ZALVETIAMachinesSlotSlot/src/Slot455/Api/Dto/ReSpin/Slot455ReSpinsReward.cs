namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// Re-spins won in one mode.
    /// </summary>
    public class Slot455ReSpinsReward
    {
        public int ModeId { get; set; }

        public int Amount { get; set; }
    }
}
