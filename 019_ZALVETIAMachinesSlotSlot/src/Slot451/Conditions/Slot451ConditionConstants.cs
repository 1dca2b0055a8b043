/*
 * String keys for naming game conditions: base game, free spin variants, free spin icon split,
 * respins, bonus game with recovery, and wheel trigger.
 */
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Conditions
{
    public class Slot451ConditionConstants
    {
        
        /// <summary>
        /// Each value is a literal copy of its constant's name, so renaming a constant leaves its
        /// string unchanged and the two must be edited together to stay matching.
        /// </summary>
        public const string IsBaseGameMode = "IsBaseGameMode";
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string IsSingleFreeSpinMode = "IsSingleFreeSpinMode";
        public const string IsDoubleFreeSpinMode = "IsDoubleFreeSpinMode";
        
        public const string FreeSpinIconSplit = "FreeSpinIconSplit";

        public const string IsRespinsMode = "IsRespinsMode";
        
        public const string IsBonusGame = "IsBonusGame";
        public const string IsBonusGameRecovery = "IsBonusGameRecovery";
        public const string IsWheelTriggered = "IsWheelTriggered";
    }
}
