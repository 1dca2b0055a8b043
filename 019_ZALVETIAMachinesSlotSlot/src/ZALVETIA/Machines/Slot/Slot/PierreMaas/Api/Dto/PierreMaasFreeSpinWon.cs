namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto
{
    /// <summary>
    /// The free spins a route's answer awards.
    /// </summary>
    public class PierreMaasFreeSpinWon
    {
        public int Amount { get; set; }
    }
}
