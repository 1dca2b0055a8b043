using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>A recovered free spins' answer (free spins left) while the free spins' zone is not played: the engines are switched before the next free spin is asked (the answer is posted again).</summary>
    internal class Slot118FreeSpinRecoveryToSwitchEngine<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118FreeSpinRecoveryToSwitchEngine(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Slot118GameZoneManager gameZoneManager)
            : base(targetState, responseHolder)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.FreeSpins.Count > 0 && _gameZoneManager.IsSwitchNeeded(re.Response);
        }
    }
}
