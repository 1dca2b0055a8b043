using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.LobbyService.Games;

namespace ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems
{
    /// <summary>
    /// A machine's icon in the lobby: its button, and the overlays it shows (new, featured, lock,
    /// download progress, jackpot, challenge, collectibles badge).
    /// </summary>
    public interface ILobbyIconUiControl
    {
        AbstractNode Node { get; }

        ButtonNode Button { get; }

        void AddOverlay(IconOverlay overlay);

        void RemoveOverlay(IconOverlay overlay);

        Task AddCollectiblesBadgeOverlay(IconOverlay overlay);

        void AddChallengeOverlay(ChallengeType type);

        void AddJackpotOverlay();

        void RemoveJackpotOverlay();

        void AddJackpotMissionOverlay();

        void RemoveJackpotMissionIconOverlay();

        /// <summary>
        /// Shows the jackpot's pool (already formatted).
        /// </summary>
        void JackpotUpdate(string pool);

        /// <summary>
        /// Locks the icon, showing the level that unlocks it.
        /// </summary>
        void AddLockOverlay(string level);

        ILobbyLockOverlayUiControl CreateLockTitleOverlay();

        /// <summary>
        /// Plays the lock animation on the overlay, showing the level that unlocks the machine.
        /// </summary>
        void AddLockAnimation(ILobbyLockOverlayUiControl lockOverlay, string level);

        /// <summary>
        /// Shows a progress bar of the machine's download on the icon, at the progress given (0..1).
        /// </summary>
        void CreateProgressBar(DownloadingState state, float progress);

        void MakeGolden();
    }

    /// <summary>
    /// The lock overlay of an icon, showing the level that unlocks the machine.
    /// </summary>
    public interface ILobbyLockOverlayUiControl : System.IDisposable
    {
        AbstractNode Node { get; }

        void Show(string value);

        void Hide();
    }
}
