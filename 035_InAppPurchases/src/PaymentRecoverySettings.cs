/*
 * Immutable recovery options: whether recovery repeats while retries are requested, and the wait
 * between rounds, which PaymentRecoveryService treats as seconds.
 */
namespace InAppPurchases
{
    public class PaymentRecoverySettings
    {
        public readonly bool ContinuousRecoveryEnabled;
        public readonly int ContinuousRecoveryInterval;

        public PaymentRecoverySettings(bool continuousRecoveryEnabled, int continuousRecoveryInterval)
        {
            ContinuousRecoveryEnabled = continuousRecoveryEnabled;
            ContinuousRecoveryInterval = continuousRecoveryInterval;
        }
    }
}
