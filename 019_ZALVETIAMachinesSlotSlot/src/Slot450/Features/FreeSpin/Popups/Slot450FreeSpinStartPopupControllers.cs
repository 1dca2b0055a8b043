using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups
{
    /// <summary>The start popup of free spins that the reels triggered.</summary>
    public interface ISlot450FreeSpinStartPopupController : IFreeSpinStartPopupController
    {
    }

    /// <summary>The start popup of free spins that the wheel triggered.</summary>
    public interface ISlot450WheelFreeSpinStartPopupController : IFreeSpinStartPopupController
    {
    }

    /// <summary>
    /// Opens the free spins' trigger popup with the current popup data, as the wheel's trigger controller opens its
    /// own.
    /// </summary>
    public class Slot450FreeSpinsTriggerAutoCloseWithButtonController : ISlot450FreeSpinStartPopupController
    {
        private readonly Slot450StartFreeSpinsPopupDataProvider _dataProvider;
        private readonly IMachineOpenPopupManager _popupManager;

        public Slot450FreeSpinsTriggerAutoCloseWithButtonController(Slot450StartFreeSpinsPopupDataProvider dataProvider,
            IMachineOpenPopupManager popupManager)
        {
            _dataProvider = dataProvider;
            _popupManager = popupManager;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<Slot450FreeSpinsTriggerPopupController, Slot450StartFreeSpinsPopupDto, Unit>(
                _dataProvider.GetPopupData(), token, BlockingActionCommandType.PlayFromUILevelUp, true, BlockingActionSource.Icm);
        }
    }

    /// <summary>The free spins' start popup: the wheel's where the last spin played a wheel, else the reels'.</summary>
    public class Slot450FreeSpinsTriggerPopupControllerDecorator : IFreeSpinStartPopupController
    {
        private readonly ISlot450WheelFreeSpinStartPopupController _wheelController;
        private readonly ISlot450FreeSpinStartPopupController _controller;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;

        public Slot450FreeSpinsTriggerPopupControllerDecorator(ISlot450WheelFreeSpinStartPopupController wheelController,
            ISlot450FreeSpinStartPopupController controller, IResponseProvider<Slot450MaasSpinModel> responseProvider)
        {
            _wheelController = wheelController;
            _controller = controller;
            _responseProvider = responseProvider;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            return _responseProvider.Current?.PlayedWheel != null
                ? _wheelController.ShowPopupAsync(token)
                : _controller.ShowPopupAsync(token);
        }
    }
}
