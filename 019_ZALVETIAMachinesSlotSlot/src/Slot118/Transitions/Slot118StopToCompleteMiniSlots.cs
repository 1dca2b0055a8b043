using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>The free spins' last stopped answer (no scatter, bonus or free spins left) while the free spins' zone is played: the mini slots complete before the engines are switched (the answer is posted again).</summary>
    internal class Slot118StopToCompleteMiniSlots<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118StopToCompleteMiniSlots(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Slot118GameZoneManager gameZoneManager)
            : base(targetState, responseHolder)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && _gameZoneManager.IsSwitchNeeded(re.Response);
        }
    }
}
