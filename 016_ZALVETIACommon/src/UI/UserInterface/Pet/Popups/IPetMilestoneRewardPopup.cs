/*
 * Milestone reward popup that returns Evtero.Unit. It raises Collect, exposes holders for rewards,
 * the coin animation and the pet level, sets the pet name, and shows either of two bubbles.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.StagesBase;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Popups
{
    public interface IPetMilestoneRewardPopup: IPopupV3<Evtero.Unit>
    {
        event Action Collect;

        LinearLayoutGroupNode RewardsHolder { get; }
        ControlNode CoinsAnimationHolder { get; }
        ContainerNode PetLevelHolder { get; }

        void SetPetName(string value);
        void ShowBubble();
        void ShowCheckInboxBubble();
    }
}
