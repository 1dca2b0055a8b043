/*
 * Reward summary popup that returns bool; it takes a pet level and a background WebImageNode.
 */
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.StagesBase;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Popups
{
    public interface IPetRewardSummaryPopup: IPopupV3<bool>
    {
        void SetPetLevel(int petLevel);
        void SetBackground(WebImageNode background);
    }
}
