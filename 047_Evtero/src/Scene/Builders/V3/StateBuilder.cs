/*
 * Builds states in the order of stateIndices, each by the builder at its StateType. Composite
 * states are created with their child count, and each child, found as a backward offset from the
 * current position, gets the new composite as its ParentState, so children must be built before
 * their parents in the list.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Fsm;
using Evtero.Resource.Scene.V3;
using Evtero.Utils;

namespace Evtero.Scene.Builders.V3
{
    public class StateArray
    {
        public AbstractState[] States;
        public int CurrentIndex;
    }

    public static class StateBuilder
    {
        private static Func<StateResource, StateArray, AbstractState>[] CreateStateBuildFunctions()
        {
            // Position is the StateType: 0 exclusive, 1 parallel, 2 final.
            return new Func<StateResource, StateArray, AbstractState>[]
            {
                BuildExclusiveState,
                BuildParallelState,
                BuildFinalState
            };
        }

        private static readonly Func<StateResource, StateArray, AbstractState>[] StateBuildFunctions = CreateStateBuildFunctions();

        private static AbstractState BuildExclusiveState(StateResource resource, StateArray array)
        {
            var compositeState = new ExclusiveState(resource.Children.Length) {Id = resource.Id};
            var children = resource.Children;

            for (int i = 0; i < children.Length; i++)
            {
                // Example: CurrentIndex 4 with children [1, 3] sets the parent of states 3 and 1;
                // the link is written only on the child side here.
                array.States[array.CurrentIndex - children[i]].ParentState = compositeState;
            }

            return compositeState;
        }

        private static AbstractState BuildParallelState(StateResource resource, StateArray array)
        {
            var compositeState = new ParallelState(resource.Children.Length) { Id = resource.Id };
            var children = resource.Children;

            for (int i = 0; i < children.Length; i++)
            {
                array.States[array.CurrentIndex - children[i]].ParentState = compositeState;
            }

            return compositeState;
        }

        private static AbstractState BuildFinalState(StateResource resource, StateArray array)
        {
            // Children of a final state resource are ignored and the constructor gets null.
            return new FinalState(null) {Id = resource.Id};
        }

        public static StateBuilderResult BuildStates(UnsafeArray<int> stateIndices, StateResource[] stateResources)
        {
            var result = new StateBuilderResult();
            // Null or empty resources leave States unset.
            if (stateResources != null && stateResources.Length != 0)
            {
                var stateArray = new StateArray()
                {
                    States = new AbstractState[stateIndices.Length]
                };

                for (int i = 0; i < stateIndices.Length; i++)
                {
                    StateResource currentResource = stateResources[stateIndices[i]];
                    // Set before invoking so composite builders resolve offsets against this
                    // position.
                    stateArray.CurrentIndex = i;
                    stateArray.States[i] =
                        StateBuildFunctions[currentResource.StateType].Invoke(currentResource, stateArray);
                }

                result.States = stateArray.States;
            }

            return result;
        }
    }
}
