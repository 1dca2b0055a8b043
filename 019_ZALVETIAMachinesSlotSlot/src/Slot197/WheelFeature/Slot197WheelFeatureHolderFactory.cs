/*
 * Creates one wheel holder per panel cell, handing each the machine environment, the shared
 * feature config and the prize state helper. The 'as' cast passes null to the holder when the
 * given component is not a SceneObject.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;
using Evtero.Components;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197WheelFeatureHolderFactory : SlotComponent, IRandomFeatureHolderFactory<IWheelFeatureItem>
    {
        private readonly RandomFeatureConfig<IWheelFeatureItem> _config;
        private readonly IPrizeStateHelper _helper;

        public Slot197WheelFeatureHolderFactory(RandomFeatureConfig<IWheelFeatureItem> config, IPrizeStateHelper helper)
        {
            _config = config;
            _helper = helper;
        }

        public IRandomFeatureHolder<IWheelFeatureItem> Create(GameComponent sceneObject, IWheelFeatureItem item)
        {
            return new Slot197WheelFeatureHolder(MachineEnvironment, sceneObject as SceneObject, item, _config, _helper);
        }
    }
}
