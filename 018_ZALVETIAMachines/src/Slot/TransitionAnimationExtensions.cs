using System;
using Evtero.Actions.Interval;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>Gives a state machine's transition an animation built each time the transition runs.</summary>
    public static class TransitionAnimationExtensions
    {
        public static void SetLazyAnimation<TTransition>(this TTransition transition, Func<AbstractIntervalAction> factory)
            where TTransition : AbstractTransition
        {
            transition.Action = new GCFriendlyLazyAction(factory);
        }

        /// <summary>The animation is built from the response the transition holds when it runs.</summary>
        public static void SetLazyAnimation<TTransition>(this TTransition transition, Func<SpinResponse, AbstractIntervalAction> factory)
            where TTransition : AbstractTransition, IResponseTransition<SpinResponse>
        {
            transition.Action = new GCFriendlyLazyAction(() => factory(transition.CurrentResponse));
        }

        /// <summary>The animation is built from the transition's current and previous responses when it runs.</summary>
        public static void SetLazyAnimation<TTransition>(this TTransition transition,
            Func<SpinResponse, SpinResponse, AbstractIntervalAction> factory)
            where TTransition : AbstractTransition, IResponseTransition<SpinResponse>
        {
            transition.Action = new GCFriendlyLazyAction(() => factory(transition.CurrentResponse, transition.PreviousResponse));
        }
    }
}
