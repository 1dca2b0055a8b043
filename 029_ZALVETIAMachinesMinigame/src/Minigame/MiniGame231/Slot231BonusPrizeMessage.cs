/*
 * Extends the wheel prize with a float free-spins multiplier, a value and a progressive size.
 */
using Slots.Common.API.Model;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class Slot231BonusPrizeMessage : Slot231WheelItem
    {
        public float freeSpinsMultiplier { get; set; }
        public int value { get; set; }
        public int progressiveSize { get; set; }
    }
}
