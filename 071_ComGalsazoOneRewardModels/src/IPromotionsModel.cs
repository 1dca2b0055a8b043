/*
 * Binds a Java model that holds a list of IPromotionModel entries together with its own
 * multiplier, boost-factor and boost-active values. Each value is read through a registered Java
 * getter, and the C# side computes none of them.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/IPromotionsModel", "", "Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker")]
    public partial interface IPromotionsModel : IJavaObject, IDisposable, IJavaPeerable
    {
        bool IsStatusBoostActive
        {
            [Register("isStatusBoostActive", "()Z", "GetIsStatusBoostActiveHandler:Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        float MultiplyRewardCreditsPromotionsMultiplier
        {
            [Register("getMultiplyRewardCreditsPromotionsMultiplier", "()F", "GetGetMultiplyRewardCreditsPromotionsMultiplierHandler:Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        float MultiplyStatusPointsPromotionsMultiplier
        {
            [Register("getMultiplyStatusPointsPromotionsMultiplier", "()F", "GetGetMultiplyStatusPointsPromotionsMultiplierHandler:Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// The Java signature returns a raw java.util.List, so the element type IPromotionModel
        /// comes only from this C# declaration, and each element is handed out as that interface.
        /// </summary>
        IList<IPromotionModel> Promotions
        {
            [Register("getPromotions", "()Ljava/util/List;", "GetGetPromotionsHandler:Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// This is an int like the per-promotion StatusBoostFactor, while the two Multiply values
        /// are floats like the per-promotion multipliers.
        /// </summary>
        int StatusBoostPromotionsFactor
        {
            [Register("getStatusBoostPromotionsFactor", "()I", "GetGetStatusBoostPromotionsFactorHandler:Com.Galsazo.One.Reward.Models.IPromotionsModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
