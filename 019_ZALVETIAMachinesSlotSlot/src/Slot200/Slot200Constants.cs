namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public static class Slot200Constants
    {
        public const int BonusGameId = 15;
        public const int RegularEngineIndex = 0;
        public const int AnimEngineIndex = 4;
        
        /// <summary>
        /// Equals the last value in RespinsEngines.
        /// </summary>
        public const int LastRespinEngines = 3;
        public static int[] RespinsEngines = { 1, 2, 3 };
        /// <summary>
        /// Reads the monster ids declared further down. This works because const fields are
        /// compile-time values, not initialised in order.
        /// </summary>
        public static readonly int[] AllMonsterIds = { MonsterIconId1, MonsterIconId2, MonsterIconId3 };
        
        public const int EmptyIconId = 20;
        public const int TallIconReelIndex = 2;
        
        /// <summary>
        /// WildIconId and RollingWildIconId share the value 2.
        /// </summary>
        public const int WildIconId = 2;
        public const int TallWildId = 12;
        public const int RollingWildIconId = 2;
        public const int StickWildIconId = 16;

        public const int TallWildHeight = 3;
        public const int TallWildWidth = 1;
        
        public const int DiceIconId = 13;
        public const int MonsterIconId1 = 3;
        public const int MonsterIconId2 = 4;
        public const int MonsterIconId3 = 5;

        /// <summary>
        /// These must stay equal to the hotspot line and reel constants inside
        /// HotspotLogicComponent, which keeps its own copies.
        /// </summary>
        public const int HotSpotsLine = 1;
        public const int HotSpotsFirstReel = 1;
        public const int HotSpotsSecondReel = 3;

        // The landing icons of the builder (invented: no file gives them): the bonus game's icon, the one icon no
        // enumerator deals; the re-spins' wild and tall wild; the board game's dice; the wild the re-spin engines land.
        public const int BonusGameIconIndex = 1;
        public const int RespinsIconsIndex1 = WildIconId;
        public const int RespinsIconsIndex2 = TallWildId;
        public const int MonopolyIconIndex = DiceIconId;
        public const int RespinIconIndex = RollingWildIconId;

    }
}
