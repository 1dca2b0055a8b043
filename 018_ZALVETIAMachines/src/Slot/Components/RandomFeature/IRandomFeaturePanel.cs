using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Panel;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>The panel that shows the random features of a slot and moves to the one the server gives.</summary>
    public interface IRandomFeaturePanel<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        /// <summary>The holders in the panel's cells, cell by cell.</summary>
        RandomFeatureQueue<TFeatureItem> FeatureQueue { get; }

        /// <summary>Shows the features in the cells, the first feature in the first cell.</summary>
        void Initialize(IList<TFeatureItem> features);

        /// <summary>Moves the holders of the first cells out, the others towards the start, and the incoming features in at the end.</summary>
        Task ShiftAsync(IList<TFeatureItem> incomingFeatures);

        /// <summary>Plays the landing on the triggered feature; gives its holder.</summary>
        Task<IRandomFeatureHolder<TFeatureItem>> TriggerAsync(RandomFeatureTriggerInfo<TFeatureItem> info);

        /// <summary>Fills the cells left empty by released holders with the features.</summary>
        Task RefillAsync(IList<TFeatureItem> features);

        /// <summary>Takes a triggered holder out of its cell and back into the pool.</summary>
        void Release(IRandomFeatureHolder<TFeatureItem> holder);
    }
}
