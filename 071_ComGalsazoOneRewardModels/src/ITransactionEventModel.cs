/*
 * Binds a Java transaction event that carries string id, amount, currency, source and source-app
 * values plus a long timestamp, all read through registered Java getters. IStatusChangeModel.Event
 * returns this type.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    [Register("com/galsazo/one/reward/models/ITransactionEventModel", "", "Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker")]
    public partial interface ITransactionEventModel : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The amount comes back as a Java String, not a number, so any arithmetic needs a parse
        /// step chosen by the caller.
        /// </summary>
        string Amount
        {
            [Register("getAmount", "()Ljava/lang/String;", "GetGetAmountHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string Currency
        {
            [Register("getCurrency", "()Ljava/lang/String;", "GetGetCurrencyHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string Source
        {
            [Register("getSource", "()Ljava/lang/String;", "GetGetSourceHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        string SourceApp
        {
            [Register("getSourceApp", "()Ljava/lang/String;", "GetGetSourceAppHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// This is the only member that is not a string: a Java long with the "()J" signature, for
        /// which the binding sets no unit or time base.
        /// </summary>
        long Timestamp
        {
            [Register("getTimestamp", "()J", "GetGetTimestampHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }

        /// <summary>
        /// Read from its own Java getter; nothing in C# checks or enforces that the value is
        /// unique.
        /// </summary>
        string TransactionId
        {
            [Register("getTransactionId", "()Ljava/lang/String;", "GetGetTransactionIdHandler:Com.Galsazo.One.Reward.Models.ITransactionEventModelInvoker, OneReward.Android.Bindings")]
            get;
        }
    }
}
