/*
 * Base class for wheel feature items. Each item carries a fixed feature type and reads its prize
 * by index from the current spin response's wheel list, or from the start-game response when no
 * spin response is current.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    public abstract class Slot197WheelFeatureItemBase : SlotComponent, IWheelFeatureItem
    {
        protected Slot197WheelFeatureItemBase(RandomFeatureType featureType)
        {
            FeatureType = featureType;
        }

        public abstract Task TriggerAsync();

        public RandomFeatureType FeatureType { get; }

        public WheelPrize GetPrize(int index)
        {
            return (CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse).GetWheelFeature()[index];
        }
    }
}
