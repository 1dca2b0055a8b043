/*
 * Declares callbacks a contest panel uses to ask for a new contest or a login.
 */
namespace ZALVETIA.Common.UserInterface.Contests
{
    public interface IContestPanelEventHandler
    {
        void OnPlayNewContest();
        void OnLogin();
    }
}
