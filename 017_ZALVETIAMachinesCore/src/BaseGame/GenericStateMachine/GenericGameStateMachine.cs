/*
 * Builds a game state machine from a set of behavior objects. It first checks that no non-Custom
 * behavior type appears twice. It then applies the Regular behavior, and applies the rest in
 * passes ordered by the types each one requires. Each behavior adds states and transitions to the
 * shared state and transition holders. Once every behavior has run, the state "InitGame" is looked
 * up and made the initial state, so some behavior must have registered it. Later lookups of states
 * and transitions go to the two holders, and disposing stops the underlying state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class GenericGameStateMachine<TResponse> : GameStateMachineBase<TResponse>, IGameStateMachine<TResponse>
        where TResponse : SpinResponse
    {
        private readonly IStateMachineStateHolder _stateHolder;
        private readonly IStateMachineTransitionHolder _transitionHolder;

        public GenericGameStateMachine(
            IFramePulse pulse,
            ResponseHolder<TResponse> responseHolder,
            IStateMachineStateHolder stateHolder,
            IStateMachineTransitionHolder transitionHolder,
            IEnumerable<IStateMachineBehavior> behaviors) : base(pulse, responseHolder)
        {
            _stateHolder = stateHolder;
            _transitionHolder = transitionHolder;
            Initialize(behaviors);

            // This runs after Initialize because the state exists only once a behavior has added
            // it. GetState throws InvalidOperationException if none did.
            Stm.InitialState = _stateHolder.GetState("InitGame");
        }

        private void Initialize(IEnumerable<IStateMachineBehavior> behaviors)
        {
            // Copied into a list so it can be enumerated several times and shrunk as behaviors are
            // applied.
            var behaviorList = behaviors.ToList();
            VerifyBehaviors(behaviorList);

            var appliedBehaviorList = new List<StateMachineBehavior>();

            // First throws InvalidOperationException when no Regular behavior is supplied. Regular
            // is applied first no matter what it declares as required.
            var regularBehavior = behaviorList.First(i => i.BehaviorType == StateMachineBehavior.Regular);
            ApplyBehavior(regularBehavior);
            behaviorList.Remove(regularBehavior);
            appliedBehaviorList.Add(regularBehavior.BehaviorType);

            // Each pass applies every behavior whose required types are already applied, so
            // requirements come before dependents in dependency order. A behavior that requires a
            // type no behavior left to apply has is applied after the others (once no pass finds a
            // behavior whose requirements are all applied) instead of being waited for.
            while (behaviorList.Count > 0)
            {
                // ready is built before the pass starts, so a behavior unlocked during this pass
                // waits for the next one. For example, if ExtraWin required only Regular and
                // Jackpot required Regular and ExtraWin, pass one would apply ExtraWin and pass
                // two would apply Jackpot.
                var ready = behaviorList.Where(x => x.RequiredBehavior.All(y => appliedBehaviorList.Contains(y))).ToList();
                if (ready.Count == 0)
                {
                    ready = behaviorList.Where(x => x.RequiredBehavior.All(y => appliedBehaviorList.Contains(y)
                        || behaviorList.All(b => b.BehaviorType != y))).ToList();
                }

                foreach (var behavior in ready)
                {
                    ApplyBehavior(behavior);
                    appliedBehaviorList.Add(behavior.BehaviorType);
                    behaviorList.Remove(behavior);
                }
            }
        }

        public bool HasState(string state) => _stateHolder.HasState(state);

        /// <summary>
        /// The cast throws InvalidCastException when the stored state is not a T.
        /// </summary>
        public T GetState<T>(string id) where T : BaseState => (T)_stateHolder.GetState(id);

        public T GetTransition<T>(string from, string to) where T : AbstractTransition => _transitionHolder.GetTransition<T>(from, to);

        public ITransition GetTransition(TransitionIndex index) => _transitionHolder.GetTransition(index);

        public IState<TResponse> GetResponseState(string id) => (IState<TResponse>)_stateHolder.GetState(id);

        private void VerifyBehaviors(IEnumerable<IStateMachineBehavior> behaviors)
        {
            // Custom is excluded, so any number of Custom behaviors may be supplied, while each
            // other type may appear at most once.
            var behaviorTypesListWithDuplicates = behaviors
                .Where(b => b.BehaviorType != StateMachineBehavior.Custom)
                .Select(b => b.BehaviorType)
                .ToList();

            var behaviorNotInheritedTypesList = behaviorTypesListWithDuplicates.Distinct().ToList();

            if (behaviorTypesListWithDuplicates.Count != behaviorNotInheritedTypesList.Count)
            {
                throw new InvalidOperationException(
                    $"Duplicate non-Custom {nameof(StateMachineBehavior)} types found. Types: \n{string.Concat(behaviorTypesListWithDuplicates.Select(b => b + "\n"))}");
            }
        }

        private void ApplyBehavior(IStateMachineBehavior behavior)
        {
            behavior.Apply(Stm, _stateHolder, _transitionHolder);
        }

        public void Dispose()
        {
            Stm.Stop();
        }
    }
}
