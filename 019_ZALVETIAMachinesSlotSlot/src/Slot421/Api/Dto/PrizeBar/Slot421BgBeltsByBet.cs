/*
 * List of per-bet belt progress entries, used for both background and free-spin belts.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar
{
    public class Slot421BgBeltsByBet
    {
        public List<Slot421BeltProgressDto> BeltsProgress { get; set; }
    }
}
