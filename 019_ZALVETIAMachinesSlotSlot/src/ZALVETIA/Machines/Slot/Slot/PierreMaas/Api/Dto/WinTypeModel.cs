namespace ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto
{
    /// <summary>
    /// A route's win kind as the server names it (NORMAL, BIGWIN, MEGA_WIN...).
    /// </summary>
    public class WinTypeModel
    {
        public string WinType { get; set; }
    }
}
