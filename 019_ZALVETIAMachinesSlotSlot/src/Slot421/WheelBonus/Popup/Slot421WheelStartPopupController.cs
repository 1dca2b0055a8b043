/*
 * Runs the start popup with the fixed id "startWheelPopup". After the base event hooks are in
 * place, it sets the popup's counter from the wheel data provider's current counter.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421WheelStartPopupController : Slot421WheelBasePopupController<Slot421WheelStartPopup, string>
{
    private const string Id = "startWheelPopup";
    private readonly ISlot421WheelDataProvider _dataProvider;
    
    public Slot421WheelStartPopupController(
        ISlotUiControlFactory controlFactory, 
        IStageHolder stageHolder, 
        ISlot421WheelDataProvider dataProvider) : base(controlFactory, stageHolder, Id)
    {
        _dataProvider = dataProvider;
    }
    
    protected override void InitializePopup(Slot421WheelStartPopup popup)
    {
        base.InitializePopup(popup);
        popup.SetCounter(_dataProvider.GetCurrentCounter());
    }
}
