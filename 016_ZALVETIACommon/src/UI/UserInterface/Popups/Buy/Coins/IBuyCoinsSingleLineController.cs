/*
 * Controller for one coin-purchase line. It exposes the line node and a RadioButtonItem over int,
 * and raises buy and tooltip events. It builds the benefit icon container from a long list of
 * benefit inputs. Multiplier, amount, discounted amount and price are passed as numbers (long or
 * double), not the strings the line control accepts.
 */
using Slots.Common.Crafting.Models;
using Slots.Common.API.Model.Palace;
using Slots.Common.API.Model.SkuData;
using Evtero.Scene.V3;
using Evtero.Ext.Primitive;
using ZALVETIA.Common.UserInterface.Widgets.RadioButton;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using ZALVETIA.Common.Model.SubscriptionAppStore;
using ZALVETIA.Common.UI.Model.Collectibles.Models;
using ZALVETIA.Common.Model.Collectibles.Models;
using ZALVETIA.Common.Model.Crafting.Models;
using ZALVETIA.Common.UI.Model.PromotionWheel;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons;
using ZALVETIA.Common.UI.UserInterface.Popups.StampCard;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Buy.Coins
{
    public interface IBuyCoinsSingleLineController
    {
        event Action BuyButtonClicked;
        event Action IconsTooltipClicked;

        AbstractNode LineControl { get; }
        RadioButtonItem<int> RadioButtonItem { get; }

        /// <summary>
        /// All 29 parameters are positional, and several share a type: three
        /// IReadOnlyList&lt;BenefitIconType&gt; templates, two AmountSkuData values, three bools
        /// and two ints. Swapping two same-typed arguments still compiles, so named arguments at
        /// call sites keep them apart. The call returns a Task that callers should await before
        /// relying on the icons.
        /// </summary>
        Task InitializeIconsContainerAsync(int maxIconsCount,
            bool vaultPromocodeEnabled,
            int statusPoints,
            ChestBenefitInfo chestBenefitInfo,
            BoxBenefitInfo boxBenefitInfo,
            ScapesBoxBenefitInfo scapesBoxBenefitInfo,
            IReadOnlyList<BenefitIconType> benefitIconTemplate,
            IReadOnlyList<BenefitIconType> bundleIconTemplate,
            IReadOnlyList<BenefitIconType> bundleIconTemplateChests,
            XpMultiplierSkuData xpMultiplierData,
            MegaBonusSkuData megaBonusData,
            BonusMultiplierSkuData doubleCoinsGiftData,
            ExtraPicksSkuData extraPicks,
            TreatPointsSkuData treatPointsSkuData,
            StampCardBenefitIndication stampCardBenefit,
            CraftingJokerBoxSkuData craftingJokerBoxData,
            ExpressSuperBonusSkuData expressSuperBonusData,
            IList<IPromotionWheelBenefitInfo> promotionWheelBenefitInfo,
            ExternalBonusGameSkuData externalBonusGameData,
            CashbackSkuData cashbackSkuData,
            string jokerChestType,
            bool luckyScratchEnabled,
            IExtraFeaturesBenefitAnimator animator,
            bool goldenWheelReward,
            AmountSkuData snapsBoostersSkuData,
            AlbumLuckyItemSkuReward albumLuckyItemSkuData,
            CraftingPointsBoosterSkuData craftingPointsBoosterSkuData,
            AmountSkuData tokensSkuData,
            PrizePursuitSkuReward prizePursuitSkuData
        );

        void SetMultiplier(long multiplier);
        /// <summary>
        /// The token comes first, and twoLines defaults to false, so a call with only a token
        /// passes false. The method returns void, so callers cannot await any work it starts.
        /// </summary>
        void SetLinesMode(CancellationToken token, bool twoLines = false);
        /// <summary>
        /// Three of the four parameters are bools (needShortMNotation, withAnimation, xAnimation),
        /// so naming them at the call avoids mix-ups.
        /// </summary>
        void SetAmount(double amount, bool needShortMNotation, bool withAnimation, bool xAnimation);
        void SetAmountWithDiscount(double amountWithDiscount, bool needShortMNotation);
        void SetPrice(double cost, bool withAnimation);
        Task InitializeControl(CancellationToken cancellationToken);
    }
}
