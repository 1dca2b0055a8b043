using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    /// <summary>
    /// Shows the popup that starts the wheel bonus (its scene's id "start_wheel" is invented: no file names it), as the
    /// bonus flow's start popup worker opens it while the frames are reset.
    /// </summary>
    public class Slot450WheelStartPopupController : Slot450WheelPopupControllerBase<Slot450WheelPopupBase, string>
    {
        private const string Id = "start_wheel";

        public Slot450WheelStartPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder)
            : base(controlFactory, stageHolder, Id)
        {
        }
    }
}
