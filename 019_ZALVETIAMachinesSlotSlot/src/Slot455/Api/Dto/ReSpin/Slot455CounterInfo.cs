namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// One re-spins' counter: its mode's id, the re-spins awarded and those left.
    /// </summary>
    public class Slot455CounterInfo
    {
        public int Id { get; set; }

        public int TotalAmount { get; set; }

        public int CurrentAmount { get; set; }
    }
}
