using Slots.Common;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Button
{
    /// <summary>Shows the buy bonus button as the slot's message T comes (the end of a feature).</summary>
    public class ShowBuyBonusButtonListenerComponent<T> : ListenerSlotComponent, IListener<T>
    {
        private readonly IBuyBonusButtonVisibilityController _controller;

        public ShowBuyBonusButtonListenerComponent(IBuyBonusButtonVisibilityController controller)
        {
            _controller = controller;
        }

        public void Handle(T message) => _controller.ShowButton();
    }
}
