/*
 * Plain snapshot records filled by ParseElement, ParseStateMachine and ParseAction. Properties is
 * null when properties were not requested, and GetProperty and TryGetProperty both need it to be
 * non-null. GetProperty casts directly, so a stored value of another type throws
 * InvalidCastException, while TryGetProperty tests the type and returns false. IsActive and
 * IsVisible read the "Active" and "Visible" keys. ActiveStates holds indices into the state's
 * child list, and Duration is in milliseconds, or 0 for actions that are not interval actions.
 */
using System;
using System.Collections.Generic;

namespace Communicator.Core
{
    public class SceneNode
    {
        #region Public Properties

        public NodePath Path { get; set; }

        public string Type { get; set; }

        public Dictionary<string, object> Properties { get; set; }

        public List<SceneNode> Children { get; set; }

        public StateMachineNode StateMachine { get; set; }

        public SceneObjectStateChange[] Changes { get; set; }

        public bool? IsActive
        {
            get { return GetProperty<bool?>("Active"); }
        }

        public bool? IsVisible
        {
            get { return GetProperty<bool?>("Visible"); }
        }

        public T GetProperty<T>(string key)
        {
            object result;
            return Properties.TryGetValue(key, out result) ? (T) result : default(T);
        }

        public bool TryGetProperty<T>(string name, out T target)
        {
            // An absent name returns false, as GetProperty returns the default for it.
            object value;
            if (Properties.TryGetValue(name, out value) && value is T)
            {
                target = (T) value;
                return true;
            }

            target = default(T);
            return false;
        }

        #endregion Public Properties
    }

    public class ActionNode
    {
        
        public string Description { get; set; }
        public string Type { get; set; }
        public float Duration { get; set; }
        public List<ActionNode> Children { get; set; }

    }

    public class StateMachineNode
    {
        public List<StateMachineNode> Children { get; set; }
        public string Id { get; set; }
        public ActionNode EnterAction { get; set; }

        public int[] ActiveStates { get; set; }

        public StateMachineStatus State { get; set; }
    }


    public class SceneObjectStateChange
    {
        public string Text { get; set; }
    }
}
