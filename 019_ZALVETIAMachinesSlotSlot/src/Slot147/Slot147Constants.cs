namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// Machine 147's icons and landing animations as its builder names them. Read from its files: none of the values;
    /// the scatter (1) and the wild (19) follow its draw order's icons and its sibling 142's scatter, the rest (the
    /// jackpot icon, the good fortune's wins, the mystery icon and the animations' names) are invented.
    /// </summary>
    internal static class Slot147Constants
    {
        public const int ScatterIconIndex = 1;
        public const int JackpotIconIndex = 13;
        public const int MysteryIconIndex = 12;
        public const int WildIconIndex = 19;
        public const int GoodFortuneWinId = 24;
        public const int GoodFortuneJackpotWinId = 25;
        public const int GoodFortuneJackpotMinorWinId = 26;

        public const string Leopard = "leopard";
        public const string WildReel = "wild_reel";
        public const string ScatterJackpotJackpotJackpot = "scatter_jackpot_jackpot_jackpot";
    }
}
