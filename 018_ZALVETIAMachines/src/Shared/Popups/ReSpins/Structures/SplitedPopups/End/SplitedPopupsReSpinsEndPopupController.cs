/*
 * Fixes the generic split-popup re-spin end controller to the EndReSpinsPopup view, adding no
 * behaviour of its own beyond passing constructor arguments to the base.
 */
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.End;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SplitedPopups.End
{
    [System.Obsolete("Use SingleStructure re spin popups instead for new machines")]
    public class SplitedPopupsReSpinsEndPopupController : SplitedPopupsReSpinsEndPopupController<EndReSpinsPopup>
    {
        /// <summary>
        /// All three arguments go to the base constructor unchanged.
        /// </summary>
        public SplitedPopupsReSpinsEndPopupController(
            ISlotUiControlFactory slotUiControlFactory,
            IStageHolder stageHolder,
            EndReSpinPopupDto reSpinPopupDto) : base(slotUiControlFactory, stageHolder, reSpinPopupDto)
        { }
    }
}
