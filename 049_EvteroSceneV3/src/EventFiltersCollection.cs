/*
 * A thin list wrapper that keeps event filters in insertion order. Duplicates are allowed, and
 * Remove drops only the first equal entry and does nothing when the filter is absent. The indexer
 * is internal, so only this assembly can read or replace filters by position.
 */
using System.Collections.Generic;
using Evtero.Events;
using Evtero.Events.Filters;

namespace Evtero.Scene.V3
{
    public class EventFiltersCollection
    {
        private readonly List<AbstractEventFilter> _eventFilters = new List<AbstractEventFilter>();

        public int Count => _eventFilters.Count;

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the underlying
        /// list.
        /// </summary>
        internal AbstractEventFilter this[int index] 
        { 
            get => _eventFilters[index];
            set => _eventFilters[index] = value; 
        }

        public void Add(AbstractEventFilter filter)
        {
            _eventFilters.Add(filter);
        }

        public void Clear()
        {
            _eventFilters.Clear();
        }

        public void Remove(AbstractEventFilter filter) 
        {
            _eventFilters.Remove(filter);
        }
    }
}
