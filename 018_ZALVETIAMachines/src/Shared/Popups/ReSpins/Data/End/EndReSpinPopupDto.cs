namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End
{
    /// <summary>
    /// What the re-spins' end popup shows: the round's win, the re-spins played and the win's type.
    /// </summary>
    public class EndReSpinPopupDto
    {
        public EndReSpinPopupDto(double winAmount, int totalReSpins, string winType)
        {
            WinAmount = winAmount;
            TotalReSpins = totalReSpins;
            WinType = winType;
        }

        public double WinAmount { get; }

        public int TotalReSpins { get; }

        public string WinType { get; }
    }
}
