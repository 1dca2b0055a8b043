using System.Threading.Tasks;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Components.PopupsComponents
{
    /// <summary>
    /// Shows a slot popup over the game, on a background, through the slot's popup event (whoever shows popups hears it)
    /// and waits until the popup has finished.
    /// </summary>
    public class SlotPopupController
    {
        private readonly IEventAggregator _eventAggregator;

        public SlotPopupController(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task ShowAsync(ISlotPopup popup)
        {
            _eventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(popup.SceneObject, popup.ShowCompletionSource, true));
            return popup.ShowCompletionSource.Task;
        }
    }
}
