/*
 * Holds the string keys under which Slot450ConditionRegistrar registers its conditions, so
 * registration and lookup share one spelling.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Conditions
{
    public class Slot450ConditionConstants
    {
        /// <summary>
        /// This one is a literal rather than nameof, but its text matches its name, just as each
        /// nameof entry below yields its own member name.
        /// </summary>
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string IsBonusGame = nameof(IsBonusGame);
        public const string IsBonusGameRecovery = nameof(IsBonusGameRecovery);
        public const string HasBonusAccumulatedWinNoFs = nameof(HasBonusAccumulatedWinNoFs);
        public const string IsFreeSpinsRecovery = nameof(IsFreeSpinsRecovery);
        public const string IsBonusWheelRecovery = nameof(IsBonusWheelRecovery);
        public const string IsSuperWheelTrigger = nameof(IsSuperWheelTrigger);
        public const string IsSuperWheelRecovery = nameof(IsSuperWheelRecovery);
        public const string HasAverageBet = nameof(HasAverageBet);
        public const string IsSuperFreeSpinsRecovery = nameof(IsSuperFreeSpinsRecovery);
        public const string FrameUpdate = nameof(FrameUpdate);
        public const string CoinAward = nameof(CoinAward);
    }
}
