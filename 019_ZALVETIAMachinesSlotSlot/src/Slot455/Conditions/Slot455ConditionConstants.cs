/*
 * String keys under which game-mode and bonus conditions are registered. Slot455ConditionRegistrar
 * registers all of them except FreeSpinIconSplit, and registers the two bonus keys through
 * matching string literals.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Conditions
{
    public class Slot455ConditionConstants
    {
        public const string IsBaseGameMode = "IsBaseGameMode";
        
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        
        public const string FreeSpinIconSplit = "FreeSpinIconSplit";
        
        public const string IsRespinsMode = "IsRespinsMode";
        
        public const string IsBonusGame = "IsBonusGame";
        
        public const string IsBonusGameRecovery = "IsBonusGameRecovery";
    }
}
