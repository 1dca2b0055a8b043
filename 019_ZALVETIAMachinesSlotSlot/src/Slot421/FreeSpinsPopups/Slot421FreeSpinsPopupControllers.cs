using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FreeSpinsPopups
{
    /// <summary>The re-trigger's popup (more free spins won during them), closed after its idle.</summary>
    public class Slot421FreeSpinsReTriggerAutoClosePopupController : FreeSpinsSeparatePopupController
    {
        public Slot421FreeSpinsReTriggerAutoClosePopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, FreeSpinsPopupDto data)
            : base(controlFactory, stageHolder, data)
        {
        }
    }

    /// <summary>Opens the re-trigger's popup with the last spin's free spins.</summary>
    public class Slot421FreeSpinsReTriggerAutoCloseController : IFreeSpinReTriggerPopupController
    {
        private readonly IMachineOpenPopupManager _popupManager;
        private readonly FreeSpinsPopupDataProvider _dataProvider;

        public Slot421FreeSpinsReTriggerAutoCloseController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
        }

        public Task ShowPopupAsync(CancellationToken token) =>
            _popupManager.OpenPopupAsync<Slot421FreeSpinsReTriggerAutoClosePopupController, FreeSpinsPopupDto, Unit>(
                _dataProvider.GetPopupData(SeparatePopupsFreeSpinsReTriggerController.ReTriggerPopupId, false), token);
    }

    /// <summary>The super free spins' start popup, closed after its idle.</summary>
    public class Slot421SuperFreeSpinsTriggerPopupController : FreeSpinsSeparatePopupController
    {
        public Slot421SuperFreeSpinsTriggerPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, FreeSpinsPopupDto data)
            : base(controlFactory, stageHolder, data)
        {
        }
    }

    /// <summary>Opens the super free spins' start popup (its scene's id invented: no file gives it) with the last spin's free spins.</summary>
    public class Slot421SuperFreeSpinsTriggerAutoCloseController : ISuperFreeSpinStartPopupController
    {
        public const string SuperStartPopupId = "start_super_freespins";

        private readonly IMachineOpenPopupManager _popupManager;
        private readonly FreeSpinsPopupDataProvider _dataProvider;

        public Slot421SuperFreeSpinsTriggerAutoCloseController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
        }

        public Task ShowPopupAsync(CancellationToken token) =>
            _popupManager.OpenPopupAsync<Slot421SuperFreeSpinsTriggerPopupController, FreeSpinsPopupDto, Unit>(
                _dataProvider.GetPopupData(SuperStartPopupId, false), token);
    }

    /// <summary>
    /// The machine's free spins' start: the re-trigger's popup for more won during them, the super free spins' popup
    /// where the spin's free spins are super ones, else the start (or re-trigger) popup of the decorator it wraps.
    /// </summary>
    public class Slot421FreeSpinsTriggerPopupControllerDecorator : IFreeSpinStartPopupController
    {
        private readonly IConditionProvider _conditionProvider;
        private readonly IFreeSpinReTriggerPopupController _reTrigger;
        private readonly FreeSpinsStartReTriggerPopupControllerDecorator _start;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ISuperFreeSpinStartPopupController _superStart;

        public Slot421FreeSpinsTriggerPopupControllerDecorator(IConditionProvider conditionProvider, IFreeSpinReTriggerPopupController reTrigger,
            FreeSpinsStartReTriggerPopupControllerDecorator start, IResponseProvider<Slot421MaasSpinModel> responseProvider,
            ISuperFreeSpinStartPopupController superStart)
        {
            _conditionProvider = conditionProvider;
            _reTrigger = reTrigger;
            _start = start;
            _responseProvider = responseProvider;
            _superStart = superStart;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            if (_conditionProvider.GetCondition<ICondition>("IsFreeSpinsReTrigger").IsSatisfied())
                return _reTrigger.ShowPopupAsync(token);
            if (_responseProvider.Current?.FreeSpinMode == Slot421FreeSpinModeEnum.SuperFreeSpins)
                return _superStart.ShowPopupAsync(token);
            return _start.ShowPopupAsync(token);
        }
    }
}
