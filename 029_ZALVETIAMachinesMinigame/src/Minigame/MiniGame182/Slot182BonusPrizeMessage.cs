/*
 * Adds to a free-spins prize the count of extra picks it grants.
 */
using ZALVETIA.Machines.Minigame.Minigame.MiniGame177;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame182
{
    public class Slot182BonusPrizeMessage : BonusFreeSpinsPrizeMessage
    {
        public int picksNumber;
    }
}
