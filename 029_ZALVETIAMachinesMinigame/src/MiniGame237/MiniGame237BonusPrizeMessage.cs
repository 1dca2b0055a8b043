/*
 * Prize entry of minigame 237 carrying an id, a prize type and a jackpot id.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame237
{
    public class MiniGame237BonusPrizeMessage : IEmptyJackpotPrize
    {
        public int id { get; set; }
        public BonusPrizeType type { get; set; }
        public int jackpotId { get; set; }
    }
}
