using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    /// <summary>The free spins' trigger popup as the wheel opens it: the same popup, with the frames its prize carries.</summary>
    public class Slot450WheelTriggerFreeSpinsPopupController : Slot450FreeSpinsTriggerPopupController
    {
        public Slot450WheelTriggerFreeSpinsPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder,
            Slot450StartFreeSpinsPopupDto startFreeSpinDto) : base(controlFactory, stageHolder, startFreeSpinDto)
        {
        }
    }
}
