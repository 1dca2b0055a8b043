namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    /// <summary>
    /// How a mission popup closed: with the mission started, or with nothing to do.
    /// </summary>
    public class InfinityChallengeMissionPopupCloseResult
    {
        public InfinityChallengeMissionPopupCloseResult(InfinityChallengeMissionPopupCloseAction action)
        {
            Action = action;
        }

        public InfinityChallengeMissionPopupCloseAction Action { get; }
    }
}
