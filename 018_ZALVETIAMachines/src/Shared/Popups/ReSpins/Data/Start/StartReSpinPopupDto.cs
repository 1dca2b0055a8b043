namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start
{
    /// <summary>The re-spins' start popup's data: the re-spins the spin gave.</summary>
    public class StartReSpinPopupDto
    {
        public StartReSpinPopupDto(int reSpinsCount)
        {
            ReSpinsCount = reSpinsCount;
        }

        public int ReSpinsCount { get; }
    }
}
