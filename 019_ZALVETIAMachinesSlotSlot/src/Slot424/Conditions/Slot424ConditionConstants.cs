/*
 * String keys for the game's spin conditions, each constant holding its own name as its value, so
 * code that looks conditions up by name can use these instead of typing literals.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Conditions
{
    public class Slot424ConditionConstants
    {
        public const string IsInstantWinTriggered = "IsInstantWinTriggered";
        public const string IsAnyFsWithoutStart = "IsAnyFsWithoutStart";
        public const string IsAnyFs = "IsAnyFs";
        public const string IsBoostFeatureTriggered = "IsBoostFeatureTriggered";
        public const string NoInstantWinTriggered = "NoInstantWinTriggered";
    }
}
