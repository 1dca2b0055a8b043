/*
 * Holds string keys for conditions, of the kind that IConditionProvider takes in RegisterCondition
 * and GetCondition. Every value is the same text as its constant's name.
 */
namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// Being const, these values are copied into calling assemblies at build time, so a changed
    /// value reaches them only after they are rebuilt.
    /// </summary>
    public static class ConditionConstants
    {
        public const string JackpotWin = "JackpotWin";

        public const string JackpotUpdate = "JackpotUpdate";

        /// <summary>
        /// Pairs such as IsRegularSpins and IsRegularSpinsRecovery are distinct strings, so a
        /// condition registered under one key is not found under the other.
        /// </summary>
        public const string IsRegularSpins = "IsRegularSpins";
        public const string IsRegularSpinsRecovery = "IsRegularSpinsRecovery";
        public const string IsFreeSpinsStart = "IsFreeSpinsStart";
        /// <summary>
        /// This is a separate key, not a negation derived here from IsFreeSpinsStart.
        /// </summary>
        public const string IsNotFreeSpinsStart = "IsNotFreeSpinsStart";
        public const string IsSuperFreeSpinsStart = "IsSuperFreeSpinsStart";
        public const string IsFreeSpins = "IsFreeSpins";
        public const string IsFreeSpinsEnd = "IsFreeSpinsEnd";
        public const string IsAnyJackpot = "IsAnyJackpot";
        public const string IsReSpins = "IsReSpins";
        public const string IsReSpinsStart = "IsReSpinsStart";
        public const string IsReSpinsEnd = "IsReSpinsEnd";
        public const string IsReSpinsRecovery = "IsReSpinsRecovery";
        public const string IsBonus = "IsBonus";
        public const string IsBonusRecovery = "IsBonusRecovery";
        public const string IsScatter = "IsScatter";

        public const string OnStartCondition = "OnStartCondition";

        public const string ProgressUpdate = "ProgressUpdate";
        public const string RandomSoundPlay = "RandomSoundPlay";
        public const string ShowStartPopup = "ShowStartPopup";
        public const string WinLinesAction = "WinLinesAction";
        public const string ProgressCompleted = "ProgressCompleted";
        public const string IsExtraBonusWin = "IsExtraBonusWin";
        public const string IsPuzzlePanelActive = "IsPuzzlePanelActive";
        public const string IsPrecogActive = "IsPrecogActive";

        /// <summary>
        /// IsBonusGame and IsBonus, like IsBonusGameRecovery and IsBonusRecovery, are different
        /// keys despite their similar names.
        /// </summary>
        public const string IsBaseGameMode = "IsBaseGameMode";
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string FreeSpinIconSplit = "FreeSpinIconSplit";
        public const string IsRespinsMode = "IsRespinsMode";
        public const string IsBonusGame = "IsBonusGame";
        public const string IsBonusGameRecovery = "IsBonusGameRecovery";

        public const string IsExtraWin = "IsExtraWin";

        public const string IsSpinAverageBetInfo = "IsSpinAverageBetInfo";
    }
}
