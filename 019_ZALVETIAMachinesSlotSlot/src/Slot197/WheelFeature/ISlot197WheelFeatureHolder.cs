/*
 * Wheel feature holder over IWheelFeatureItem that also returns a feature state string and can be
 * marked ready for the mini game.
 */
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    interface ISlot197WheelFeatureHolder : IWheelFeatureHolder<IWheelFeatureItem>
    {
        string GetFeatureState();
        void SetReadyForMiniGame();
    }
}
