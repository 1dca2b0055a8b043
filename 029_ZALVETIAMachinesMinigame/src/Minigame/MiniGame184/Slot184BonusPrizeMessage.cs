/*
 * A bonus prize message carrying only an id, a prize type and a float multiplier.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame184
{
    public class Slot184BonusPrizeMessage : IBonusPrizeMessage
    {
        public int id { get; set; }

        public BonusPrizeType type { get; set; }

        public float multiplier { get; set; }
    }
}
