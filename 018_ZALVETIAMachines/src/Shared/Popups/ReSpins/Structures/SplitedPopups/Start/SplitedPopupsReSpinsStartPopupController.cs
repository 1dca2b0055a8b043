/*
 * Fixes the generic split-popup re-spin start controller to the StartReSpinPopup view; every
 * behaviour comes from the base class.
 */
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.Start.V3;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SplitedPopups.Start
{
    /// <summary>
    /// Obsolete without the error flag, so referencing this class gives a compiler warning rather
    /// than failing the build.
    /// </summary>
    [System.Obsolete("Use SingleStructure re spin popups instead for new machines")]
    public class SplitedPopupsReSpinsStartPopupController : SplitedPopupsReSpinsStartPopupController<StartReSpinPopup>
    {
        public SplitedPopupsReSpinsStartPopupController(
            ISlotUiControlFactory slotUiControlFactory,
            IStageHolder stageHolder,
            StartReSpinPopupDto reSpinPopupDto
        ) : base(slotUiControlFactory, stageHolder, reSpinPopupDto)
        { }
    }

}
