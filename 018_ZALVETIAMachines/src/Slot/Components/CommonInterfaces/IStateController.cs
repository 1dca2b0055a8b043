using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.CommonInterfaces
{
    /// <summary>Keeps the set of items that the last response gave.</summary>
    public interface IStateController<TItem>
    {
        IList<TItem> CurrentSet { get; }

        /// <summary>Takes the items of a new response as the current set.</summary>
        void Update(IList<TItem> items);

        /// <summary>Empties the current set.</summary>
        void Reset();
    }
}
