/*
 * Binds a Java model of one status bracket, with an int status id, a label string and a long point
 * threshold, each read through a registered Java getter.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/IStatusBracketModel", "", "Com.Galsazo.One.Reward.Models.IStatusBracketModelInvoker")]
    public partial interface IStatusBracketModel : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// "()J" makes this a Java long; the 64-bit C# long holds it without narrowing, the same
        /// type as the point values in IStatusModel.
        /// </summary>
        long MinPoints
        {
            [Register("getMinPoints", "()J", "GetGetMinPointsHandler:Com.Galsazo.One.Reward.Models.IStatusBracketModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        int StatusId
        {
            [Register("getStatusId", "()I", "GetGetStatusIdHandler:Com.Galsazo.One.Reward.Models.IStatusBracketModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string StatusLabel
        {
            [Register("getStatusLabel", "()Ljava/lang/String;", "GetGetStatusLabelHandler:Com.Galsazo.One.Reward.Models.IStatusBracketModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
