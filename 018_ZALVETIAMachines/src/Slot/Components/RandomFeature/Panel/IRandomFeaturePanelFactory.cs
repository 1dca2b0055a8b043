/*
 * Declares an internal factory that creates a random feature panel for one feature item type,
 * given the reel engine, scene, action launcher and typed feature config.
 */
using ReelsEngine;
using Evtero.Scene.V2;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Panel
{
    internal interface IRandomFeaturePanelFactory<TFeatureItem>
        where TFeatureItem : IRandomFeatureItem
    {
        IRandomFeaturePanel<TFeatureItem> Create(
            ReelEngine reelEngine,
            SceneObject scene,
            ActionLauncher actionLauncher,
            RandomFeatureConfig<TFeatureItem> featureConfig
            );
    }

}
