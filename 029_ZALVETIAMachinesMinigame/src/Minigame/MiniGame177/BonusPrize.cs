/*
 * Copies a server free-spins prize and adds a local Progress counter plus Index, the id minus one
 * (id 1 gives 0).
 */
namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame177
{
    internal class BonusPrize : BonusFreeSpinsPrizeMessage
    {
        public int Progress;
        
        public int Index => id - 1;

        public BonusPrize(BonusFreeSpinsPrizeMessage prize)
        {
            id = prize.id;
            freeSpinsNumber = prize.freeSpinsNumber;
            freeSpinsMultiplier = prize.freeSpinsMultiplier;
        }
    }
}
