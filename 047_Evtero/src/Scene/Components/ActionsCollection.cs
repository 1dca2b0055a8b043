/*
 * Names animation actions in a dictionary and passes lookup, add, remove and enumeration through
 * to it under the dictionary's own rules.
 */
using Evtero.Actions;
using System.Collections.Generic;
using System.Linq;

namespace Evtero.Scene.Components
{
    public class ActionsCollection
    {
        private readonly Dictionary<string, AbstractAction> _actions;

        /// <summary>
        /// Builds a new list on each access, so it is a snapshot that later changes do not affect.
        /// </summary>
        public IReadOnlyList<string> Keys => _actions.Keys.ToList();

        public IEnumerable<AbstractAction> Values => _actions.Values;

        public ActionsCollection()
        {
            _actions = new Dictionary<string, AbstractAction>();
        }

        public AbstractAction this[string name]
        {
            get => _actions[name];
            // The setter replaces an existing entry, whereas Add throws for a name already
            // present; the getter throws for a missing name.
            set => _actions[name] = value;
        }

        public void Add(string name, AbstractAction action)
        {
            _actions.Add(name, action);
        }

        public void Clear()
        {
            _actions.Clear();
        }

        public void Remove(string name)
        {
            _actions.Remove(name);
        }

        public bool ContainsKey(string name)
        {
            return _actions.ContainsKey(name);
        }

        public bool TryGetValue(string name, out AbstractAction action)
        {
            return _actions.TryGetValue(name, out action);
        }

        /// <summary>
        /// Returning the dictionary's struct enumerator lets foreach run without allocating an
        /// enumerator object.
        /// </summary>
        public Dictionary<string, AbstractAction>.Enumerator GetEnumerator()
        {
            return _actions.GetEnumerator();
        }
    }
}
