using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Panel
{
    /// <summary>The holders in the panel's cells: Items[i] stands in cell i, the first item at ItemsStartIndex.</summary>
    public class RandomFeatureQueue<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        public List<IRandomFeatureHolder<TFeatureItem>> Items { get; } = new List<IRandomFeatureHolder<TFeatureItem>>();

        public int ItemsStartIndex => 0;
    }

    /// <summary>A holder's move from one cell to another when the panel closes up.</summary>
    public class QueuePositionMove
    {
        public QueuePositionMove(int source, int target)
        {
            Source = source;
            Target = target;
        }

        public int Source { get; }

        public int Target { get; }
    }
}
