using System;
using System.Threading;
using XLog;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Shared.Popups.Paytable
{
    /// <summary>
    /// The footer's paytable button opens the machine's paytable (a new controller of the machine's module each time;
    /// the slot hears the popup open and close); a press while it is open does nothing.
    /// </summary>
    public class PaytablePopupComponent : SlotComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(PaytablePopupComponent));

        private readonly Func<PaytablePopupController> _createController;
        private bool _isOpen;

        public PaytablePopupComponent(Func<PaytablePopupController> createController)
        {
            _createController = createController;
        }

        public override void Initialize()
        {
            base.Initialize();
            var button = MachineEnvironment.Footer?.SlotFooter?.PaytableButton;
            if (button != null)
                button.Clicked += OnPaytablePressed;
        }

        private async void OnPaytablePressed()
        {
            if (_isOpen)
                return;
            _isOpen = true;
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            try
            {
                using (var controller = _createController())
                {
                    await controller.ShowAsync(LoadContext, MachineEnvironment.CancellationTokenSource?.Token ?? CancellationToken.None);
                }
            }
            catch (Exception exception)
            {
                Log.Error("The paytable failed", exception);
            }
            finally
            {
                _isOpen = false;
                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            }
        }
    }
}
