namespace Slots.Common.API.Model.SkuData
{
    /// <summary>
    /// The data of the bar-points product (sku 174) a reward holds.
    /// </summary>
    public class BarSkuData
    {
        public int Amount { get; set; }
    }
}
