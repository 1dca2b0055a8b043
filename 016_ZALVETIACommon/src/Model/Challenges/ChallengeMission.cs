namespace ZALVETIA.Common.Model.Challenges
{
    /// <summary>
    /// One mission of a challenge: the goal (Value) and how far the user got (Progress).
    /// </summary>
    public class ChallengeMission
    {
        public int RuleId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public int GameSubTypeId { get; set; }

        public string GameSubTypeName { get; set; }

        public double Value { get; set; }

        public double Progress { get; private set; }

        public double Coins { get; set; }

        public double LegacyPoint { get; set; }

        /// <summary>
        /// The bundle that the mission pays besides its coins; 0 where it pays none.
        /// </summary>
        public int BundleId { get; set; }

        public bool IsCompleted => Value > 0 && Progress >= Value;

        /// <summary>
        /// The mission reached its goal with the last progress the server reported.
        /// </summary>
        public bool Achieved { get; set; }

        /// <summary>
        /// Moves the progress on; it never goes past the goal nor back.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            if (progress > Progress)
            {
                Progress = Value > 0 && progress > Value ? Value : progress;
            }
        }
    }
}
