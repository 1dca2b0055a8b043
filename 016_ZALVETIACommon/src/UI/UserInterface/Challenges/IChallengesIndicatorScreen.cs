using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// The lobby's badge of a running challenge: it shows the challenge's progress and slides,
    /// hides or shows its tooltip on request.
    /// </summary>
    public interface IChallengesIndicatorScreen
    {
        WidgetNode Indicator { get; }

        void ShowAsync(CancellationToken token);

        Task HideAsync(CancellationToken token);

        bool ShowTooltip();

        Task SwipeIndicatorAsync(bool hide, CancellationToken token);
    }
}
