/*
 * Binds a read-only Java view of status data: current and post-expiration status ids, point totals
 * and their expiration, the last change time, and several Tr flags and identifiers. Every member
 * is a getter bound to a registered Java method through the named invoker. Nothing in this
 * interface is computed or stored in C#.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/IStatusModel", "", "Com.Galsazo.One.Reward.Models.IStatusModelInvoker")]
    public partial interface IStatusModel : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// "()Z" marks a Java boolean, and the Java "is" prefix carries over into the C# property
        /// name.
        /// </summary>
        bool IsTotalRewardsAccountAttached
        {
            [Register("isTotalRewardsAccountAttached", "()Z", "GetIsTotalRewardsAccountAttachedHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// IsTrEnabled and TrEnabled map to two different Java methods, isTrEnabled and
        /// getTrEnabled. The binding keeps them separate and does not tie their results together,
        /// so whether they agree is decided on the Java side.
        /// </summary>
        bool IsTrEnabled
        {
            [Register("isTrEnabled", "()Z", "GetIsTrEnabledHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// The time values in this interface are Java longs, and the binding sets neither their
        /// unit nor their time base.
        /// </summary>
        long LastStatusChangeTime
        {
            [Register("getLastStatusChangeTime", "()J", "GetGetLastStatusChangeTimeHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        long StatusExpiration
        {
            [Register("getStatusExpiration", "()J", "GetGetStatusExpirationHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        int StatusId
        {
            [Register("getStatusId", "()I", "GetGetStatusIdHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// This is an int like StatusId, read from its own Java getter rather than derived in C#
        /// from StatusId and StatusExpiration.
        /// </summary>
        int StatusIdPostExpiration
        {
            [Register("getStatusIdPostExpiration", "()I", "GetGetStatusIdPostExpirationHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// The four point values are separate Java long getters, and none of them is computed from
        /// the others in C#.
        /// </summary>
        long StatusPoints
        {
            [Register("getStatusPoints", "()J", "GetGetStatusPointsHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        long StatusPointsExpiration
        {
            [Register("getStatusPointsExpiration", "()J", "GetGetStatusPointsExpirationHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        long StatusPointsInCurrentYear
        {
            [Register("getStatusPointsInCurrentYear", "()J", "GetGetStatusPointsInCurrentYearHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        long StatusPointsUntilStatusUp
        {
            [Register("getStatusPointsUntilStatusUp", "()J", "GetGetStatusPointsUntilStatusUpHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// TrAccountId and TrNumber are both Java strings with distinct getters, and the binding
        /// relates neither to the other.
        /// </summary>
        string TrAccountId
        {
            [Register("getTrAccountId", "()Ljava/lang/String;", "GetGetTrAccountIdHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        bool TrEnabled
        {
            [Register("getTrEnabled", "()Z", "GetGetTrEnabledHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string TrNumber
        {
            [Register("getTrNumber", "()Ljava/lang/String;", "GetGetTrNumberHandler:Com.Galsazo.One.Reward.Models.IStatusModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
