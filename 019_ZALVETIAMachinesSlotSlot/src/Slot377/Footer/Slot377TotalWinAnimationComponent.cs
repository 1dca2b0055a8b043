using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Footer
{
    /// <summary>
    /// The footer's total win at the end of free spins of the machines whose builders add it (377's, 390's, 408's), as
    /// the framework's total win animation plays it; no file gives it a way of its own.
    /// </summary>
    public class Slot377TotalWinAnimationComponent : TotalWinAnimationComponentNew
    {
        public Slot377TotalWinAnimationComponent(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController,
            IFaceliftFeatureChecker faceliftFeatureChecker) : base(footer, totalWinController, faceliftFeatureChecker)
        {
        }
    }
}
