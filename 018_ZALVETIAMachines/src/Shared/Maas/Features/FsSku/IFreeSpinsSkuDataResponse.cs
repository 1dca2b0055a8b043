using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;

namespace ZALVETIA.Machines.Shared.Maas.Features.FsSku
{
    /// <summary>
    /// A free spins' or re-spins' answer that carries the next and the finished SKU reward.
    /// </summary>
    public interface IFreeSpinsSkuDataResponse
    {
        SkuRewardData NextSkuReward { get; }

        SkuRewardData FinishedSkuReward { get; }
    }
}
