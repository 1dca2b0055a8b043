using System.Threading.Tasks;
using Slots.Common;
using ZALVETIA.Common.UserInterface.Popups;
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

        /// <summary>Shows a V3 popup the same way, opened, and waits until it closes.</summary>
        public Task ShowAsyncV3<T>(PopupV3Base<T> popup)
        {
            var closed = new TaskCompletionSource<bool>();
            popup.OnClosed += result => closed.TrySetResult(true);
            _eventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(popup, closed, true));
            popup.Open();
            return closed.Task;
        }
    }
}
