namespace ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto
{
    /// <summary>
    /// The win gathered over a feature's spins (free spins, re-spins), as the MAAS answers carry it.
    /// </summary>
    public class Slot332AccumulatedWin
    {
        public long Value { get; set; }
    }
}
