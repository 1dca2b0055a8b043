/*
 * A generic response provider that reads Current and Previous from the MakeRequest state of the
 * state machine it is given. It reads them on every access. The constructor does not check the
 * machine for null, so a null machine only fails on the first read.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.ReelNetAPI
{
    public class GameStateMachineResponseProvider<TResponse> : IResponseProvider<TResponse> where TResponse : SpinResponse
    {
        private readonly GameStateMachine<TResponse> _gameStateMachine;

        public GameStateMachineResponseProvider(GameStateMachine<TResponse> gameStateMachine)
        {
            _gameStateMachine = gameStateMachine;
        }

        public TResponse Current => _gameStateMachine.MakeRequest.CurrentResponse;
        public TResponse Previous => _gameStateMachine.MakeRequest.PreviousResponse;
    }
}
