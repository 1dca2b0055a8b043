/*
 * Wheel prize data: an id that responses refer to, its type, free-spin count and free-spin mode.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class Slot231WheelItem : IBonusPrizeMessage
    {
        public int id { get; set; }
        public BonusPrizeType type { get; set; }
        public int freeSpinsNumber { get; set; }
        public int freeSpinModeId { get; set; }
    }
}
