using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Slots.Common.BlockingAction;
using Slots.Common.Controllers;

namespace ZALVETIA.Machines.Shared.Popups
{
    /// <summary>
    /// Opens a machine's popup: its controller made by the machine's scope with the popup's parameters, initialized,
    /// started and waited on to its result, then disposed (the controllers are registered externally owned). A
    /// cancelled token stops it. The blocking action's kind, uniqueness, blocking, source, closing source and button
    /// command, the exit's history and the logo's hiding are the lobby's popup queue's, which the machine does not run.
    /// </summary>
    public class MachineOpenPopupManager : IMachineOpenPopupManager
    {
        private readonly ILifetimeScope _scope;

        public MachineOpenPopupManager(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<TResult> OpenPopupAsync<TController, TParameters, TResult>(TParameters parameters, CancellationToken token,
            BlockingActionCommandType commandType = BlockingActionCommandType.Any, bool isUnique = true,
            BlockingActionSource source = BlockingActionSource.None, bool storeExitInHistory = false, bool hideGameLogo = false,
            BlockingActionSource closingSource = BlockingActionSource.None,
            BlockingActionCommandType sourceButtonCommand = BlockingActionCommandType.Any,
            BlockingActionCommandType blockActionCommandType = BlockingActionCommandType.Any, bool shouldBlock = false)
            where TController : ControllerWithResultBase<TResult>
        {
            var controller = _scope.Resolve<TController>(new TypedParameter(typeof(TParameters), parameters));
            try
            {
                await controller.InitializeAsync();
                token.ThrowIfCancellationRequested();
                controller.Start();
                using (token.Register(controller.Stop))
                {
                    var closed = await Task.WhenAny(controller.ResultTask, Task.Delay(Timeout.Infinite, token));
                    token.ThrowIfCancellationRequested();
                    return await (Task<TResult>)closed;
                }
            }
            finally
            {
                controller.Dispose();
            }
        }
    }
}
