/*
 * String keys for this slot's conditions; the registrar uses the jackpot and both restore
 * constants, and writes its other keys as literals.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Conditions
{
    public class Slot417ConditionConstants
    {
        public const string IsBaseGameMode = "IsBaseGameMode";
        public const string IsFreeSpinMode = "IsFreeSpinMode";
        public const string IsRespinsMode = "IsRespinsMode";
        public const string IsRestoreLastFreeSpin = "IsRestoreLastFreeSpin";
        public const string IsRestoreLastReSpin = "IsRestoreLastReSpin";
        public const string IsAnyJackpotWon = "IsAnyJackpotWon";
    }
}
