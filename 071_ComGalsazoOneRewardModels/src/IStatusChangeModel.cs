/*
 * Binds a Java record of a status change, giving the transaction event attached to it and an int
 * previous status id, each read through a registered Java getter.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/IStatusChangeModel", "", "Com.Galsazo.One.Reward.Models.IStatusChangeModelInvoker")]
    public partial interface IStatusChangeModel : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The JNI return type names the Java transaction event interface, so the value comes back
        /// wrapped as ITransactionEventModel.
        /// </summary>
        ITransactionEventModel Event
        {
            [Register("getEvent", "()Lcom/galsazo/one/reward/models/ITransactionEventModel;", "GetGetEventHandler:Com.Galsazo.One.Reward.Models.IStatusChangeModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        int PreviousStatusId
        {
            [Register("getPreviousStatusId", "()I", "GetGetPreviousStatusIdHandler:Com.Galsazo.One.Reward.Models.IStatusChangeModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
