using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups
{
    /// <summary>
    /// A free spins popup of the separate popups' structure, opened by the machine's popup manager with the last
    /// spin's data: its scene's id and whether its closing structure closes it by its button.
    /// </summary>
    public abstract class SeparatePopupsFreeSpinsController
    {
        private readonly IMachineOpenPopupManager _popupManager;
        private readonly FreeSpinsPopupDataProvider _dataProvider;
        private readonly PopupClosingStructureType _closingStructureType;

        protected SeparatePopupsFreeSpinsController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider,
            PopupClosingStructureType closingStructureType)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
            _closingStructureType = closingStructureType;
        }

        protected abstract string PopupId { get; }

        /// <summary>The structures whose popups have a button to close them; the others close after their idle.</summary>
        protected bool ClosesByButton => _closingStructureType is PopupClosingStructureType.ButtonClose
            or PopupClosingStructureType.AutoCloseWithButton or PopupClosingStructureType.PopupsHaveExitButtons;

        public Task ShowPopupAsync(CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<FreeSpinsSeparatePopupController, FreeSpinsPopupDto, Unit>(
                _dataProvider.GetPopupData(PopupId, ClosesByButton), token);
        }
    }

    /// <summary>The start of free spins (or, where its module says so, more won during them: the re-trigger's scene).</summary>
    public class SeparatePopupsFreeSpinsStartController : SeparatePopupsFreeSpinsController, IFreeSpinStartPopupController
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly bool _showsReTrigger;

        public SeparatePopupsFreeSpinsStartController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider,
            IResponseProvider<SpinResponse> responseProvider, PopupClosingStructureType closingStructureType, bool showsReTrigger = false)
            : base(popupManager, dataProvider, closingStructureType)
        {
            _responseProvider = responseProvider;
            _showsReTrigger = showsReTrigger;
        }

        protected override string PopupId => _showsReTrigger && _responseProvider.Current?.FreeSpins is { IsBegin: false }
            ? SeparatePopupsFreeSpinsReTriggerController.ReTriggerPopupId
            : "start_freespins";
    }

    /// <summary>The start of free spins whose popup closes by its button or after its idle.</summary>
    public class SeparatePopupsFreeSpinsStartAutoCloseWithButtonController : SeparatePopupsFreeSpinsStartController
    {
        public SeparatePopupsFreeSpinsStartAutoCloseWithButtonController(IMachineOpenPopupManager popupManager,
            FreeSpinsPopupDataProvider dataProvider, IResponseProvider<SpinResponse> responseProvider)
            : base(popupManager, dataProvider, responseProvider, PopupClosingStructureType.AutoCloseWithButton)
        {
        }
    }

    /// <summary>More free spins won during free spins.</summary>
    public class SeparatePopupsFreeSpinsReTriggerController : SeparatePopupsFreeSpinsController, IFreeSpinReTriggerPopupController
    {
        public const string ReTriggerPopupId = "retrigger_freespins";

        public SeparatePopupsFreeSpinsReTriggerController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider,
            PopupClosingStructureType closingStructureType)
            : base(popupManager, dataProvider, closingStructureType)
        {
        }

        protected override string PopupId => ReTriggerPopupId;
    }

    /// <summary>The end of free spins, with their total win or with none.</summary>
    public class SeparatePopupsFreeSpinsEndController : SeparatePopupsFreeSpinsController, IFreeSpinEndPopupController
    {
        private readonly bool _withWin;

        public SeparatePopupsFreeSpinsEndController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider,
            PopupClosingStructureType closingStructureType, bool withWin)
            : base(popupManager, dataProvider, closingStructureType)
        {
            _withWin = withWin;
        }

        protected override string PopupId => _withWin ? "end_freespins" : "end_freespins_nowin";
    }

    /// <summary>The end of free spins: the popup with their win where they won, else the one with none.</summary>
    public class SeparatePopupsFreeSpinsEndSelector : IFreeSpinEndPopupController
    {
        private readonly Autofac.Features.Indexed.IIndex<bool, SeparatePopupsFreeSpinsEndController> _popups;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slots.Common.IEventAggregator _eventAggregator;

        public SeparatePopupsFreeSpinsEndSelector(Autofac.Features.Indexed.IIndex<bool, SeparatePopupsFreeSpinsEndController> popups,
            IResponseProvider<SpinResponse> responseProvider, Slots.Common.IEventAggregator eventAggregator)
        {
            _popups = popups;
            _responseProvider = responseProvider;
            _eventAggregator = eventAggregator;
        }

        /// <summary>The end popup shown; the slot told once it has closed.</summary>
        public async Task ShowPopupAsync(CancellationToken token)
        {
            await _popups[_responseProvider.Current.FreeSpinsAmount > 0].ShowPopupAsync(token);
            _eventAggregator.SendMessage<Events.EndFreeSpinsPopupEvents.Closed>();
        }
    }
}
