using JetBrains.Annotations;

#nullable enable

namespace Melretix.Payments.Models.Transactions
{
    /// <summary>
    ///See <see cref="Transaction.paymentMethodId"/>
    /// </summary>
    [PublicAPI]
    public enum PaymentMethod
    {
        /// <summary>
        ///Unused method
        /// </summary>
        Facebook               = 1,

        /// <summary>
        ///Unused method
        /// </summary>
        PayPal                 = 2,

        /// <summary>
        ///Unused method
        /// </summary>
        FbCreditGift           = 3,

        /// <summary>
        ///Mobile (e.g. ads)
        /// </summary>
        Offer                  = 4,

        /// <summary>
        ///Apple Iphone
        /// </summary>
        Apple                  = 5,

        /// <summary>
        ///Apple Ipad
        /// </summary>
        AppleIPad              = 6,

        /// <summary>
        ///Unused method
        /// </summary>
        GooglePlus             = 7,

        /// <summary>
        ///Android (mobile)
        /// </summary>
        Android                = 8,

        /// <summary>
        ///Unused method
        /// </summary>
        Mobage                 = 9,

        /// <summary>
        ///Unused method
        /// </summary>
        Odnoklassniki          = 10,

        /// <summary>
        ///Unused method
        /// </summary>
        Flurry                 = 11,

        /// <summary>
        ///Amazon Android Store
        /// </summary>
        AmazonAppStore         = 12,

        /// <summary>
        ///Mobile (SPil specific)
        /// </summary>
        Spil                   = 13,

        /// <summary>
        ///Unused method
        /// </summary>
        MM                     = 14,

        /// <summary>
        ///Unused method
        /// </summary>
        Votes                  = 15,

        /// <summary>
        ///Unused method
        /// </summary>
        YahooGames             = 16,

        /// <summary>
        ///Unused method
        /// </summary>
        TrialPay               = 17,

        /// <summary>
        ///Microsoft Apstore
        /// </summary>
        MicrosoftAppStore      = 18,

        /// <summary>
        ///Unused method
        /// </summary>
        Optimal                = 19,

        /// <summary>
        ///Unused method
        /// </summary>
        Stripe                 = 20,

        /// <summary>
        ///unused method
        /// </summary>
        Appland                = 22,

        /// <summary>
        /// Pras payments
        /// </summary>
        Pras                   = 22
    }
}
