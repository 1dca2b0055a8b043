using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Footer
{
    /// <summary>
    /// The footer's total win at the end of the machine's free spins, as the framework's total win animation plays it;
    /// no file gives the machine a way of its own.
    /// </summary>
    public class Slot409TotalWinAnimationComponent : TotalWinAnimationComponentNew
    {
        public Slot409TotalWinAnimationComponent(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController,
            IFaceliftFeatureChecker faceliftFeatureChecker) : base(footer, totalWinController, faceliftFeatureChecker)
        {
        }
    }
}
