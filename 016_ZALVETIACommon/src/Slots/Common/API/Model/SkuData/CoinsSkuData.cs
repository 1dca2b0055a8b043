namespace Slots.Common.API.Model.SkuData
{
    /// <summary>
    /// The data of the coins product: how many coins.
    /// </summary>
    public class CoinsSkuData
    {
        public long Amount { get; set; }
    }
}
