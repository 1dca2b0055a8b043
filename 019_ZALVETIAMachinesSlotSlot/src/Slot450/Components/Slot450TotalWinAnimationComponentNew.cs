/*
 * Subclasses the total win animation component and passes the footer, the total win controller and
 * the facelift checker to the base. It overrides Run with a body that does nothing and never uses
 * the awaiter.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.Footer;
using Slots.Common.Scene.Resources;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Components
{
    internal class Slot450TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
    {
        public Slot450TotalWinAnimationComponentNew(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController,
            IFaceliftFeatureChecker faceliftFeatureChecker, IConditionProvider conditionProvider) 
            : base(footer, totalWinController, faceliftFeatureChecker)
        {
        }

        public override void Run(Awaiter<bool> awaiter)
        {
         
        }
    }
}
