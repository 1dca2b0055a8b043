/*
 * Shows the free-spins pick, with an optional feature-blast overlay. Initialize hooks the
 * boostOpen object's default and show states. When the default state finishes and the blast is
 * active, the buttons are locked and the overlay is shown. When the show state finishes, the
 * buttons are unlocked and the per-button boost numbers appear. A pick then plays win and dim
 * animations, waits ShowItemDuration and reports the result through Finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.Slot.Slot151.Config;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    internal class Slot151ScatterPopup : AbstractScatterPopup
    {
        private SceneObject _blastObject;
        private readonly bool _isFeatureBlastActive;
        private readonly Slot151Config _slotConfig;
        protected readonly CancellationTokenSource _cancellationToken;

        public Slot151ScatterPopup(
             ScatterGameRequestAsync scatterGameRequest,
             IResourceFactory resourceFactory,
             long totalBet,
             ScatterPopupConfigurationDto dto,
             CancellationTokenSource cancellationToken,
             Slot151Config slotConfig,
             bool isFeatureBlastActive,
             SceneVersion version) : base(scatterGameRequest, resourceFactory, totalBet, dto, version)
        {
            _cancellationToken = cancellationToken;
            _slotConfig = slotConfig;
            _isFeatureBlastActive = isFeatureBlastActive;
        }

        public override void Initialize()
        {
            base.Initialize();
            _blastObject = Scene.FindById("boostOpen") as SceneObject;
            _blastObject.StateMachine.FindStateById("default").EnterAction.Done += OnLoaded;
            _blastObject.StateMachine.FindStateById("show").EnterAction.Done += OnShowed;
            if (Utils.IsIPad)
            {
                // On iPad the whole popup scene is drawn at three quarters of its size.
                Scene.GetTransformModel().Scale = new Vector2D(0.75f, 0.75f);
            }
        }

        protected void OnLoaded()
        {
            // Detached on its first run, so re-entering the default state does not repeat the
            // blast setup.
            _blastObject.StateMachine.FindStateById("default").EnterAction.Done -= OnLoaded;
            if (_isFeatureBlastActive)
            {
                // The buttons stay untouchable until the show state finishes and OnShowed unlocks
                // them, so no pick can happen during the overlay animation.
                for (int i = 0; i < _buttons.Length; i++)
                {
                    _buttons[i].SetIsTouchable(false);
                }
                _blastObject.PostStateMachineEvent("show");
            }
        }

        protected void OnShowed()
        {
            // Unlocks every button whether or not the blast is active.
            for (int i = 0; i < _buttons.Length; i++)
            {
                _buttons[i].SetIsTouchable(true);
            }
            if (_isFeatureBlastActive)
            {
                for (int i = 0; i < _buttons.Length; i++)
                {
                    // Expects one boost_num label per button, with ids from boost_num0 up to one
                    // less than the button count.
                    Scene.FindById<SceneObject>($"boost_num{i}").PostStateMachineEvent("show");
                }
            }
        }
        
        protected override void OnEmptyResponse()
        {
            throw new InvalidOperationException("No server response.");
        }

        protected override void ParseResponse(ScatterResponse response)
        {
            _gameSelected.Type = FeaturedType.FreeSpins;
            // The win reported is the selected option's free-spin count, not a coin amount.
            _gameSelected.TotalWin = _gameSelected.SelectedInfo.FreeSpinCount;
        }

        protected override async Task OnButtonSelected(int index)
        {
            // Base handling runs first, and the animations below play only after it completes.
            await base.OnButtonSelected(index);
            if (_isFeatureBlastActive)
            {
                for (int i = 0; i < _buttons.Length; i++)
                {
                    Scene.FindById<SceneObject>($"boost_num{i}").PostStateMachineEvent(i == index ? "win" : "dim");
                }
            }
            // The chosen button's up animation is awaited before any label or button changes.
            await _buttons[index].PostStateMachineEventAsync("up");
            if (_isFeatureBlastActive)
            {
                for (int i = 0; i < _buttons.Length; i++)
                {
                    _buttons[i].FindById<SceneObject>("fs_num").PostStateMachineEvent("hide");
                }
            }
            // With seven buttons and index 2, button 2 gets win and buttons 0, 1 and 3 to 6 get
            // dim.
            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i != index)
                {
                    (_buttons[i] as SceneObject).PostStateMachineEvent("dim");
                }
                else
                {
                    (_buttons[i] as SceneObject).PostStateMachineEvent("win");
                }
            }
            // The pause uses the environment's cancellation source, and Finished is reached only
            // after the wait completes.
            await GameTimer.Wait(_slotConfig.ShowItemDuration, null, _cancellationToken.Token);            
            Finished(_gameSelected);
        }
    }
}
