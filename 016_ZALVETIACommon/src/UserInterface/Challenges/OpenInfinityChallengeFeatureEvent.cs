namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// Asks for the infinity challenge's feature to open; with OpenActiveBoard, on the board
    /// being played.
    /// </summary>
    public class OpenInfinityChallengeFeatureEvent
    {
        public bool OpenActiveBoard { get; set; }
    }
}
