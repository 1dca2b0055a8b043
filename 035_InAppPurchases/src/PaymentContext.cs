/*
 * Holds at most one payment for the main purchase flow and one for the recovery flow. Capture
 * replaces whatever was stored and Release clears it to null. The two slots are independent of
 * each other.
 */
namespace InAppPurchases
{
    public class PaymentContext<TPurchase, TExtra> 
        where TPurchase : Purchase
        where TExtra : class, new()
    {
        private Payment<TPurchase, TExtra> _mainFlowPayment;
        private Payment<TPurchase, TExtra> _recoveryFlowPayment;

        public Payment<TPurchase, TExtra> MainFlowPayment => _mainFlowPayment;
        public Payment<TPurchase, TExtra> RecoveryFlowPayment => _recoveryFlowPayment;

        public void CaptureMainFlow(Payment<TPurchase, TExtra> payment)
        {
            _mainFlowPayment = payment;
        }

        public void ReleaseMainFlow()
        {
            _mainFlowPayment = null;
        }

        public void CaptureRecoveryFlow(Payment<TPurchase, TExtra> payment)
        {
            _recoveryFlowPayment = payment;
        }

        public void ReleaseRecoveryFlow()
        {
            _recoveryFlowPayment = null;
        }
    }
}
