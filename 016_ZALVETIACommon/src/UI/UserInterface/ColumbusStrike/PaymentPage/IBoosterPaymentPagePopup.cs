/*
 * Booster payment popup that closes with a BuyBoosterResult and raises BuyBtnClicked. It takes the
 * booster amount, the coin amount, a double cost and benefit icons.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike.PaymentPage
{
    public interface IBoosterPaymentPagePopup : IPopupV3<BuyBoosterResult>
    {
        event Action BuyBtnClicked;
        
        void SetAmount(long amount);
        void SetCoinsAmount(long coinsAmount);
        void SetCost(double cost);
        void AddBenefitIcons(ZALVETIA.Common.UserInterface.BenefitIcons.BenefitIconsUiControl benefitIcons);
    }
}
