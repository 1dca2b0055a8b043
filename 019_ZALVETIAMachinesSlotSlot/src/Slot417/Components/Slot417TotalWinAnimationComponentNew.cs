/*
 * Total win animation component for this slot whose Run does nothing; the constructor only
 * forwards the footer, controller and feature checker to the base.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Components
{
    internal class Slot417TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
    {
        public Slot417TotalWinAnimationComponentNew(IFooterWithTotalWin footer, 
            IFooterFreeSpinsTotalWinController totalWinController, 
            IFaceliftFeatureChecker faceliftFeatureChecker)
            : base(footer, totalWinController, faceliftFeatureChecker)
        {
        }

        /// <summary>
        /// Left empty, so the awaiter is not touched here.
        /// </summary>
        public override void Run(Awaiter<bool> awaiter)
        {
        }
    }
}
