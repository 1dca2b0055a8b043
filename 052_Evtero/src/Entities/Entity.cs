/*
 * Holds one data holder per component slot, indexed by the engine's component indices, and a
 * bitmask Filter of the components present. AddComponent and RemoveComponent update both the mask
 * and the slot, save the previous mask as OldFilter, and raise FilterChange. The Strict accessors
 * cast the slot directly and throw when it is missing or of another type. The other accessors
 * return default or do nothing in that case.
 */
using System;
using Evtero.Utils;

namespace Evtero.Entities
{
    public class Entity
    {
        private IDataHolder[] _components;
        private readonly Engine _engine;
        private Filter _filter;
        private Filter _oldFilter;

        public event Action<Entity> FilterChange;

        public Entity(Engine engine)
        {
            _filter = new Filter(0);
            _oldFilter = new Filter(0);
            _engine = engine;
            // The array is sized to the engine's component count at creation, and AddComponent
            // grows it for components registered later.
            _components = new IDataHolder[engine.ComponentsCount];
        }

        public IDataHolder this[Index index]
        {
            get { return Slot(index.ComponentIndex); }
        }

        public Filter OldFilter
        {
            get { return _oldFilter; }
        }

        public Filter Filter
        {
            get { return _filter; }
            set
            {
                if (!_filter.Equals(value))
                {
                    // The previous mask is kept so FilterChange listeners can compare the old and
                    // new sets.
                    _oldFilter = new Filter(_filter.Mask);
                    _filter = value;

                    if (FilterChange != null)
                        FilterChange(this);
                }
            }
        }

        // A slot past the array belongs to a component added only to other entities, so it is empty.
        private IDataHolder Slot(int componentIndex)
        {
            return componentIndex < _components.Length ? _components[componentIndex] : null;
        }

        public void Register()
        {
            _engine.RegisterEntity(this);
        }

        public void Unregister()
        {
            _engine.UnregisterEntity(this);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException past the array and NullReferenceException on an empty
        /// slot, and InvalidCastException when the stored type differs.
        /// </summary>
        public T GetStrict<T>(Index index)
        {
            return ((DataHolder<T>) _components[index.ComponentIndex]).Data;
        }

        public T Get<T>(Index index)
        {
            var component = Slot(index.ComponentIndex) as DataHolder<T>;
            // A missing component and a stored default value both return default(T); use
            // HasComponent to tell them apart.
            return component != null ? component.Data : default(T);
        }

        public void SetStrict<T>(Index index, T component)
        {
            ((DataHolder<T>) _components[index.ComponentIndex]).Data = component;
        }

        /// <summary>
        /// If the component is absent or of another type, nothing is stored; Set never adds a
        /// component.
        /// </summary>
        public void Set<T>(Index index, T component)
        {
            var componentHolder = Slot(index.ComponentIndex) as DataHolder<T>;
            if (componentHolder != null)
                componentHolder.Data = component;
        }

        public bool HasComponent<T>(Index index)
        {
            return Slot(index.ComponentIndex) is DataHolder<T>;
        }

        public Index AddComponent<T>(string componentName, T component)
        {
            // FilterChange is raised even when the component was already present and the mask is
            // unchanged.
            _oldFilter = _filter;

            var index = _engine.GetComponentIndex(componentName);
            var componentIndex = index.ComponentIndex;

            // Sets the bit for this slot, e.g. mask 0b0001 with index 3 becomes 0b1001; only
            // indices 0 to 63 map to distinct bits, because C# masks a ulong shift count to six
            // bits.
            _filter = new Filter(_filter.Mask | ((ulong) 1 << componentIndex));

            if (componentIndex >= _components.Length)
                Array.Resize(ref _components, Math.Max(_engine.ComponentsCount, componentIndex + 1));

            _components[componentIndex] = new DataHolder<T>(component);

            if (FilterChange != null)
                FilterChange(this);

            return index;
        }

        public void RemoveComponent(string componentName)
        {
            _oldFilter = _filter;

            int componentIndex = _engine.GetComponentIndex(componentName).ComponentIndex;

            // Clears the bit, e.g. mask 0b1001 with index 3 becomes 0b0001.
            _filter = new Filter(_filter.Mask & ~((ulong) 1 << componentIndex));

            if (componentIndex < _components.Length)
                _components[componentIndex] = null;

            if (FilterChange != null)
                FilterChange(this);
        }
    }
}
