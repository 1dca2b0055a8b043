using Slots.Common.BlockingAction;
using Slots.Common.Controllers;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups
{
    public interface IMachineOpenPopupManager
    {
        /// <summary>
        /// TController and TResult cannot be inferred from the arguments, so callers must give all
        /// three type arguments. The constraint requires TController's result type to be TResult.
        /// Besides the blocking action's kind, uniqueness and source, a caller may ask that the popup's exit be kept
        /// in the popup history, that the game's logo be hidden while it is open, who closes it, which button's
        /// command opened it and whether it blocks; some callers name the blocking action's kind
        /// blockActionCommandType.
        /// </summary>
        Task<TResult> OpenPopupAsync<TController, TParameters, TResult>(
            TParameters parameters,
            CancellationToken token,
            BlockingActionCommandType commandType = BlockingActionCommandType.Any,
            bool isUnique = true,
            BlockingActionSource source = BlockingActionSource.None,
            bool storeExitInHistory = false,
            bool hideGameLogo = false,
            BlockingActionSource closingSource = BlockingActionSource.None,
            BlockingActionCommandType sourceButtonCommand = BlockingActionCommandType.Any,
            BlockingActionCommandType blockActionCommandType = BlockingActionCommandType.Any,
            bool shouldBlock = false)
            where TController : ControllerWithResultBase<TResult>;
    }
}
