namespace ZALVETIA.Common.Model.Pachinko
{
    /// <summary>
    /// One tube of the ball-drop screen: its colour (a BallTypes value), multiplier, boost and the
    /// reward it holds besides the coins (extra rush picks, or else a pot).
    /// </summary>
    public class TubeModel
    {
        public int TypeId { get; set; }

        public int Multiplier { get; set; }

        public bool IsBoost { get; set; }

        public bool IsRushPicksAvalable { get; set; }

        public int RushPicksAmount { get; set; }

        public bool IsPotsAvailable { get; set; }

        public PotPackageType PotPackageType { get; set; }
    }
}
