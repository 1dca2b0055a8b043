/*
 * Purchase-success popup that returns Evtero.Unit. Callers add benefit controls and clear them
 * with CleanBenefits, set each arrow's state, and listen for arrow clicks, benefit collapse and
 * the OK button. The popup also exposes a holder node and can close or dim itself.
 */
using System;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Slots.Common.StagesBase;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public interface ICustomPurchaseSuccessfulPopup: IPopupV3<Evtero.Unit>
    {
        ContainerNode FlyingTogasHolder { get; }
        event Action OnLeftArrowClick;
        event Action OnRightArrowClick;
        event Action OnCollapseBenefits;
        event Action OkButtonClicked;
        void AddPurchaseBenefit(LayoutElementUiControl benefitContent);
        void SetFreeTitleState();
        void LeftArrow_Enable();
        void LeftArrow_Active();
        void RightArrow_Enable();
        void RightArrow_Active();
        void CleanBenefits();
        void ClosePopup();
        void Dim();
    }
}
