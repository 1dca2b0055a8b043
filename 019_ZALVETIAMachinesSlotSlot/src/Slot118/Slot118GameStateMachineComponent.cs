/*
 * Creates the Slot118 game state machine and keeps the zone manager's response current.
 * CreateGameStateMachine builds the machine with this component as its spin requestor, initializes
 * it and publishes it on the game environment. DoRequest stores each non-null response in the zone
 * manager, which the machine's transitions share.
 */
using System.Threading.Tasks;

using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    class Slot118GameStateMachineComponent : MultiEngineGameStateMachineComponent
    {
        protected readonly Slot118GameZoneManager _gameZoneManager;

        public Slot118GameStateMachineComponent(Slot118GameZoneManager gameZoneManager)
            : base(-1)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new Slot118GameStateMachine<SpinResponse>(_framePulse, this, _gameZoneManager);
            _gameStateMachine.Initialize();

            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }

        public override async Task<SpinResponse> DoRequest()
        {
            var response = await base.DoRequest();

            // A null response leaves the zone manager's previous response in place.
            if (response != null)
                _gameZoneManager.Response = response;

            return response;
        }
    }
}
