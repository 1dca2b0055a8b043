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
        /// </summary>
        Task<TResult> OpenPopupAsync<TController, TParameters, TResult>(
            TParameters parameters,
            CancellationToken token,
            BlockingActionCommandType commandType = BlockingActionCommandType.Any,
            bool isUnique = true,
            BlockingActionSource source = BlockingActionSource.None)
            where TController : ControllerWithResultBase<TResult>;
    }
}
