/*
 * Declares objects updated with a GameTime, and collections that expose a mutable list of them.
 */
using Evtero;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Common.Environment
{
    public interface IUpdatable
    {
        void Update(GameTime gameTime);
    }

    public interface IUpdatableCollection
    {
        List<IUpdatable> UpdateList { get; }
    }
}
