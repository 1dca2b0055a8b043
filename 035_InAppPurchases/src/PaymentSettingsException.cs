/*
 * Exception whose message embeds the caller's text and the inner exception's ToString. The inner
 * exception is not passed to the base constructor, so InnerException stays null.
 */
using System;

namespace InAppPurchases
{
    public class PaymentSettingsException : Exception
    {
        public PaymentSettingsException(string msg, Exception innerException = null) : 
            base($"Payment settings exception! {msg} Error: {innerException}")
        { }
    }
}
