/*
 * Holds one step of a progressive chest: a progress value plus the interval actions and sound
 * wrappers for winning, resetting, activating, updating, upgrading and dimming that step.
 */
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.ProgressiveChest
{
    internal class ChestStep
    {
        public int Progress;
        public AbstractIntervalAction WinAction;
        public AbstractIntervalAction ResetAction;
        public AbstractIntervalAction ActivateAction;
        public AbstractIntervalAction UpdateAnimation;
        public AbstractIntervalAction UpgradeAnimation;
        public AbstractIntervalAction DimmedAnimation;
        public ISoundPlayerWrapper ActivateSound;
        public ISoundPlayerWrapper WinSound;
    }
}
