/*
 * A random feature item that returns a WheelPrize for a given int index.
 */
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    interface IWheelFeatureItem: IRandomFeatureItem
    {
        WheelPrize GetPrize(int index);
    }
}
