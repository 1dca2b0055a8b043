/*
 * Keeps a slot game's components in one list, in the order they were added, and gives filtered
 * views over it. Each view is a lazy OfType query over that same list, so a component that
 * implements several kinds appears in each matching view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>The components of a slot game in the order they were added, with views of the kinds the game drives apart.</summary>
    public class SlotComponentContainer : IEnumerable<ISlotComponent>
    {
        /// <summary>
        /// Add keeps duplicates as given, and enumeration yields each copy.
        /// </summary>
        private readonly List<ISlotComponent> _components = new List<ISlotComponent>();

        /// <summary>
        /// The view is re-evaluated on each enumeration, so it reflects later Add or Clear calls.
        /// </summary>
        public IEnumerable<EnvironmentComponent> EnvironmentComponents => _components.OfType<EnvironmentComponent>();

        public IEnumerable<IRunnerComponent> RunnerComponents => _components.OfType<IRunnerComponent>();

        public IEnumerable<IResourceComponent> ResourceComponents => _components.OfType<IResourceComponent>();

        public int Count => _components.Count;

        public void Add(ISlotComponent component)
        {
            _components.Add(component);
        }

        public void Clear()
        {
            _components.Clear();
        }

        public IEnumerator<ISlotComponent> GetEnumerator()
        {
            return _components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
