namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers
{
    /// <summary>The wheel's sectors as its answer names them: three features and four jackpots (MEGA the social one).</summary>
    public static class Slot369WheelSectorType
    {
        public const string BARN_BONUS_FEATURE = "BARN_BONUS_FEATURE";
        public const string HEFTY_HEN_FEATURE = "HEFTY_HEN_FEATURE";
        public const string WIND_MEAL_FEATURE = "WIND_MEAL_FEATURE";
        public const string MINI_JACKPOT = "MINI_JACKPOT";
        public const string MINOR_JACKPOT = "MINOR_JACKPOT";
        public const string MAJOR_JACKPOT = "MAJOR_JACKPOT";
        public const string MEGA_JACKPOT = "MEGA_JACKPOT";
    }
}
