/*
 * Declares the contracts for a state machine's transitions. A holder stores and finds transitions
 * by source and target state names or by a TransitionIndex. A fluent builder's methods return
 * either the builder itself or a builder for one transition, so calls chain. Transition factories
 * receive a BaseState, and the behaviour enum names kinds of machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero.Fsm;
using Evtero.Utils;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public interface IStateMachineTransitionHolder
    {
        IEnumerable<ITransition> Transitions { get; }
        void AddTransition<T>(string from, string to, T transition) where T : AbstractTransition;

        void RemoveTransition(TransitionIndex transitionIndex);
        /// <summary>
        /// Fetches by the same from and to names that AddTransition took, typed as the requested
        /// AbstractTransition subtype.
        /// </summary>
        T GetTransition<T>(string from, string to) where T : AbstractTransition;

        ITransition GetTransition(TransitionIndex index);
    }

    public interface IStateMachineTransitionsBuilder
    {
        IStateMachineTransitionsBuilder MakeTransitionTo<T>(string targetState, Func<BaseState, T> transitionFactory)
            where T : AbstractTransition;

        /// <summary>
        /// Unlike MakeTransitionTo, which returns this builder to keep chaining, this returns a
        /// builder for the single transition it makes.
        /// </summary>
        IStateMachineTransitionBuilder<T> BuildTransitionTo<T>(string targetState, Func<BaseState, T> transitionFactory)
            where T : AbstractTransition;

        IStateMachineTransitionsBuilder RemoveTransitionTo<T>(string targetState) where T : AbstractTransition;

        IStateMachineTransitionsBuilder RefreshTransitionTo<T>(string targetState) where T : AbstractTransition;

        IStateMachineTransitionBuilder<T> OnTransition<T>(string targetState) where T : AbstractTransition;

        /// <summary>
        /// Goes on with the transitions out of another state, so one chain can configure several sources.
        /// </summary>
        IStateMachineTransitionsBuilder From(string name);
    }

    /// <summary>
    /// Members take implicit int values in declaration order, so inserting or reordering one
    /// changes the numbers of all later members.
    /// </summary>
    public enum StateMachineBehavior
    {
        Regular,
        BonusGame,
        FeatureReSpins,
        FeatureFreeSpins,
        ReSpins,
        ReSpinsFix,
        ExtraWin,
        Jackpot,
        ReSpinsExtraWin,
        ReSpinsFreeSpinEndOverlap,
        ReSpinsJackpot,
        WalkingIcons,
        BigIcons,
        Frenzy,
        FrenzyCollect,
        BuyBonus,
        MiniGame,
        Custom,

        // The kinds the machines' own behaviours name (each a behaviour of its own, or one that another requires).
        Slot,
        Sound,
        Game,
        Base,
        SlotBase,
        CommonSlotBehavior,
        Respin,
        ReSpinDecorator,
        FreeSpin,
        FreeSpins,
        Bonus,
        BonusGame2,
        Winlines,
        LineGame,
        Turbo,
        ToBeContinued,
        MajorGamble,
        GeneralFsm,
        JackpotFsm,
        HoldNWinFsm,
        Slot409,
        Slot424,
        Slot451,
        Slot455SlotBehavior
    }
}
