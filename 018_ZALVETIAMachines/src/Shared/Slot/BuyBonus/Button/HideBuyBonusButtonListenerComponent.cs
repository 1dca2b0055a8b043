using Slots.Common;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Button
{
    /// <summary>Hides the buy bonus button as the slot's message T comes (the start of a feature).</summary>
    public class HideBuyBonusButtonListenerComponent<T> : ListenerSlotComponent, IListener<T>
    {
        private readonly IBuyBonusButtonVisibilityController _controller;

        public HideBuyBonusButtonListenerComponent(IBuyBonusButtonVisibilityController controller)
        {
            _controller = controller;
        }

        public void Handle(T message) => _controller.HideButton();
    }
}
