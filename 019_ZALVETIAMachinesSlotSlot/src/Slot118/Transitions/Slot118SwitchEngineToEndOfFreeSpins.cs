using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>The engines switched back to the regular zone on the answer that ended the free spins (none left, the previous answer had some).</summary>
    internal class Slot118SwitchEngineToEndOfFreeSpins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118SwitchEngineToEndOfFreeSpins(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Slot118GameZoneManager gameZoneManager)
            : base(targetState, responseHolder)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0
                && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0 && _gameZoneManager.Zone == Slot118GameZoneManager.RegularZone;
        }
    }
}
