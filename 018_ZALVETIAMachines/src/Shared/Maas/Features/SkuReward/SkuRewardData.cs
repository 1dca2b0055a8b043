namespace ZALVETIA.Machines.Shared.Maas.Features.SkuReward
{
    /// <summary>
    /// A reward bought with an SKU that free spins pay out: its SKU, kind and amount.
    /// </summary>
    public class SkuRewardData
    {
        public string Sku { get; set; }

        public string Type { get; set; }

        public long Amount { get; set; }
    }
}
