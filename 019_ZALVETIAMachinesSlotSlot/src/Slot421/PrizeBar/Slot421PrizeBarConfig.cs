/*
 * Maps prize types to the value state names that carts post for them.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarConfig
    {
        /// <summary>
        /// Only three types are listed, so the indexer lookup in UpdateCartDataStateAction throws
        /// KeyNotFoundException for any other type that reaches it.
        /// </summary>
        public Dictionary<Slot421PrizeTypeEnum, string> PrizeTypeToCartStateMapping = new Dictionary<Slot421PrizeTypeEnum, string>
        {
            { Slot421PrizeTypeEnum.Coins, "coins" },
            { Slot421PrizeTypeEnum.Wheel_Trigger, "jackpots" },
            { Slot421PrizeTypeEnum.Fs_Trigger, "freespins" },
        };
    }
}
