using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.FreeSpins
{
    /// <summary>
    /// The free spins' selection popup: the free spins won and a button for each free spins' mode, from the first,
    /// 0, while the scene holds one; the pressed button's mode closes it. Its scene and node ids are invented (no file
    /// gives them).
    /// </summary>
    [SlotResource("slot/popups/select_freespins/scene.object")]
    public class Slot384FreeSpinsSelectorPopup : PopupV3Layout<int>
    {
        private const string FreeSpinsTextId = "freespins_text";
        private const string ModeButtonId = "mode_{0}_button";

        private readonly List<ButtonNode> _modeButtons = new List<ButtonNode>();
        private TextBlockRendererNode _freeSpinsText;

        public Slot384FreeSpinsSelectorPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>Only a mode's button closes it.</summary>
        public override bool OnNavigateBack() => false;

        public void SetFreeSpins(int freeSpinsCount)
        {
            if (_freeSpinsText != null)
                _freeSpinsText.TextRenderer.Text = freeSpinsCount.ToString();
        }

        protected override void InitializeComponents()
        {
            _freeSpinsText = _sceneObject.FindById<TextBlockRendererNode>(FreeSpinsTextId);
            for (var mode = 0; _sceneObject.FindById<ButtonNode>(string.Format(ModeButtonId, mode)) is { } button; mode++)
            {
                var selected = mode;
                button.Clicked += () => Select(selected);
                _modeButtons.Add(button);
            }
        }

        private void Select(int mode)
        {
            // Every button off first, so that a second press chooses nothing more.
            _modeButtons.ForEach(b => b.Disabled = true);
            Close(mode);
        }
    }

    /// <summary>Shows the selection popup over the slot with the free spins won; its result is the mode chosen.</summary>
    public class Slot384SeparatePopupsFreeSpinsSelectorPopupController : ControllerWithResultBase<int>
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly FreeSpinsPopupDto _data;
        private Slot384FreeSpinsSelectorPopup _popup;

        public Slot384SeparatePopupsFreeSpinsSelectorPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, FreeSpinsPopupDto data)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
            _data = data;
        }

        protected override async Task OnInitializeAsync()
        {
            _popup = await _controlFactory.CreateAndInitializeAsync<Slot384FreeSpinsSelectorPopup>(_stageHolder.CurrentStage.StageCancellationToken);
            _popup.SetFreeSpins(_data.FreeSpinsCount);
        }

        protected override async void OnStart()
        {
            try
            {
                Complete(await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken));
            }
            catch (OperationCanceledException)
            {
            }
        }

        protected override void OnStop()
        {
            _popup?.Close();
        }

        protected override void OnDispose()
        {
            _popup?.Dispose();
        }
    }

    /// <summary>
    /// The free spins' start: the selection popup, whose chosen mode the selection provider keeps for the mode's
    /// request that the server names next, sent as the popup closes (its answer, not a spin, begins the free spins in
    /// that mode before the first free spin is asked).
    /// </summary>
    public class Slot384FreeSpinsStartSelectionController : IFreeSpinStartPopupController
    {
        public const string SelectionPopupId = "select_freespins";

        private readonly IMachineOpenPopupManager _popupManager;
        private readonly FreeSpinsPopupDataProvider _dataProvider;
        private readonly ISlot384FreeSpinSelectionProvider _selectionProvider;
        private readonly IMaasRequestRouteConfiguration _routes;
        private readonly IMaasRequestDtoConfiguration _dtos;

        public Slot384FreeSpinsStartSelectionController(IMachineOpenPopupManager popupManager, FreeSpinsPopupDataProvider dataProvider,
            ISlot384FreeSpinSelectionProvider selectionProvider, IMaasRequestRouteConfiguration routes, IMaasRequestDtoConfiguration dtos)
        {
            _popupManager = popupManager;
            _dataProvider = dataProvider;
            _selectionProvider = selectionProvider;
            _routes = routes;
            _dtos = dtos;
        }

        public async Task ShowPopupAsync(CancellationToken token)
        {
            _selectionProvider.UserSelection = await _popupManager.OpenPopupAsync<Slot384SeparatePopupsFreeSpinsSelectorPopupController, FreeSpinsPopupDto, int>(
                _dataProvider.GetPopupData(SelectionPopupId, true), token);
            if (_routes.NextRoute == Slot384MaasRequestConfiguration.SelectFreeSpinModeRoute)
                await _routes.ExecuteAsync(_routes.NextRoute, _dtos.CreateDto(_routes.NextRoute), token);
        }
    }

    /// <summary>384's free spins counter: the common counter over the counter's config the indicator's module registers.</summary>
    public class Slot384CustomFreeSpinsIndicatorController : CustomFreeSpinsIndicatorController
    {
        public Slot384CustomFreeSpinsIndicatorController(ISlotSceneProvider sceneProvider, ICustomFreeSpinsIndicatorConfig config)
            : base(sceneProvider, config)
        {
        }
    }
}
