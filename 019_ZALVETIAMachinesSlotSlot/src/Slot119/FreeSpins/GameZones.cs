namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The game zones a response's ActiveGameZones names (its first is the zone in play): the free spins' three stages of
    /// open slots and the two pick-me bonuses, as 153's switcher and progressive helper tell them apart. The numbers are
    /// invented (no file gives them).
    /// </summary>
    public static class GameZones
    {
        public const int FreeSpinCasinoMoney1 = 1;
        public const int FreeSpinCasinoMoney2 = 2;
        public const int FreeSpinCasinoMoney3 = 3;
        public const int Pickme1 = 4;
        public const int Pickme2 = 5;
    }
}
