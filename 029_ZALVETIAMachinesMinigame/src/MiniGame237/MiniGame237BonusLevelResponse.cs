/*
 * Bonus response of minigame 237 that adds a keys count and a denomination.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame237
{
    public class MiniGame237BonusLevelResponse : BonusLevelResponse<MiniGame237BonusPrizeMessage>
    {
        public int keysCount { get; set; }
        public int denomination { get; set; }
    }
}
