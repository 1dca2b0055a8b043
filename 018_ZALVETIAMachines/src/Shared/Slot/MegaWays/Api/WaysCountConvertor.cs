using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays.Api
{
    /// <summary>
    /// Reads an answer's ways into the model; an answer without them has no reel counted.
    /// </summary>
    public class WaysCountConvertor
    {
        public WaysCountInfoModel Convert(WaysCountInfoDto dto)
        {
            return new WaysCountInfoModel
            {
                IconsCountByReelPosition = new Dictionary<int, int>(dto?.IconsCountByReelPosition ?? new Dictionary<int, int>())
            };
        }
    }
}
