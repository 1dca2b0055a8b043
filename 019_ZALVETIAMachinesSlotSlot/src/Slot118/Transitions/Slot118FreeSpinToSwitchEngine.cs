using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>An answer handed to the free spins (a bonus's, with free spins left) in another zone than the one played: the engines are switched before the next free spin is asked (the answer is posted again).</summary>
    internal class Slot118FreeSpinToSwitchEngine<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118FreeSpinToSwitchEngine(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Slot118GameZoneManager gameZoneManager)
            : base(targetState, responseHolder)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus && _gameZoneManager.IsSwitchNeeded(re.Response);
        }
    }
}
