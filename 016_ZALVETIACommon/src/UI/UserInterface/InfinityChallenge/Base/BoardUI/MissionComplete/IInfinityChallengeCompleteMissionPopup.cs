using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete
{
    /// <summary>
    /// The type parameter is named Unit and hides the Evtero Unit type, so the result type is
    /// whatever the implementer picks.
    /// </summary>
    public interface IInfinityChallengeCompleteMissionPopup<Unit> : IPopupV3<Unit>
    {
        /// <summary>
        /// Takes the image manager used to load the image from the given url.
        /// </summary>
        void InitializeData(string imageUrl, string name, string missionType, IChallengesImageManager imageManager);
    }
}
