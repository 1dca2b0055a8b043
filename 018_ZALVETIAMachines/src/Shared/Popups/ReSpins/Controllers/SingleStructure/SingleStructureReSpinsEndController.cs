using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure
{
    /// <summary>
    /// The re-spins' end popup, as the start's is opened: by the machine's popup manager, with the data the machine's
    /// end popup data provider gives.
    /// </summary>
    public class SingleStructureReSpinsEndController<TCloseController> : IReSpinsEndPopupController
        where TCloseController : ControllerWithResultBase<Unit>
    {
        private readonly IMachineOpenPopupManager _popupManager;
        private readonly IEndReSpinsPopupDataProvider _dataProvider;

        public SingleStructureReSpinsEndController(IMachineOpenPopupManager popupManager, IEndReSpinsPopupDataProvider dataProvider)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<TCloseController, EndReSpinPopupDto, Unit>(_dataProvider.GetPopupData(), token);
        }
    }
}
