using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Shared.Slot.Footer.FastStop
{
    /// <summary>
    /// The slot's fast stop (used by 424's module and 383's and 409's builders): the player's stop of a spin is
    /// kept by the stop pressed provider, for what plays the rest of the spin's stop (424's stop worker reads it; its
    /// spin listener clears it as the next spin begins).
    /// </summary>
    public class DefaultSlotFastStopComponent : ListenerSlotComponent, IListener<StopPressed>
    {
        private readonly DefaultSlotStopPressedProvider _stopPressedProvider;

        public DefaultSlotFastStopComponent(DefaultSlotStopPressedProvider stopPressedProvider)
        {
            _stopPressedProvider = stopPressedProvider;
        }

        public void Handle(StopPressed message)
        {
            _stopPressedProvider.HasStopPressed = true;
        }
    }
}
