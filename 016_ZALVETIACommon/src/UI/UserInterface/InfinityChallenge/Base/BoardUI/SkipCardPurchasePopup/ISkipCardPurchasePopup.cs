/*
 * Skip card purchase popup closing with a PurchasePopupResult, whose zero value is Undefined.
 * InitializeData takes the card amount, cost, spPoint, coins and a chest reward control.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup
{
    public enum PurchasePopupResult
    {
        Undefined,
        Purchased,
        UserCanceled,
        Error
    }
    
    public interface ISkipCardPurchasePopup: IPopupV3<PurchasePopupResult>
    {
        event Action BuyButtonClicked;
        void InitializeData(int cardsAmount, double cost, double spPoint, long coins, Slots.Common.Screen.UiControl chestReward);
    }
}
