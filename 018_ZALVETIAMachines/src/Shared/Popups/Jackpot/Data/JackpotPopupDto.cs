namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Data
{
    /// <summary>
    /// A won jackpot for its popup: the jackpot's id (its popup's type by IJackpotPopupTypeMapping), the multiplier it
    /// was won with, the amount won, and what a machine's own popup adds (an extra multiplier, or nothing).
    /// </summary>
    public class JackpotPopupDto
    {
        public JackpotPopupDto(int jackpotId, int multiplier, long winAmount, object additionalData = null)
        {
            JackpotId = jackpotId;
            Multiplier = multiplier;
            WinAmount = winAmount;
            AdditionalData = additionalData;
        }

        public int JackpotId { get; }

        public int Multiplier { get; }

        public long WinAmount { get; }

        public object AdditionalData { get; }
    }
}
