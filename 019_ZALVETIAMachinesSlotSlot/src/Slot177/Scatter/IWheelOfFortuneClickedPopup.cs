/*
 * A disposable wheel-of-fortune popup variant that adds a parameterless OnButtonClicked event.
 */
using System;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    public interface IWheelOfFortuneClickedPopup : IWheelOfFortunePopup, IDisposable
    {
        event Action OnButtonClicked;
    }
}
