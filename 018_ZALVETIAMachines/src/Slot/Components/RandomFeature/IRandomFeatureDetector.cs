/*
 * Declares the lookup that turns a spin's response into the features it triggers.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>Finds the features a spin's response triggers.</summary>
    public interface IRandomFeatureDetector<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        /// <summary>
        /// RandomFeatureComponent appends the result to the spin's list on each request and plays
        /// the features in this order when it runs.
        /// </summary>
        IList<RandomFeatureTriggerInfo<TFeatureItem>> DetectFeatures(SpinResponse response);
    }
}
