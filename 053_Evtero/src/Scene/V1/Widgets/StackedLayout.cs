/*
 * Maps integer states to children of an owner scene object and, among the mapped children, keeps
 * only the current state's child visible. Each switch is reported through CurrentComponentChanged
 * along with that state's action id. Registrations are kept as id pairs and resolved at once when
 * the child exists, or later through the owner's ComponentAdded event. Until the owner is
 * initialized, mapped children are just hidden and the state is only recorded.
 */
using Evtero.Components;
using Evtero.Scene.V2;
using System;
using System.Collections.Generic;

namespace Evtero.Scene.V1.Widgets
{
    public class StackedLayout
    {
        /// <summary>
        /// Raised on every refresh, with a null child when nothing is mapped and a null action id
        /// when none was registered.
        /// </summary>
        public event Action<SceneObject, String> CurrentComponentChanged;

        private class StateIdPair
        {
            public string Id;
            public int State;

            public StateIdPair(string Id, int state)
            {
                this.Id = Id;
                this.State = state;
            }
        }

        private int currentState;
        private readonly SceneObject component;
        private SceneObject currentComponent;
        private readonly List<StateIdPair> stateIdList;
        private readonly Dictionary<int, SceneObject> componentDictionary;
        private readonly Dictionary<int, string> actionDictionary;

        public StackedLayout(SceneObject component)
        {
            componentDictionary = new Dictionary<int, SceneObject>();
            actionDictionary = new Dictionary<int, string>();
            stateIdList = new List<StateIdPair>();
            // Starts at -1, which GetState never yields, so no state counts as current before the
            // first assignment.
            currentState = -1;
            this.component = component;
            this.component.ComponentAdded += OnComponentAdded;
        }

        public SceneObject Current
        {
            get { return currentComponent; }
        }

        public SceneObject GetComponent(int state)
        {
            SceneObject widget = null;
            componentDictionary.TryGetValue(state, out widget);
            return widget;
        }

        public void SetComponentForState(int state, string componentId, string actionId = null)
        {
            // Find gives null for a new state and removing null does nothing, so re-registering
            // simply replaces the pair.
            StateIdPair _pair = stateIdList.Find(v => v.State == state);
            stateIdList.Remove(_pair);
            stateIdList.Add(new StateIdPair(componentId, state));
            if (state == currentState && currentComponent != null)
            {
                currentComponent.Visible = false;
            }
            componentDictionary.Remove(state);
            actionDictionary.Remove(state);
            if (!string.IsNullOrEmpty(actionId))
            {
                actionDictionary.Add(state, actionId);
            }
            // A child not found yet waits for OnComponentAdded to see its id.
            SceneObject c = component.FindById<SceneObject>(componentId);
            if (c != null)
            {
                componentDictionary.Add(state, c);
                if (component.IsInitialized && state == currentState)
                {
                    UpdateState(currentState);
                }
                else
                {
                    c.Visible = false;
                }
            }
        }

        public int CurrentState
        {
            get { return currentState; }
            // No equality check: the same state assigned again still refreshes and re-raises the
            // event.
            set
            {
                currentState = value;
                if (component.IsInitialized)
                {
                    UpdateState(currentState);
                }
            }
        }

        protected void OnComponentAdded(SceneObject complexc)
        {
            if (complexc != null)
            {
                // Every pair is checked, so an id registered for several states is mapped under
                // each.
                foreach (StateIdPair pair in stateIdList)
                {
                    if (pair.Id == complexc.Id)
                    {
                        componentDictionary.Remove(pair.State);
                        componentDictionary.Add(pair.State, complexc);
                        if (component.IsInitialized && pair.State == currentState)
                        {
                            UpdateState(currentState);
                        }
                        else
                        {
                            complexc.Visible = false;
                        }
                    }
                }
            }
        }

        protected void UpdateState(int state)
        {
            // Example: A on state 0 and B on state 2; setting 2 hides both, shows B, and raises
            // the event with B and state 2's action id.
            foreach (SceneObject c in componentDictionary.Values)
            {
                c.Visible = false;
            }
            componentDictionary.TryGetValue(state, out currentComponent);
            if (currentComponent != null)
            {
                currentComponent.Visible = true;
            }
            if (CurrentComponentChanged != null)
            {
                string actionId;
                actionDictionary.TryGetValue(state, out actionId);
                CurrentComponentChanged(currentComponent, actionId);
            }
        }
    }
}
