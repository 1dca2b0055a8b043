using Slots.Common;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Footer.AutoSpin
{
    /// <summary>
    /// Opens the auto spins panel when the player holds the spin button; a spin press while it is open only closes
    /// it (the press is marked handled, so no spin starts).
    /// </summary>
    public class AutoSpinPanelController : IListener<LongSpinPressed>, IListener<SpinPressed>
    {
        private readonly AutoSpinPanelView _view;

        public AutoSpinPanelController(AutoSpinPanelView view)
        {
            _view = view;
        }

        public void Handle(LongSpinPressed message)
        {
            _view.Show();
        }

        public void Handle(SpinPressed message)
        {
            if (_view.IsShown)
            {
                message.Handled = true;
                _view.Hide();
            }
        }
    }
}
