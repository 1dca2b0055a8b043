using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    /// <summary>
    /// A game state machine made of behaviors, as the machines' parts take it: its states and
    /// transitions found by name, and the spin driven from outside.
    /// </summary>
    public interface IGameStateMachine
    {
        bool HasState(string state);

        T GetState<T>(string id) where T : BaseState;

        T GetTransition<T>(string from, string to) where T : AbstractTransition;

        ITransition GetTransition(TransitionIndex index);

        void DoSpin();

        void DoStop();

        void Resume();

        AbstractState GetActiveState();

        bool ActiveStateIs(string state);
    }

    /// <summary>
    /// The game state machine typed to its spin response: started from a response, its response
    /// states found by name.
    /// </summary>
    public interface IGameStateMachine<TResponse> : IGameStateMachine where TResponse : SpinResponse
    {
        void DoStart(TResponse response);

        IState<TResponse> GetResponseState(string id);
    }
}
