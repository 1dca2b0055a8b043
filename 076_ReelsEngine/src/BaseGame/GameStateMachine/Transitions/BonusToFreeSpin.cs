using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;


namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
    /// <summary>
    /// Defines a transition from a state called 'Bonus' to a state called 'FreeSpin'.
    /// This transition is activated when the response to the Spin Request indicates no scatter
    /// but does include freespin datas. 
    /// </summary>
    public class BonusToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
	    public BonusToFreeSpin(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override void RepostEvent()
        {
            SourceState.Root.SendEvent(new SpinEvent ());
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return
                !re.Response.IsScatter &&
                re.Response.FreeSpins.Count > 0 &&
                !re.Response.FreeSpins.IsBegin;
        }
    }
}
