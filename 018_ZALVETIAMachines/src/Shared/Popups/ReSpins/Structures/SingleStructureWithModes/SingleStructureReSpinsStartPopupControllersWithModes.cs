using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructureWithModes
{
    /// <summary>
    /// The re-spins' start popup of the single structure "with modes" (its module picks one closing structure for all
    /// the machine's re-spins' modes), closed by its start button or its idle's end: the single structure's flow.
    /// </summary>
    public class SingleStructureReSpinsStartPopupButtonCloseControllerWithModes : SingleStructureReSpinsStartPopupController
    {
        public SingleStructureReSpinsStartPopupButtonCloseControllerWithModes(ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto, IStageHolder stageHolder)
            : base(slotUiControlFactory, startReSpinPopupDto, stageHolder, PopupClosingStructureType.ButtonClose)
        {
        }
    }

    /// <summary>The start popup "with modes" closed by its idle's end alone.</summary>
    public class SingleStructureReSpinsStartPopupAutoCloseControllerWithModes : SingleStructureReSpinsStartPopupController
    {
        public SingleStructureReSpinsStartPopupAutoCloseControllerWithModes(ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto, IStageHolder stageHolder)
            : base(slotUiControlFactory, startReSpinPopupDto, stageHolder, PopupClosingStructureType.AutoClose)
        {
        }
    }

    /// <summary>The start popup "with modes" closed by its idle's end or, before it, its start button.</summary>
    public class SingleStructureReSpinsStartPopupAutoButtonCloseControllerWithModes : SingleStructureReSpinsStartPopupController
    {
        public SingleStructureReSpinsStartPopupAutoButtonCloseControllerWithModes(ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto, IStageHolder stageHolder)
            : base(slotUiControlFactory, startReSpinPopupDto, stageHolder, PopupClosingStructureType.AutoCloseWithButton)
        {
        }
    }
}
