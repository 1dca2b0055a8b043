using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.ReTrigger
{
    /// <summary>The re-trigger's popup of the separate popups (more free spins won during them), closed by its button or after its idle.</summary>
    public class SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonPopupController : FreeSpinsSeparatePopupController
    {
        public SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder,
            FreeSpinsPopupDto data)
            : base(controlFactory, stageHolder, data)
        {
        }
    }

    /// <summary>Opens the re-trigger's popup, closed by its button or after its idle, with the last spin's free spins.</summary>
    public class SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonController : IFreeSpinReTriggerPopupController
    {
        private readonly IMachineOpenPopupManager _popupManager;
        private readonly FreeSpinsPopupDataProvider _dataProvider;

        public SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
        }

        public Task ShowPopupAsync(CancellationToken token) =>
            _popupManager.OpenPopupAsync<SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonPopupController, FreeSpinsPopupDto, Unit>(
                _dataProvider.GetPopupData(SeparatePopupsFreeSpinsReTriggerController.ReTriggerPopupId, true), token);
    }
}
