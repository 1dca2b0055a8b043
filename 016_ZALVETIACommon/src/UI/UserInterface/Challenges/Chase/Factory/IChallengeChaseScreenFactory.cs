/*
 * Declares how the chase challenge UI is created: indicator screens, a lobby button, the chase,
 * completion and summary popups, and smaller controls. Every member returns a Task that callers
 * await. Only the top panel and tooltip creators take a CancellationToken. The checkpoint control
 * is given a ContainerNode holder.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using ZALVETIA.Common.UserInterface.Challenges;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    public interface IChallengeChaseScreenFactory
    {
        Task<ChallengeChaseIndicatorScreenBase> CreateIndicatorScreenAsync(ChallengeInfo challengeInfo, IndicatorMode indicatorMode);
        Task<IFeatureLobbyButton> CreateLobbyButtonAsync();
        Task<IChallengeChasePopup> CreateChasePopupAsync();
        Task<IChallengeCompletePopup> CreateChallengeCompletePopupAsync(ChallengeInfo challengeInfo);
        Task<IChallengeChaseSummaryPopup> CreateSummaryPopupAsync();

        Task<ChallengeChaseProgressBarCheckpointUiControlBase> CreateProgressBarCheckpointUiControlAsync(ContainerNode holder);
        Task<ChallengeChaseTopPanelUiControlBase> CreateTopPanelUiControlAsync(CancellationToken cancellationToken);
        Task<ChallengeChaseDoublePhoenixTooltipUiControlBase> CreateDoublePhoenixTooltipUiControl(CancellationToken cancellationToken);
    }
}
