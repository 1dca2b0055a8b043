/*
 * String keys for requesting condition objects from the condition provider. For example, the
 * fake-reels provider passes IsBaseGameMode to GetCondition to choose which reel strips to show.
 * Callers use these fields so the key text is not typed again at each call site.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Conditions
{
    /// <summary>
    /// Each value is identical to its field name. A literal such as the footer's "IsWheelBonusGame"
    /// therefore resolves to the same condition as the constant.
    /// </summary>
    public class Slot421ConditionConstants
    {
        public const string IsBaseGameMode = "IsBaseGameMode";
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string IsRespinsMode = "IsRespinsMode";
        public const string IsFreeSpinsReTrigger = "IsFreeSpinsReTrigger";
        public const string IsChangeBetEnabled = "IsChangeBetEnabled";
        public const string IsWheelBonusGame = "IsWheelBonusGame";
        public const string IsScatterFeature = "IsScatterFeature";
        public const string IsNextSpinFreeSpin = "IsNextSpinFreeSpin";
        public const string IsFreeSpinsRecoveryOrFreeSpins = "IsFreeSpinsRecoveryOrFreeSpins";
        public const string IsFreeSpinsRecovery = "IsFreeSpinsRecovery";
        public const string IsWheelBonusGameRecovery = "IsWheelBonusGameRecovery";
        public const string IsBonusGameOnLastFreeSpin = "IsBonusGameOnLastFreeSpin";
        public const string NextSpinIsRegularSpin = "NextSpinIsRegularSpin";
        public const string CurrentResponseHasAverageBet = "CurrentResponseHasAverageBet";
        public const string IsSuperFreeSpinsNext = "IsSuperFreeSpinsNext";
        public const string WasSuperFreeSpins = "WasSuperFreeSpins";
        public const string SuperFreeSpinsMeterAnticipation = "SuperFreeSpinsMeterAnticipation";
        public const string SpinWithoutCoinAwards = "SpinWithoutCoinAwards";
    }
}
