/*
 * Scene side of the wheel popup: InitializeComponents caches the wheel and effect objects and the
 * total bet, and ShowAsync then fills each sector with its state, coin value or jackpot value and
 * hooks the start button. RotateAsync plays the click, disables the button and starts the spin
 * effect; the controller callbacks replay the click on each sector change and reset the spin
 * effect on stop, and WinAsync and HideAsync finish the sequence. InitializeComponents must run
 * before ShowAsync, and ShowAsync before RotateAsync, because _button is only assigned when the
 * button is hooked.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using Evtero.Utils;
using ZALVETIA.Common.UI;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using Slots.Common.Utils;
using Evtero.Scene.V2.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    public class Slot177WheelOfFortunePopupScene : IWheelOfFortuneClickedPopupScene
    {
        private const int OnFrontDrawOrder = 20;

        private SceneObject _winSound;
        private SceneObject _winSparcle;
        private SceneObject _clickSound;
        private SceneObject _sceneObject;
        private SceneObject _spinEffect;
        private BitmapTextSceneObject _jackpotValue;
        private Button _button;
        private long _totalBet;

        private readonly bool _isJackpotWon;

        private Slot177WheelStateProvider _stateProvider;
        private readonly IList<ScatterInfo> _sectorList;

        public event Action OnButtonClicked;
        public SceneObject Wheel { get; private set; }

        public Slot177WheelOfFortunePopupScene(IList<ScatterInfo> sectorList, bool isJackpotWon)
        {
            _sectorList = sectorList;
            _isJackpotWon = isJackpotWon;
        }

        public void InitializeComponents(SceneObject sceneObject, long totalBet)
        {
            _sceneObject = sceneObject;
            _totalBet = totalBet;

            Wheel = sceneObject.FindById<SceneObject>("wheel");
            _winSound = sceneObject.FindById<SceneObject>("win_sound");
            _winSparcle = sceneObject.FindById<SceneObject>("win_sparkle");
            _clickSound = sceneObject.FindById<SceneObject>("click_sound");
            _spinEffect = sceneObject.FindById<SceneObject>("spin_effect");
            _jackpotValue = sceneObject.FindById<BitmapTextSceneObject>("jp_value");
        }

        private void InitializeButton()
        {
            _button = _sceneObject.FindById<Button>("start_button");
            // The scene's event delegate is captured here; the popup subscribes just before
            // calling ShowAsync, so its relay is included.
            _button.Clicked += OnButtonClicked;
        }

        private void InitializeFields()
        {
            // The provider's prize list is built from the multipliers, so provider indices match
            // sector indices.
            _stateProvider = new Slot177WheelStateProvider(_sectorList.Select(x => x.ProgressiveMultiplier).ToList());

            for (var sector = 0; sector < _sectorList.Count; sector++)
            {
                var state = _stateProvider.GetState(sector);
                var sectorSceneObject = _sceneObject.FindById($"sector_{sector}");
                sectorSceneObject.PostStateMachineEvent(state);
                if (_stateProvider.IsCoinsWin(sector))
                {
                    var coinsIndex = _stateProvider.GetCoinsIndex(sector);
                    // The label is chosen by coin tier, for example value_2 for a top-tier sector,
                    // and the amount is shown in shortened form.
                    sectorSceneObject.FindById<BitmapTextSceneObject>($"value_{coinsIndex}").TextRenderer.Text =
                        GetCoinsValueForSector(sector).ToShortenedStringEx();
                }
                else
                {
                    // Every non-coin sector is drawn in front of the others.
                    sectorSceneObject.DrawOrder = OnFrontDrawOrder;

                    if (state == "platinum")
                    {
                        // Jackpot multipliers are negative, so the absolute value is shown: a
                        // multiplier of -50 with a total bet of 200 and no jackpot won gives
                        // -10000, displayed as 10000 with separators.
                        var value = Math.Abs(GetCoinsValueForSector(sector));
                        _jackpotValue.TextRenderer.Text = value.ToCommaSeparatedString();
                    }
                }
            }
        }

        private long GetCoinsValueForSector(int sector)
        {
            // With a jackpot won the multiplier is used as is; otherwise it is scaled by the total
            // bet, and the cast truncates toward zero, so 2.5 × 3 gives 7.
            return (long)(_sectorList[sector].ProgressiveMultiplier * (_isJackpotWon ? 1 : _totalBet));
        }

        public Task ShowAsync()
        {
            InitializeFields();
            InitializeButton();
            return Task.CompletedTask;
        }

        public Task ExecuteActionBeforeRotateAsync()
        {
            return Task.CompletedTask;
        }

        public async Task RotateAsync()
        {
            // Posting "default" before "play" restarts the click sound even if it is still
            // playing.
            _clickSound.PostStateMachineEvent("default");
            _clickSound.PostStateMachineEvent("play");
            await _button.PostStateMachineEventAsync("dis");
            _spinEffect.PostStateMachineEvent("anim");
        }

        public void WheelControllerSectorChanged(int sector)
        {
            _clickSound.PostStateMachineEvent("default");
            _clickSound.PostStateMachineEvent("play");
        }

        public void WheelControllerWheelStopped()
        {
            _spinEffect.PostStateMachineEvent("default");
        }

        public Task WinAsync()
        {
            _winSound.PostStateMachineEvent("play");
            return _winSparcle.PostStateMachineEventAsync("play");
        }

        public Task HideAsync()
        {
            return _sceneObject.PostStateMachineEventAsync("hide");
        }

        public void Dispose()
        {
            // The button is null until ShowAsync has run.
            if (_button != null)
            {
                _button.Clicked -= OnButtonClicked;
            }
        }
    }
}
