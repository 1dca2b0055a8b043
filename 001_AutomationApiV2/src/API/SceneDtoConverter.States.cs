using System.Collections.Generic;
using Evtero.Fsm;

namespace AutomationApi.V2.API
{
    partial class SceneDtoConverter
    {
        /// <summary>
        /// Ids of the active states, each followed by the active states inside it; none for a node
        /// without a state machine.
        /// </summary>
        static IEnumerable<string> CollectStates(BaseState stateMachine)
        {
            if (stateMachine == null)
                yield break;

            foreach (var state in stateMachine.GetActiveStates())
            {
                yield return state.Id;

                if (state is BaseState inner)
                {
                    foreach (var id in CollectStates(inner))
                        yield return id;
                }
            }
        }
    }
}
