namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// One re-spins counter: its mode id, the re-spins left and their total.
    /// </summary>
    public class DefaultReSpinsCounter
    {
        public int Id { get; set; }

        public int CurrentAmount { get; set; }

        public int TotalAmount { get; set; }
    }
}
