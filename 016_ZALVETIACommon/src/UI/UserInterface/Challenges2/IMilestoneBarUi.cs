using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
    /// <summary>
    /// A quests' progress bar with milestones: the holder of its checkpoints, and its progress,
    /// set at once or animated.
    /// </summary>
    public interface IMilestoneBarUi
    {
        LinearLayoutGroupNode CheckPointHolder { get; }

        void SetProgressWithoutAnimation(float value);

        Task SetProgressAnimated(float value, CancellationToken token);

        void ShowProgressWithoutAnimation(float value);
    }

    /// <summary>
    /// A milestone bar that holds the badge of its last milestone.
    /// </summary>
    public interface ILastMilestoneBadgeContainable
    {
        LinearLayoutGroupNode BadgesHolder { get; }
    }
}
