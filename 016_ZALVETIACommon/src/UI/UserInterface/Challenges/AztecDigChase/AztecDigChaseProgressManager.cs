namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    /// <summary>
    /// The Aztec dig chase's progress that the popup last walked its character to, kept for the
    /// session (one in the program's container): none (-1) until it is first given, so the popup's
    /// first open replays no walk.
    /// </summary>
    public class AztecDigChaseProgressManager : IAztecDigChaseProgressManager
    {
        public int LastKnownProgress { get; private set; } = -1;

        public void UpdateProgress(int progress)
        {
            LastKnownProgress = progress;
        }

        /// <summary>
        /// Takes the progress only where none is known yet; false where one was.
        /// </summary>
        public bool TryInitProgress(int progress)
        {
            if (LastKnownProgress >= 0)
            {
                return false;
            }
            LastKnownProgress = progress;
            return true;
        }
    }
}
