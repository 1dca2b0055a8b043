using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// The footer's events of a respins slot, on its respins state machine: while respins run, their win is told once, as the
    /// reels stop on the respin that leaves none (its response's respins count 0, its win the respins' whole, that of the spin
    /// that began them included), as the common sender tells a respins slot's.
    /// </summary>
    public class RespinFooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }
    }
}
