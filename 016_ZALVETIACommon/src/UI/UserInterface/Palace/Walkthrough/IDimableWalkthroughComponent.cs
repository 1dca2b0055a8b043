/*
 * Walkthrough hooks for a UI component: dimming and undimming run as cancellable tasks, while
 * highlighting and unhighlighting return at once.
 */
using System.Threading.Tasks;
using System.Threading;

namespace ZALVETIA.Common.UI.UserInterface.Palace.Walkthrough
{
    public interface IDimableWalkthroughComponent
    {
        Task DimUiComponentAsync(CancellationToken token);
        Task UndimUiComponentAsync(CancellationToken token);
        void HighlightComponent();
        void UnhighlightComponent();
    }
}
