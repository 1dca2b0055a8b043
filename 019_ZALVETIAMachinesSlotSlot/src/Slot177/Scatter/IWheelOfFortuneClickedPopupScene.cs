/*
 * Wheel-of-fortune popup scene variant adding a parameterless OnButtonClicked event and a
 * WheelControllerWheelStopped notification method.
 */
using System;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    public interface IWheelOfFortuneClickedPopupScene: IWheelOfFortunePopupScene, IDisposable
    {
        event Action OnButtonClicked;

        void WheelControllerWheelStopped();
    }
}
