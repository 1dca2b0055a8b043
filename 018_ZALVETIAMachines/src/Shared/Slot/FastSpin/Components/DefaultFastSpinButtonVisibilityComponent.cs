/*
 * Creates the fast spin button inside the scene's container found by the holder id, then shows it
 * and sets its highlight from the player's choice. When general free spins start the button is
 * hidden, and when they stop it is shown again. Every change of the player's choice updates the
 * highlight. ShowButton and HideButton are virtual, and both do nothing until the controller has
 * made the button's scene.
 */
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Components
{
    /// <summary>
    /// Puts the fast spin button in its holder of the slot's scene (by the holder's id) as the slot starts and shows
    /// it, its highlight following the player's choice; it is hidden while free spins play and shown again at their
    /// end (a machine adds its own gates to <see cref="ShowButton"/>).
    /// </summary>
    public class DefaultFastSpinButtonVisibilityComponent : SlotComponent
    {
        private readonly string _holderName;
        private readonly IStageHolder _stageHolder;
        private readonly FastSpinHighlightController _highlightController;
        private readonly FastSpinButtonController _controller;
        private readonly ISlotSceneProvider _sceneProvider;

        public DefaultFastSpinButtonVisibilityComponent(string holderName, IStageHolder stageHolder, IEventAggregator eventAggregator,
            FastSpinHighlightController highlightController, IGameStateMachine stateMachine, FastSpinDataProvider fastSpinDataProvider,
            FastSpinButtonController controller, IConditionProvider conditionProvider, ISlotSceneProvider sceneProvider)
        {
            _holderName = holderName;
            _stageHolder = stageHolder;
            _highlightController = highlightController;
            _controller = controller;
            _sceneProvider = sceneProvider;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.SlotState.StartGeneralFreeSpins += OnFreeSpinsStarted;
            MachineEnvironment.SlotState.StopGeneralFreeSpins += OnFreeSpinsEnded;
            _controller.FastSpinChanged += OnFastSpinChanged;
        }

        /// <summary>
        /// Initialize is async void, so the button is shown only after the controller has tried to
        /// make it; if no holder is found or no art is made, ResourcesInitialized stays false and
        /// ShowButton returns at once.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            var holder = _sceneProvider.SlotScene.FindById<ContainerNode>(_holderName);
            // The controller keeps this stage token and uses it both while loading the art and
            // while it waits for the player's confirmation.
            await _controller.InitializeAsync(holder, _stageHolder.CurrentStage.StageCancellationToken);
            ShowButton();
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.SlotState.StartGeneralFreeSpins -= OnFreeSpinsStarted;
            MachineEnvironment.SlotState.StopGeneralFreeSpins -= OnFreeSpinsEnded;
            _controller.FastSpinChanged -= OnFastSpinChanged;
            base.Unsubscribe();
        }

        /// <summary>
        /// The holder is made visible before the highlight is set, and the highlight node is looked
        /// up inside the button's scene.
        /// </summary>
        protected virtual void ShowButton()
        {
            if (!_controller.ResourcesInitialized)
            {
                return;
            }
            _controller.ButtonScene.Visible = true;
            _highlightController.Highlight(_controller.ButtonScene, _controller.IsFastSpin);
        }

        protected virtual void HideButton()
        {
            if (_controller.ResourcesInitialized)
            {
                _controller.ButtonScene.Visible = false;
            }
        }

        /// <summary>
        /// The spin response is not read here; only the start and the stop of general free spins
        /// matter.
        /// </summary>
        private void OnFreeSpinsStarted(SpinResponse response)
        {
            HideButton();
        }

        private void OnFreeSpinsEnded(SpinResponse response)
        {
            ShowButton();
        }

        /// <summary>
        /// ButtonScene can still be null if the choice changes before the button is made; Highlight
        /// then does nothing, because it checks the scene for null.
        /// </summary>
        private void OnFastSpinChanged(bool isFastSpin)
        {
            _highlightController.Highlight(_controller.ButtonScene, isFastSpin);
        }
    }
}
