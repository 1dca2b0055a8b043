using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    /// <summary>
    /// Shows the end popup that reports the wheel's total win.
    /// </summary>
    public class Slot450WheelEndPopupController : Slot450WheelPopupControllerBase<Slot450WheelEndPopup, string>
    {
        private const string Id = "end_win";

        private readonly ISlot450WheelDataProvider _dataProvider;
        private readonly Slot450JackpotPopupController _jackpotController;

        public Slot450WheelEndPopupController(ISlotUiControlFactory controlFactory, 
            IStageHolder stageHolder,
            ISlot450WheelDataProvider dataProvider,
            Slot450JackpotPopupController jackpotController)
            : base(controlFactory, stageHolder, Id)
        {
            _dataProvider = dataProvider;
            _jackpotController = jackpotController;
        }

        protected override void InitializePopup(Slot450WheelEndPopup popup)
        {
            base.InitializePopup(popup);
            // The jackpot is added on top of the wheel total. When no jackpot was won, the id
            // maps to no type, and nothing is added.
            popup.SetTotalWin(_dataProvider.GetTotalWin() + _jackpotController.GetJackpotValue(_dataProvider.GetWonJackpotId()));
        }
    }
}
