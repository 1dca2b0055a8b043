/*
 * Extends the feature-respin state machine with three transitions for this slot: two out of Idle,
 * to begin respins and to bonus, and one from Stop to the scatter state. Each transition is given
 * the shared response holder.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot135;
using ZALVETIA.Machines.Slot.Slot.Slot197.Respins;
using Evtero;
using Evtero.Fsm;
using ZALVETIA.Machines.Slot.Slot.Slot212.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    internal class Slot212GameStateMachine<TResponse> : FeatureRespinStateMachine<TResponse> where TResponse : SpinResponse
    {
        private IdleToBeginRespins<TResponse> _idleToBeginRespins;

        private IdleToBonus<TResponse> _idleToBonus;

        public StopToScatter<TResponse> StopToFreeSpinScatter { get; private set; }

        public Slot212GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
            : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            // The base transitions are added first, so Idle and Stop already carry them before
            // these are appended.
            base.CreateTransitions();

            _idleToBeginRespins = new IdleToBeginRespins<TResponse>(BeginRespins, ResponseHolder);
            Idle.AddTransition(_idleToBeginRespins);

            _idleToBonus = new IdleToBonus<TResponse>(Bonus, ResponseHolder);
            Idle.AddTransition(_idleToBonus);

            // Public so other code can reach this transition, but it stays null until
            // CreateTransitions has run.
            StopToFreeSpinScatter = new StopToScatter<TResponse>(Scatter, ResponseHolder);
            Stop.AddTransition(StopToFreeSpinScatter);
        }
    }
}
