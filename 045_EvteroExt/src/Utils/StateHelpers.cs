using System;
using System.Threading.Tasks;
using Evtero.Events;
using Evtero.Scene.V2;
using Evtero.Fsm;
using Evtero.Ext.Exceptions;
using System.Linq;
using System.Collections.Generic;

namespace Evtero.Ext.Utils
{
    /// <summary>
    /// Provides util methods for handling SceneObject Finite State Machines.
    /// </summary>
    public static class StateHelpers
    {
        /// <summary>
        /// Send event to SceneObject FSM, that indendet to force transition between states. 
        /// Optional parametr fromStateId intended to ignore switching state, if current SceneObject state is not equal to fromStateId.
        /// </summary>
        public static void ToState(this SceneObject sceneObject, string eventId, string fromStateId = null)
        {

            // The event id also has to be the id of a state; an unknown id throws before any event
            // is sent.
            if (sceneObject.StateMachine.FindStateById(eventId) == null)
            {
                throw new StateNotFoundException($"Can not find state with id \"{eventId}\"");
            }

            if (fromStateId != null)
            {
                var prevState = sceneObject.StateMachine.FindStateById<BaseState>(fromStateId);
                // A null prevState, for an unknown fromStateId, is not in the active set, so the
                // change is skipped without any error.
                bool isPrevStateNotActive = !sceneObject.StateMachine.GetActiveStates().Contains(prevState);
                if (isPrevStateNotActive)
                {
                    return;
                }
            }
            sceneObject.StateMachine.SendEvent(new ParamEvent<string>(eventId));
        }

        public static void ToState(this IEnumerable<SceneObject> sceneObjects, string eventId, string fromStateId = null)
        {
            foreach (var sceneObject in sceneObjects)
            {
                sceneObject.ToState(eventId, fromStateId);
            }
        }

        public static void ToState(this IEnumerable<SceneObject> sceneObjects, IEnumerable<string> eventIds, string fromStateId = null)
        {
            // Count and ElementAt walk each sequence again and again, so lazy sequences are
            // enumerated many times; pairs stop at the shorter one.
            var length = Math.Min(sceneObjects.Count(), eventIds.Count());
            for (int i = 0; i < length; i++)
            {
                sceneObjects.ElementAt(i).ToState(eventIds.ElementAt(i), fromStateId);
            }
        }

        /// <summary>
        /// Send first event to SceneObject FSM, that indendet to force transition between states.
        /// This method is indended only for source transition states.
        /// SceneObject FSM also send second event to source state, that indended to transit this state to target state.
        /// </summary>
        public static void ToTransitionState(this SceneObject sceneObject, string eventId)
        {         
            // Sends no state check and does no fromState filtering, unlike ToState.
            sceneObject.StateMachine.SendEvent(new ParamEvent<string>(eventId));
        }

        /// <summary>
        /// Send event asynchronously to SceneObject FSM, that indendet to force transition between states. 
        /// Optional parametr fromStateId intended to ignore switching state, if current SceneObject state is not equal to fromStateId.
        /// <returns>Return System.Threading.Tasks.Task for asynchronous processing.</returns>
        /// </summary>
        public static Task ToStateAsync(this SceneObject sceneObject, string eventId, string fromStateId = null)
        {
            var taskSource = new TaskCompletionSource<Unit>();
            return sceneObject.ToStateAsync(eventId, taskSource, fromStateId);
        }

        /// <summary>
        /// The task completes once the target state's enter action signals Done, or at once if
        /// there is no such action.
        /// </summary>
        public static Task ToStateAsync(this SceneObject sceneObject, string eventId,
            TaskCompletionSource<Unit> taskSource, string fromStateId = null)
        {
            if (fromStateId != null)
            {
                var prevState = sceneObject.StateMachine.FindStateById(fromStateId);
                bool isPrevStateNotActive = !sceneObject.StateMachine.GetActiveStates().Contains(prevState);
                if (isPrevStateNotActive)
                {
                    // When the guard state is not active, the task completes at once and no event
                    // is sent.
                    taskSource.SetResult(Unit.Nothing);
                    return taskSource.Task;
                }
            }

            var state = sceneObject.StateMachine.FindStateById(eventId);
            if (state != null)
            {
                var onEnterAction = state.EnterAction;
                if (onEnterAction != null)
                {
                    Action lambda = null;
                    // The handler unsubscribes itself, so a later re-entry cannot call SetResult a
                    // second time on the same task source.
                    lambda = () =>
                    {
                        onEnterAction.Done -= lambda;
                        taskSource.SetResult(Unit.Nothing);
                    };
                    // The handler is attached before the event is sent, so an enter action that
                    // ends at once is still caught.
                    onEnterAction.Done += lambda;
                }
            }

            // ToState throws for an unknown state id before this point, so the check below for a
            // null state only matters when ToState fails.
            ToState(sceneObject, eventId, fromStateId);

            // With no enter action there is nothing to wait for, so the task completes at once.
            if (state == null || state.EnterAction == null)
            {
                taskSource.SetResult(Unit.Nothing);
            }

            return taskSource.Task;
        }

        /// <summary>
        /// Send event asynchronously to collection of SceneObjects FSM, that indendet to force transition between states. 
        /// <returns>Return System.Threading.Tasks.Task for asynchronous processing.</returns>
        /// </summary>
        public static async Task ToStateAsync(this IEnumerable<SceneObject> sceneObjects, string eventId, string fromStateId = null)
        {
            // ToArray starts every transition at once; the task ends when all of them have
            // finished.
            await Task.WhenAll(sceneObjects.Select(item => item.ToStateAsync(eventId, fromStateId)).ToArray());
        }

        /// <summary>
        /// Send event asynchronously to collection of SceneObjects FSM, that indendet to force transition between states. 
        /// Each SceneObject in sceneObject collection correspond to an event in eventIds collection. 
        /// <returns>Return System.Threading.Tasks.Task for asynchronous processing.</returns>
        /// </summary>
        public static async Task ToStateAsync(this IEnumerable<SceneObject> sceneObjects, IEnumerable<string> eventIds, string fromStateId = null)
        {
            // Pairs by position up to the shorter collection, like the ToState overload above.
            var length = Math.Min(sceneObjects.Count(), eventIds.Count());
            var tasks = new List<Task>(length);
            for (int i = 0; i < length; i++)
            {
                tasks.Add(sceneObjects.ElementAt(i).ToStateAsync(eventIds.ElementAt(i), fromStateId));               
            }
            await Task.WhenAll(tasks);
        }
    }
}
