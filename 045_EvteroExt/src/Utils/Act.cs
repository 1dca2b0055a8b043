/*
 * Builds interval actions for action sequences. Text, state and Code helpers wrap a delegate in a
 * FuncIntervalAction, and Wait yields an EmptyIntervalAction of a given length. ChangeStateAndWait
 * combines a state change with a wait, using SequenceInterval per object and ParallelInterval
 * across objects, and Move helpers delegate to ActionHelpers. Delegates capture their arguments,
 * so text and state changes happen when the action runs, and collections are enumerated at that
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Exceptions;
using Evtero.Scene.V2;
using Evtero.Utils;

namespace Evtero.Ext.Utils
{
    /// <summary>
    /// Provide helpers for building actions (commands) hierarchies.
    /// </summary>
    public static class Act
    {
        /// <summary>
        /// The text is set on every text component that TextHelpers finds under the scene object.
        /// </summary>
        public static AbstractIntervalAction Text(SceneObject so, string value)
        {            
            return new FuncIntervalAction(
                    () => TextHelpers.ChangeText(so, value), true);
        }

        public static AbstractIntervalAction Text(SceneObject so, int value)
        {
            return new FuncIntervalAction(
                    () => TextHelpers.ChangeText(so, value), true);
        }

        public static AbstractIntervalAction Text(SceneObject so, long value)
        {
            return new FuncIntervalAction(
                    () => TextHelpers.ChangeText(so, value), true);
        }

        public static AbstractIntervalAction Text(SceneObject so, double value)
        {
            return new FuncIntervalAction(
                    () => TextHelpers.ChangeText(so, value), true);
        }

        /// <summary>
        /// The template is formatted when the action runs, for example "x{0}" with 5 gives "x5",
        /// with no comma grouping, unlike the int overload.
        /// </summary>
        public static AbstractIntervalAction Text(SceneObject so, string template, int value)
        {
            return new FuncIntervalAction(
                    () => TextHelpers.ChangeText(so, string.Format(template, value)), true);
        }

        /// <summary>
        /// Objects and values are paired by position, and the excess of the longer collection is
        /// ignored.
        /// </summary>
        public static AbstractIntervalAction Text(IEnumerable<SceneObject> sceneObjects, IEnumerable<long> values)
        {
            return new FuncIntervalAction(
                () => TextHelpers.ChangeText(sceneObjects, values), true);
        }

        /// <summary>
        /// A missing stateName throws StateNotFoundException only when the action runs. With
        /// fromState set, the change is skipped unless that state is active.
        /// </summary>
        public static AbstractIntervalAction ChangeState(SceneObject so, string stateName, string fromState = null)
        {
            return new FuncIntervalAction(
                    () => StateHelpers.ToState(so, stateName, fromState), true);
        }

        public static AbstractIntervalAction ChangeState(IEnumerable<SceneObject> so, string stateName, string fromState = null)
        {
            return new FuncIntervalAction(
                    () => StateHelpers.ToState(so, stateName, fromState), true);
        }

        /// <summary>
        /// Objects and state names are paired by position, up to the shorter collection.
        /// </summary>
        public static AbstractIntervalAction ChangeState(IEnumerable<SceneObject> so, IEnumerable<string> stateName, string fromState = null)
        {
            return new FuncIntervalAction(
                    () => StateHelpers.ToState(so, stateName, fromState), true);
        }

        public static AbstractIntervalAction Code(Action action)
        {
            return new FuncIntervalAction(action, true);
        }

        public static AbstractIntervalAction Wait(int howLongToWait)
        {
            return new EmptyIntervalAction(howLongToWait);
        }

        public static AbstractIntervalAction ChangeStateAndWait(SceneObject so, string stateName)
        {
            AbstractIntervalAction changeState = ChangeState(so, stateName);

            // The state duration is read when the action is built, so the wait lasts as long as
            // the state's duration at that moment.
            int delay = so.FindStateDuration(stateName);

            AbstractIntervalAction wait = Wait(delay);

            return new SequenceInterval(changeState, wait);
        }

        /// <summary>
        /// Unlike the single-object overload, each pair uses the object's own state-machine action
        /// rather than a change followed by a fixed wait.
        /// </summary>
        public static AbstractIntervalAction ChangeStateAndWait(IEnumerable<SceneObject> sceneObjects, IEnumerable<string> eventIds)
        {
            var eventIdsEnumerator = eventIds.GetEnumerator();
            var sceneObjectsEnumerator = sceneObjects.GetEnumerator();
            var changestateActions = new List<AbstractIntervalAction>();
            // Stops as soon as either collection runs out.
            while (sceneObjectsEnumerator.MoveNext() && eventIdsEnumerator.MoveNext())
            {
                changestateActions.Add(sceneObjectsEnumerator.Current.GetStateMachineAction(eventIdsEnumerator.Current));
            }
            return new ParallelInterval(changestateActions);
        }

        /// <summary>
        /// Each object gets its own change-then-wait sequence, and the sequences are combined in
        /// parallel.
        /// </summary>
        public static AbstractIntervalAction ChangeStateAndWait(IEnumerable<SceneObject> sceneObjects, string eventId)
        {
            var changestateActions = new List<AbstractIntervalAction>();
            foreach (var sceneObject in sceneObjects)
            {
                changestateActions.Add(ChangeStateAndWait(sceneObject, eventId));
            }
            return new ParallelInterval(changestateActions);
        }

        public static AbstractIntervalAction Move(SceneObject sceneObject, SceneObject to, int duration, SceneObject from = null)
        {
            return ActionHelpers.GetMoveAction(sceneObject, to, duration, from);
        }

        public static AbstractIntervalAction Move(SceneObject sceneObject, AbstractNode to, int duration, SceneObject from = null)
        {
            return ActionHelpers.GetMoveAction(sceneObject, to, duration, from);
        }

        public static AbstractIntervalAction Move(SceneObject sceneObject, SceneObject to)
        {
            return ActionHelpers.GetMoveAction(sceneObject, to);
        }

        public static AbstractIntervalAction MoveConstSpeed(SceneObject sceneObject, SceneObject to, float speed, SceneObject from = null)
        {
            return ActionHelpers.GetMoveConstantSpeedAction(sceneObject, to, speed, from);
        }
    }
}
