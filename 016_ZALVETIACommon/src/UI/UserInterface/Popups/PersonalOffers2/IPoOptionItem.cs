/*
 * One disposable option in a personal-offer popup. It exposes its UiControl and its
 * Option<object>, and raises AcceptOfferClicked carrying that same option type. It also takes
 * button texts, benefit controllers, benefit widget factories and boost indicator updates.
 */
using Evtero.Scene.V3;
using Slots.Common.API.Model.Payments;
using ZALVETIA.Common.Model.BenefitIcons;
using Slots.Common.Screen;
using System;
using ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2.Templates;
using ZALVETIA.Common.UserInterface.BoostMode.Indicator;
using System.Collections.Generic;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;
using ZALVETIA.Common.Model.BoostMode.Model;
using Slots.Common.BaseGameSku;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons;
using Slots.Common.MachinePurchase;

namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2
{
    public interface IPoOptionItem : IDisposable
    {
        event Action<Option<object>> AcceptOfferClicked;

        UiControl UiControl { get; }
        Option<object> Option { get; }

        void UpgradePrize(string FreeButtonText, string BuyButtonText);
        /// <summary>
        /// This takes the same two texts as UpgradePrize, plus hasUpgradeOption.
        /// </summary>
        void SetOptionButtonState(string FreeButtonText, string BuyButtonText, bool hasUpgradeOption);

        /// <summary>
        /// buildBenefitsFunc is a Func, so the benefit list is built only when the item invokes it,
        /// not at this call. The four ints and the bool are all positional, so naming them at the
        /// call keeps optionNumber and totalOptionsCount from being swapped.
        /// </summary>
        void PostInitialize(
            Option<object> option,
            IBenefitsController benefitsController,
            IBenefitsTooltipController tooltipController,
            Func<IList<IBenefitIconState>> buildBenefitsFunc,
            ContainerNode tooltipHolder,
            int optionNumber,
            int totalOptionsCount,
            int showIconsLimit,
            bool withTitle);

        void ShowRewardBenefits();
        void BoostBenefitUpdate(BoostIndicatorBaseUiControl uiControl, BoostType boostType);
        void InitBenefitWidget(IMachineFeaturesBenefitWidgetFactory widgetFactory);
        void InitBaseGameSkuWidgets(IBaseGameSkuWidgetFactory widgetFactory);
    }
}
