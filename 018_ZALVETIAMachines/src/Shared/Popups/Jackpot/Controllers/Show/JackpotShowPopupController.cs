using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.BlockingAction;
using Slots.Common.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Show
{
    /// <summary>
    /// Shows a jackpot popup type's popups through the machine's popup manager, each by the popup controller
    /// TController made with the won jackpot, as a blocking popup of the machine.
    /// </summary>
    public class JackpotShowPopupController<TController> : IJackpotShowPopupController
        where TController : ControllerWithResultBase<Unit>
    {
        private readonly IMachineOpenPopupManager _popupManager;

        public JackpotShowPopupController(string popupType, IMachineOpenPopupManager popupManager)
        {
            PopupType = popupType;
            _popupManager = popupManager;
        }

        public string PopupType { get; }

        public Task ShowPopupAsync(JackpotPopupDto popupDto, CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<TController, JackpotPopupDto, Unit>(popupDto, token, BlockingActionCommandType.Popup,
                false, BlockingActionSource.Machine);
        }
    }
}
