/*
 * Explicit values 0 to 3 keep each prize type's number fixed if members are reordered.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config
{
    public enum Slot421PrizeTypeEnum
    {
        Coins = 0,
        Jackpot = 1,
        Wheel_Trigger = 2,
        Fs_Trigger = 3
    }
}
