namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Data
{
    /// <summary>What a free spins popup shows: its scene (by its resource id), the free spins and the win.</summary>
    public class FreeSpinsPopupDto
    {
        public string PopupId { get; set; }

        public int FreeSpinsCount { get; set; }

        public long WinAmount { get; set; }

        /// <summary>Whether the popup closes by its button (else after its idle).</summary>
        public bool ClosesByButton { get; set; }
    }
}
