/*
 * Guards the route from the engine switch to idle: it fires only on a response with no bonus, no
 * scatter and no free spins left, whose previous response is absent or had none, once the zone
 * manager stands in the regular zone.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>The engines switched to the regular zone on an answer that neither has nor ended free spins: idle.</summary>
    internal class Slot118SwitchEngineToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118SwitchEngineToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Slot118GameZoneManager gameZoneManager)
            : base(targetState, responseHolder)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // A previous response with free spins fails here and matches the end-of-free-spins
            // route instead; a null previous response counts as having none.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0
                && (PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0) && _gameZoneManager.Zone == Slot118GameZoneManager.RegularZone;
        }
    }
}
