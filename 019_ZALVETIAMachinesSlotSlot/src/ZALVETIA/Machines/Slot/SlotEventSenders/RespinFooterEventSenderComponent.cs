using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// The footer's events of a respins slot: while respins run, their win is told once, as the reels stop on the
    /// respin that leaves none (its response's respins count 0, its win the respins' whole, that of the spin that began them
    /// included), not as each respin's reels stop.
    /// </summary>
    public class RespinFooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        protected override void SubscribeWinAmount()
        {
            GameStateMachine.Stop.ParamedEntered += SendWinUnlessRespins;
        }

        protected override void UnSubscribeWinAmount()
        {
            GameStateMachine.Stop.ParamedEntered -= SendWinUnlessRespins;
        }

        private void SendWinUnlessRespins(SpinResponse current, SpinResponse previous)
        {
            if (current.ReSpinCount <= 0)
            {
                SendWinMessage(current, previous);
            }
        }
    }
}
