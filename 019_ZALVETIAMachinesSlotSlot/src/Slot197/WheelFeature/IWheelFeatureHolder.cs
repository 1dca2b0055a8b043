/*
 * A random feature holder whose items must implement IRandomFeatureItem, adding SetIndex with an
 * int index.
 */
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    interface IWheelFeatureHolder<TFeatureItem>: IRandomFeatureHolder<TFeatureItem> where TFeatureItem: IRandomFeatureItem
    {
        void SetIndex(int index);
    }
}
