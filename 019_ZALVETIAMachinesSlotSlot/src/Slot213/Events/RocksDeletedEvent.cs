using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The rocks at these positions were removed from the reels.</summary>
    public class RocksDeletedEvent
    {
        public RocksDeletedEvent(IList<Vector2D> deletedPositions)
        {
            DeletedPositions = deletedPositions;
        }

        public IList<Vector2D> DeletedPositions { get; }
    }
}
