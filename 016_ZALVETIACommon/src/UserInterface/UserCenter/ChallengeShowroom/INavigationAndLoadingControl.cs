namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    /// <summary>
    /// The navigation buttons of the challenge showroom: first, previous, next and last page,
    /// each enabled or disabled (while a page loads, all of them are off).
    /// </summary>
    public interface INavigationAndLoadingControl
    {
        void SetFirstState(bool isEnabled);

        void SetPreviousState(bool isEnabled);

        void SetNextState(bool isEnabled);

        void SetLastState(bool isEnabled);
    }
}
