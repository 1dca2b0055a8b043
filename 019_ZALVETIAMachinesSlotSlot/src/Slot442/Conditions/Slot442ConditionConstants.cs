/*
 * Names the game's conditions as string constants, and nameof makes each value equal its own
 * identifier: for example, IsRespinsMode holds the string "IsRespinsMode".
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Conditions
{
    public class Slot442ConditionConstants
    {
        /// <summary>
        /// Because the value is the identifier, renaming a constant also changes the string that
        /// any lookup by this key has to match.
        /// </summary>
        public const string IsBaseGameMode = nameof(IsBaseGameMode);
        public const string IsFreeSpinMode = nameof(IsFreeSpinMode);
        public const string IsFreeSpinsRecoveryOrFreeSpins = nameof(IsFreeSpinsRecoveryOrFreeSpins);
        public const string IsFreeSpinsRecovery = nameof(IsFreeSpinsRecovery);
		
        public const string CurrentResponseHasAverageBet = nameof(CurrentResponseHasAverageBet);
        public const string IsRespinsMode = nameof(IsRespinsMode);
        public const string IsFullReelWildsFeature = nameof(IsFullReelWildsFeature);
        public const string IsStackedSymbolFeature = nameof(IsStackedSymbolFeature);
        public const string IsLowIconReplacementFeature = nameof(IsLowIconReplacementFeature);
        public const string IsScatteredRandomWildsFeature = nameof(IsScatteredRandomWildsFeature);
        public const string IsDoublePayingSymbolFeature = nameof(IsDoublePayingSymbolFeature);
        public const string IsRandomFeatureTriggered = nameof(IsRandomFeatureTriggered);
    }
}
