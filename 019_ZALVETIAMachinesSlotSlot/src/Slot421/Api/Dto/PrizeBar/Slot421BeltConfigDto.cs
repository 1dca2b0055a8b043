/*
 * Holds three prize lists, one per belt kind (BgBelt, FsBelt, SfsBelt), sent as BeltsConfig in the
 * start-game response.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar
{
    public class Slot421BeltConfigDto
    {
        public List<Slot421PrizeDto> BgBelt { get; set; }
        public List<Slot421PrizeDto> FsBelt { get; set; }
        public List<Slot421PrizeDto> SfsBelt { get; set; }
    }
}
