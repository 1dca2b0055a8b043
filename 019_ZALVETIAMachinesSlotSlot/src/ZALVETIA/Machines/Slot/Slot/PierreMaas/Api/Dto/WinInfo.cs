namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto
{
    /// <summary>
    /// A route's win in coins.
    /// </summary>
    public class WinInfo
    {
        public long WinAmount { get; set; }
    }
}
