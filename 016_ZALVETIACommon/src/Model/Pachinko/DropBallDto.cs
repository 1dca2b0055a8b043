namespace ZALVETIA.Common.Model.Pachinko
{
    /// <summary>
    /// A drop's result as the server sends it: the tube the ball landed in, whether that tube has
    /// the ball's colour, and the jackpot's multiplier (0: no jackpot).
    /// </summary>
    public class DropBallDto
    {
        public int TubeId { get; set; }

        public bool LandedOnCorrespondedTube { get; set; }

        public int JackpotMultiplier { get; set; }
    }
}
