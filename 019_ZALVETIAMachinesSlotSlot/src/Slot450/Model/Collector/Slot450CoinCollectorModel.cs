namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Collector
{
    /// <summary>
    /// An answer's part the spin model reads (the coins' collector); nothing reads its members, so it holds none.
    /// </summary>
    public class Slot450CoinCollectorModel
    {
    }
}
