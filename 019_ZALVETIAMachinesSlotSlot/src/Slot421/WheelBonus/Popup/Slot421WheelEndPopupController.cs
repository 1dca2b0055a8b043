/*
 * Runs the end popup with the fixed id "endWheelPopup" as its resource parameter. After the base
 * hooks are in place, it fills the popup with the total win read from the wheel data provider.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421WheelEndPopupController : Slot421WheelBasePopupController<Slot421WheelEndPopup, string>
{
    private const string Id = "endWheelPopup";
    private readonly ISlot421WheelDataProvider _dataProvider;
    
    public Slot421WheelEndPopupController(
        ISlotUiControlFactory controlFactory, 
        IStageHolder stageHolder, 
        ISlot421WheelDataProvider dataProvider) : base(controlFactory, stageHolder, Id)
    {
        _dataProvider = dataProvider;
    }
    
    protected override void InitializePopup(Slot421WheelEndPopup popup)
    {
        base.InitializePopup(popup);
        popup.SetTotalWin(_dataProvider.GetTotalWin());
    }
}
