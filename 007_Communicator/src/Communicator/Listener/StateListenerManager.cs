/*
 * Records state-machine activity for selected controls so it can be read back later.
 * StartListening attaches one StateMachineListener per control, keyed in a ConditionalWeakTable so
 * the entry does not keep the control alive. That listener subscribes a StateListener to the
 * machine and to every nested state, plus the machine's EventPosted event, all appending to one
 * Changes list. GetChangesIn returns a copy and clears the list, so each change is reported once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Communicator.Core;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V3;

namespace Communicator.Listener
{
    public static class StateListenerManager
    {
        public static ConditionalWeakTable<ControlNode, StateMachineListener> StateChanges =
            new ConditionalWeakTable<ControlNode, StateMachineListener>();

        public static void StartListening(AbstractNode so)
        {
            // Controls without a state machine are skipped, and an existing entry is kept, so
            // selecting the same control again adds no duplicate subscriptions.
            if (so is ControlNode control && control?.StateMachine != null && !StateChanges.TryGetValue(control, out _))
            {
                StateChanges.Add(control, new StateMachineListener(control));
            }
        }

        public static SceneObjectStateChange[] GetChangesIn(AbstractNode so)
        {
            if (so is ControlNode control && StateChanges.TryGetValue(control, out var listener))
            {
                var changes = listener.Changes.ToArray();
                listener.Changes.Clear();
                return changes;
            }

            // Objects that are unknown or were never selected give an empty array, not null.
            return new SceneObjectStateChange[0];
        }

        public class StateMachineListener : IDisposable
        {
            private readonly BaseState _sm;
            public readonly List<SceneObjectStateChange> Changes = new List<SceneObjectStateChange>();
            private readonly List<StateListener> _listeners = new List<StateListener>();

            public StateMachineListener(ControlNode so)
            {
                _sm = so.StateMachine;
                _sm.EventPosted += OnEventPosted;

                SubscribeSelfAndChildren(_sm);
            }

            /// <summary>
            /// Depth-first from the machine itself; the child states are walked only here, at
            /// construction.
            /// </summary>
            private void SubscribeSelfAndChildren(AbstractState sm)
            {
                _listeners.Add(new StateListener(sm, Changes));
                foreach (var child in sm.Children)
                {
                    SubscribeSelfAndChildren(child);
                }
            }

            private void OnEventPosted(Event @event)
            {
                // Posted events are logged under the top-level machine's id.
                Changes.Add(new SceneObjectStateChange { Text = $"[{_sm.Id}] Post '{@event}'" });
            }

            /// <summary>
            /// Unsubscribes the machine and every nested state listener, then drops them.
            /// </summary>
            public void Dispose()
            {
                _sm.EventPosted -= OnEventPosted;
                foreach (var eachListener in _listeners)
                {
                    eachListener.Dispose();
                }
                _listeners.Clear();
            }
        }
    }
}
