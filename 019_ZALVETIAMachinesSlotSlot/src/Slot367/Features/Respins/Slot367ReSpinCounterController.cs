using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins
{
    /// <summary>The re-spins' counter: shown, and set to the re-spins left, on the slot's re-spins indicator.</summary>
    public class Slot367ReSpinCounterController
    {
        private readonly ICustomReSpinsIndicatorController _indicatorController;

        public Slot367ReSpinCounterController(ICustomReSpinsIndicatorController indicatorController)
        {
            _indicatorController = indicatorController;
        }

        public void Show()
        {
            _indicatorController.ShowIndicator(false);
        }

        public void SetCounter(int value)
        {
            _indicatorController.UpdateIndicator(value);
        }
    }
}
