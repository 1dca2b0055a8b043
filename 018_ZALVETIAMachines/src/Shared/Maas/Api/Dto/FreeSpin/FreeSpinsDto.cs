namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin
{
    /// <summary>
    /// The free spins left and their total.
    /// </summary>
    public class FreeSpinsDto
    {
        public int CurrentFreeSpinAmount { get; set; }

        public int TotalFreeSpinAmount { get; set; }
    }
}
