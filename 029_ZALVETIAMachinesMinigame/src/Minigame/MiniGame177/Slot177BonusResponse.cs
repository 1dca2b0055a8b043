/*
 * Extends the bonus level response with the free-spins prizes this minigame reads.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame177
{
    public class Slot177BonusResponse : BonusLevelResponse
    {
        public BonusFreeSpinsPrizeMessage[] bonusFreeSpinsPrizeMessages { get; set; }
    }
}
