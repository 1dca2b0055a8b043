namespace ZALVETIA.Common.Model.SuperBonus
{
    /// <summary>
    /// Outcome of a super bonus spin, holding the chosen segments along with the amounts won.
    /// </summary>
    public class SuperBonusWinInfo
    {
        public int AmountSegmentId { get; set; }
        public int MultiplierSegmentId { get; set; }
        public long TotalWinAmount { get; set; }
        public long SuperBonusAmount { get; set; }
        public long Amount { get; set; }
        public int Multiplier { get; set; }
        public bool ShowInfoPopup { get; set; }
    }
}
