/*
 * Exposes a Java promotion model to C# as read-only properties. Each getter carries a Register
 * entry with the Java method name and its JNI signature. The interface's own entry names the
 * invoker class that wraps a Java object so these getters reach Java. Disposing an implementation
 * releases its Java reference.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/IPromotionModel", "", "Com.Galsazo.One.Reward.Models.IPromotionModelInvoker")]
    public partial interface IPromotionModel : IJavaObject, IDisposable, IJavaPeerable
    {
        string Description
        {
            [Register("getDescription", "()Ljava/lang/String;", "GetGetDescriptionHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// "()J" is a Java long, so the 64-bit C# long carries the value without narrowing; the
        /// binding fixes neither a unit nor an epoch.
        /// </summary>
        long EndTime
        {
            [Register("getEndTime", "()J", "GetGetEndTimeHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string Id
        {
            [Register("getId", "()Ljava/lang/String;", "GetGetIdHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// The Java getter uses the boolean "is" form rather than "get", so the Register entry
        /// names isActive with the "()Z" signature.
        /// </summary>
        bool IsActive
        {
            [Register("isActive", "()Z", "GetIsActiveHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string Name
        {
            [Register("getName", "()Ljava/lang/String;", "GetGetNameHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// "()F" is a 32-bit Java float, so this value and StatusPointsMultiplier have float
        /// precision, not double.
        /// </summary>
        float RewardCreditsMultiplier
        {
            [Register("getRewardCreditsMultiplier", "()F", "GetGetRewardCreditsMultiplierHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        long StartTime
        {
            [Register("getStartTime", "()J", "GetGetStartTimeHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// Unlike the two float multipliers, this factor is a Java int with the "()I" signature.
        /// </summary>
        int StatusBoostFactor
        {
            [Register("getStatusBoostFactor", "()I", "GetGetStatusBoostFactorHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        float StatusPointsMultiplier
        {
            [Register("getStatusPointsMultiplier", "()F", "GetGetStatusPointsMultiplierHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// Read from its own Java getter and not computed in C# from StartTime or EndTime; any
        /// relation among the three values is set on the Java side.
        /// </summary>
        long TimeTillFinish
        {
            [Register("getTimeTillFinish", "()J", "GetGetTimeTillFinishHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string Type
        {
            [Register("getType", "()Ljava/lang/String;", "GetGetTypeHandler:Com.Galsazo.One.Reward.Models.IPromotionModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
