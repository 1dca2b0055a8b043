using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Respins
{
    /// <summary>The family's re-spins' start popup (Slot414's re-spins module opens it): the single structure's, closed by its button.</summary>
    public class Slot367SingleStructureReSpinsStartPopupButtonCloseController : SingleStructureReSpinsStartPopupController
    {
        public Slot367SingleStructureReSpinsStartPopupButtonCloseController(ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto, IStageHolder stageHolder)
            : base(slotUiControlFactory, startReSpinPopupDto, stageHolder, PopupClosingStructureType.ButtonClose)
        {
        }
    }
}
