namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums
{
    /// <summary>
    /// The members have no explicit values, so the numbers follow declaration order. Reordering
    /// them changes what each number means.
    /// </summary>
    public enum Slot450WheelPrizeType
    {
        SPIN_AGAIN_WITH_COIN_PRIZE,
        // The coin prize, as its wheel's screen names it.
        COIN = SPIN_AGAIN_WITH_COIN_PRIZE,
        FS_WITH_2_FRAMES,
        FS_WITH_3_FRAMES,
        FS_WITH_5_FRAMES,
        JACKPOT
    }
}
