namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    /// <summary>
    /// Wrapper for heavy lifting progress control actions.
    /// </summary>
    public interface IAztecDigChaseProgressManager
    {
        /// <summary>
        /// This holds the last progress value that was given to the manager.
        /// </summary>
        int LastKnownProgress { get; }

        void UpdateProgress(int progress);
        
        /// <summary>
        /// This returns false when the progress was not initialised.
        /// </summary>
        bool TryInitProgress(int progress);
    }
}
