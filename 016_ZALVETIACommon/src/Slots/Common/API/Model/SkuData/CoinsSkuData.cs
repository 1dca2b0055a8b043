namespace Slots.Common.API.Model.SkuData
{
    /// <summary>
    /// The data of the coins product: how many coins; MgapEnabled: a mini-game follows its purchase.
    /// </summary>
    public class CoinsSkuData
    {
        public long Amount { get; set; }

        public bool MgapEnabled { get; set; }
    }
}
