/*
 * Exposes a GenericGameStateMachine through IRespinsStateMachine. Every member forwards unchanged
 * to the wrapped machine, and the adapter keeps no state of its own. Its one addition reads the
 * EndOfRespins-to-Idle transition, which ReSpinGameStateMachineBehavior adds.
 */
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine
{
    /// <summary>
    /// The machine's generic game state machine as a re-spins state machine: every call goes to it, and the
    /// re-spins' transitions are the ones its re-spins behaviour made.
    /// </summary>
    public class RespinsGenericGameStateMachineAdapter<TResponse> : IRespinsStateMachine<TResponse> where TResponse : SpinResponse
    {
        private readonly GenericGameStateMachine<TResponse> _stateMachine;

        public RespinsGenericGameStateMachineAdapter(GenericGameStateMachine<TResponse> stateMachine)
        {
            _stateMachine = stateMachine;
        }

        /// <summary>
        /// Looked up on every read rather than stored, so it reflects the transitions the machine
        /// holds at that moment.
        /// </summary>
        public EndRespinsToIdle<TResponse> EndRespinsToIdle => _stateMachine.GetTransition<EndRespinsToIdle<TResponse>>("EndOfRespins", "Idle");

        public bool HasState(string state) => _stateMachine.HasState(state);

        public T GetState<T>(string id) where T : BaseState => _stateMachine.GetState<T>(id);

        public T GetTransition<T>(string from, string to) where T : AbstractTransition => _stateMachine.GetTransition<T>(from, to);

        public ITransition GetTransition(TransitionIndex index) => _stateMachine.GetTransition(index);

        public IState<TResponse> GetResponseState(string id) => _stateMachine.GetResponseState(id);

        /// <summary>
        /// The spin, stop, start and resume calls drive the wrapped machine directly, so they act
        /// on the same state as calls made on the machine itself.
        /// </summary>
        public void DoSpin() => _stateMachine.DoSpin();

        public void DoStop() => _stateMachine.DoStop();

        public void DoStart(TResponse response) => _stateMachine.DoStart(response);

        public void Resume() => _stateMachine.Resume();

        /// <summary>
        /// Reads the live active state of the wrapped machine, so the answer always matches it.
        /// </summary>
        public AbstractState GetActiveState() => _stateMachine.GetActiveState();

        public bool ActiveStateIs(string state) => _stateMachine.ActiveStateIs(state);
    }
}
