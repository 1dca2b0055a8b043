/*
 * Shows and hides walkthrough pages chosen by an int page number, each as a cancellable task.
 */
using System.Threading.Tasks;
using System.Threading;

namespace ZALVETIA.Common.UI.UserInterface.Palace.Walkthrough
{
    public interface IWalkthroughUi
    {
        Task ShowPageAsync(int pageNumber, CancellationToken token);
        Task HidePageAsync(int pageNumber, CancellationToken token);
    }
}
