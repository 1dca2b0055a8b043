using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure
{
    /// <summary>
    /// The re-spins' start popup of the single structure, opened by the machine's popup manager through the closing
    /// controller its module registers, with the re-spins the last spin gave.
    /// </summary>
    public class SingleStructureReSpinsStartController<TCloseController> : IReSpinsStartPopupController
        where TCloseController : ControllerWithResultBase<Unit>
    {
        private readonly IMachineOpenPopupManager _popupManager;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public SingleStructureReSpinsStartController(IMachineOpenPopupManager popupManager, IResponseProvider<SpinResponse> responseProvider)
        {
            _popupManager = popupManager;
            _responseProvider = responseProvider;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<TCloseController, StartReSpinPopupDto, Unit>(
                new StartReSpinPopupDto(_responseProvider.Current?.ReSpinCount ?? 0), token);
        }
    }
}
