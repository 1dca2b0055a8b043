using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// The machine's own free spins counter hidden as the game starts (the machine's free spins' workers show, count
    /// and hide it as free spins begin, are restored and end).
    /// </summary>
    public class CustomFreeSpinsIndicatorComponent : SlotComponent
    {
        private readonly ICustomFreeSpinsIndicatorController _indicator;

        public CustomFreeSpinsIndicatorComponent(ICustomFreeSpinsIndicatorController indicator)
        {
            _indicator = indicator;
        }

        public override void Initialize()
        {
            base.Initialize();
            _indicator.HideIndicator();
        }
    }
}
