/*
 * Drives a slot game's flow through one exclusive state machine that runs on a frame pulse and
 * shares a ResponseHolder with its transitions. Callers post spin and stop events, or start the
 * machine with a spin response; the response is stored in the holder before the machine starts and
 * is then posted as an event, so transitions can test it. Resume restarts from the stored response
 * and does nothing when none is stored. Only the first active state is reported.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine;

using Evtero;
using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

public abstract class GameStateMachineBase<TResponse> : AbstractGameStateMachine where TResponse : SpinResponse
{
    protected readonly ExclusiveState Stm;
    protected readonly ResponseHolder<TResponse> ResponseHolder;

    protected GameStateMachineBase(IFramePulse pulse, ResponseHolder<TResponse> responseHolder)
    {
        ResponseHolder = responseHolder;
        Stm = new ExclusiveState(0)
        {
            FramePulse = pulse,
        };
    }

    public void DoSpin()
    {
        PostEvent(new SpinEvent());
    }

    public void DoStop()
    {
        PostEvent(new StopEvent());
    }

    /// <summary>
    /// Order matters: the response is stored and the machine started before the event is posted, so
    /// transitions reading the holder see this response.
    /// </summary>
    public void DoStart(TResponse response)
    {
        ResponseHolder.SetResponse(response);
        Stm.Start();

        PostEvent(new ResponseEvent<TResponse>(response));
    }

    public void Resume()
    {
        if (ResponseHolder.CurrentResponse != null)
        {
            DoStart(ResponseHolder.CurrentResponse);
        }
    }

    /// <summary>
    /// Reads the active-state list twice and returns its first entry, or null when no state is
    /// active.
    /// </summary>
    public AbstractState? GetActiveState()
    {
        if (Stm.GetActiveStates().Count > 0)
        {
            return Stm.GetActiveStates()[0];
        }

        return null;
    }

    public bool ActiveStateIs(string state)
    {
        var activeStates = Stm.GetActiveStates();
        // Returns false when no state is active, so the first entry is never read from an empty
        // list.
        return activeStates.Count > 0 && activeStates[0].Id == state;
    }

    protected void PostEvent(Event e)
    {
        Stm.SendEvent(e);
    }
}
