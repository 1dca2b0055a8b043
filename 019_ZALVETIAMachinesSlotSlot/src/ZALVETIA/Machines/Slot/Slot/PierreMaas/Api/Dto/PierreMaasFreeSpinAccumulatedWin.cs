namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto
{
    /// <summary>
    /// The win the free spins have summed up so far.
    /// </summary>
    public class PierreMaasFreeSpinAccumulatedWin
    {
        public long Value { get; set; }
    }
}
