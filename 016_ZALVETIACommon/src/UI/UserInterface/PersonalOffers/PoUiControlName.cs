/*
 * Holds node-name strings for personal-offer UI elements. Each member is const, so its value is
 * copied into referencing code at compile time, and changing it requires those callers to be
 * rebuilt. The values mix snake_case and camelCase, and some differ from their member names, for
 * example RewardDetailsTooltipTouchArea. Use the constant rather than retyping the string.
 */
namespace ZALVETIA.Common.UI.UserInterface.PersonalOffers
{
    public static class PoUiControlName
    {
        public const string CrossLineSmall = "cross_line_small";
        public const string CrossLine = "cross_line";
        public const string BuyButton = "buyBtn";

        public const string BadgeStates = "badgeStates";
        public const string BadgeTxt = "badgeTxt";

        public const string PriceTxt = "priceTxt";
        public const string BenefitStates = "benefitStates";
        public const string BenefitsHolder = "benefitsHolder";
        public const string AmountTxt = "amountTxt";
        public const string GemsAmountTxt = "gemsAmountTxt";

        public const string WasCoins = "was_coins";
        public const string WasPrice = "was_price";

        public const string RewardDetailsTooltipBtn = "rewardDetailsTooltipBtn";
        public const string RewardDetailsTooltipTouchArea = "rewardDetailsTooltipTouchAr";
        public const string RewardTooltipHolder = "rewardTooltipHolder";
        public const string TxtStates = "txtStates";

        public const string GemsState = "gemsState";

        public const string DisclaimerButton = "disclamerBtn";
        public const string DisclaimerStates = "disclamerStates";
    }
}
