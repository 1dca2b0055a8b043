using InAppPurchases;

namespace Slots.Common.PaymentsV2.NPS
{
    /// <summary>
    /// Makes the payment service's payments: one for a product bought with its extra, or one for a
    /// purchase that the store reports and no stored payment matches (its extra then empty).
    /// </summary>
    public class PaymentFactory<TPurchase, TExtra> : IPaymentFactory<TPurchase, TExtra>
        where TPurchase : Purchase
        where TExtra : class, new()
    {
        public Payment<TPurchase, TExtra> Create(string productName, TExtra extra)
        {
            return new Payment<TPurchase, TExtra>(productName, extra);
        }

        public Payment<TPurchase, TExtra> Create(string productName, TPurchase purchase)
        {
            return new Payment<TPurchase, TExtra>(productName, new TExtra()) { Purchase = purchase };
        }
    }
}
