namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// Set when the server raised the max bet: the max bet before the raise.
    /// </summary>
    public class DynamicMaxBetModel
    {
        public long OriginalMaxBet { get; set; }
    }
}
