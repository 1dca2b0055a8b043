/*
 * Copies the reward amount from a tile reward response into a settable long.
 */
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class TileRewardInfoModel
    {
        public long Amount { get; set; }

        public TileRewardInfoModel(TileRewardInfoResponse response)
        {
            Amount = response.Amount;
        }
    }
}
