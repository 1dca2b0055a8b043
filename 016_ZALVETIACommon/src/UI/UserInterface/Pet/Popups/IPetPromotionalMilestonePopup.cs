/*
 * Promotional milestone popup that returns bool. Callers set the remaining treat points, the pet
 * name and a TimeSpan timer, and listen for GetGoingBtnClicked.
 */
using Slots.Common.StagesBase;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Popups
{
    public interface IPetPromotionalMilestonePopup : IPopupV3<bool>
    {
        void SetRemainingTreatPoints(int value);
        void SetPetName(string name);
        void SetTimer(TimeSpan value);
        
        event Action GetGoingBtnClicked;

    }
}
