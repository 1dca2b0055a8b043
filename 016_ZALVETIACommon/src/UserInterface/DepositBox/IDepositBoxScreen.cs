/*
 * Declares the main deposit box screen, a content view that closes with a unit result. It raises
 * close and confirm events and receives cost, old cost, seed multiplier, balance and promo code
 * values. Each Root_ method selects one popup layout: introduction, saved or maxed-out, some with
 * sale, promo or double-seed promo forms. ChooseLayoutView takes the old cost, promo discount and
 * promo multiplier that a layout choice can depend on.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.DepositBox
{
    public interface IDepositBoxScreen : IContentViewWithResult<Unit>
    {
        event Action ClosePressed;
        event Action ConfirmPressed;

        double SeedMultiplier { set; }

        double Cost { set; }        

        double OldCost { set; }


        /// <summary>
        /// promoMultiplier defaults to 0 when a caller passes only the two balances.
        /// </summary>
        void SetBalance(double balance, double balanceWithPromotion, double promoMultiplier = 0);

        void SetAppliedPromocode(double promocodeValue);

        void ChooseLayoutView(double oldCost, double promocodeDiscount, double promoMultiplier);

        void ImprovedBanner_Show();

        void Root_IntroductionPopup();

        void Root_MaxedOutPopup();

        void Root_MaxedOutPopupPromo();

        void Root_SavedPopup();

        void Root_SavedPopupSale();

        void Root_SavedPopupPromo();

        void Root_SavedPopupDoubleSeedPromo();

        void Root_MaxedOutPopupDoubleSeedPromo();

        void Root_DoubleSeedPromoPopupPromo();

        void Root_MaxedOutDoubleSeedPromoPopupPromo();

        void Root_MaxedOutPopupSale();
    }
}
