using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The start popup shown only when the machine's "ShowStartPopup" condition holds on the response the slot opened on
    /// (212's: no scatter, free spins, re-spins or dance board steps to go on with). Its animation state and scene path
    /// are those of the newer scenes' start popups (132's, 213's).
    /// </summary>
    public class ConditionalStartSlotPopupComponent : StartSlotPopupComponent
    {
        public ConditionalStartSlotPopupComponent() : base("anim", "slot/popups/start-slot/scene.object")
        {
        }

        protected override bool IsShown()
        {
            return MachineEnvironment.ConditionProvider.GetGenericCondition<SpinResponse>("ShowStartPopup").IsSatisfied(StartGameResponse);
        }
    }
}
