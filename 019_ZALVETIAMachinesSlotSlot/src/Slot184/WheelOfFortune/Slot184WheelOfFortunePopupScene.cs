/*
 * Drives the wheel-of-fortune popup scene for jackpot scatters. InitializeComponents must run
 * before any other member: it finds the wheel, the sound objects and four jackpot texts, and fills
 * each text with that jackpot's prize. That prize is the scatter multiplier's size times the total
 * bet plus the pool. Showing, rotating and sector changes post state events to the wheel and sound
 * objects. WinAsync plays the win animations and highlights the chosen jackpot. HideAsync plays
 * the wheel's hide animation through the launcher, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot184.WheelOfFortune
{
    internal class Slot184WheelOfFortunePopupScene : ZALVETIA.Machines.Slot.Slot.Slot134.Scatter.IWheelOfFortunePopupScene,
        IDisposable
    {
        /// <summary>
        /// Number of jackpot_N objects the scene must contain.
        /// </summary>
        private const int JackpotsCount = 4;
        private const int OneSecondDelay = 1000;

        private readonly SpinResult _spinResult;
        private readonly ScatterResponse _scatterResponse;
        private readonly Slot184CustomGameConfig _customGameConfig;

        private SceneObject _click0;
        private SceneObject _winSound;
        private SceneObject _backgroundSound;
        private SceneObject _startRotateWheelSound;
        private SceneObject _enterWheelSound;

        private SceneObject _sceneObject;
        private long _totalBet;
        private List<BitmapTextSceneObject> _jackpotTextsList;
        private ActionLauncher _actionLauncher;

        public Slot184WheelOfFortunePopupScene(ScatterResponse scatterResponse, SpinResult spinResult,
            Slot184CustomGameConfig customGameConfig)
        {
            _scatterResponse = scatterResponse;
            _spinResult = spinResult;
            _customGameConfig = customGameConfig;
        }

        public SceneObject Wheel
        {
            get;
            private set;
        }

        public void InitializeComponents(SceneObject sceneObject, long totalBet)
        {
            _jackpotTextsList = new List<BitmapTextSceneObject>();
            _totalBet = totalBet;
            _sceneObject = sceneObject;
            Wheel = sceneObject.FindById<SceneObject>("wheel");
            _click0 = sceneObject.FindById<SceneObject>("click_sound");
            _winSound = sceneObject.FindById<SceneObject>("win_sound");
            _backgroundSound = sceneObject.FindById<SceneObject>("sound_background");
            _startRotateWheelSound = sceneObject.FindById<SceneObject>("sound_btn_start");
            _enterWheelSound = sceneObject.FindById<SceneObject>("sound_vo_jackpots_wheel");

            // Each jackpot_i needs a text child. Text i shows the jackpot at position i of the
            // stage's configured list, so that list needs at least JackpotsCount ids.
            for (var i = 0; i < JackpotsCount; i++)
            {
                var jackpot = sceneObject.FindById($"jackpot_{i}");
                _jackpotTextsList.Add(jackpot.FindById<BitmapTextSceneObject>("text"));
            }

            InitCoinsFields();
            // The launcher is created last, and HideAsync depends on it.
            _actionLauncher = new ActionLauncher(sceneObject.Game.FramePulse);
        }

        private void InitCoinsFields()
        {
            var gameStage = _spinResult.gameStage;
            var progressiveJackpotIds = _customGameConfig.ProgressiveJackpots[gameStage];
            for (var index = 0; index < _jackpotTextsList.Count; index++)
            {
                var coinsValue = Math.Abs(GetCoinsValueForSector(progressiveJackpotIds[index]));
                _jackpotTextsList[index].TextRenderer.Text = coinsValue.ToCommaSeparatedString();
            }
        }

        /// <summary>
        /// Prize for a sector is the size of the scatter multiplier (a jackpot sector's may be negative) times the
        /// total bet plus the current pool. Scatter ids are zero-based, so the lookup uses jackpotId - 1.
        /// </summary>
        private long GetCoinsValueForSector(int jackpotId)
        {
            // Both lookups need a match: Find returning null, or First finding nothing, throws.
            // For example, multiplier -20, total bet 500 and pool 3000 give 20 × 500 + 3000 =
            // 13000; the cast drops any fraction.
            var coinsPrizePool = _spinResult.progressiveStates
                .Find(item => item.id == jackpotId).coinsPrizePool;
            return (long)(Math.Abs(_scatterResponse.ScatterInfos.First(x => x.Id == jackpotId - 1).ProgressiveMultiplier) * _totalBet +
                          coinsPrizePool);
        }

        public async Task ShowAsync()
        {
            // Awaited in order, so the wheel is shown before the background and entry sounds
            // start.
            await Wheel.PostStateMachineEventAsync("show");
            await _backgroundSound.PostStateMachineEventAsync("play");
            await _enterWheelSound.PostStateMachineEventAsync("play");
        }

        public Task ExecuteActionBeforeRotateAsync()
        {
            // Fixed short pause before the wheel rotates.
            return Task.Delay(100);
        }

        public Task RotateAsync()
        {
            // Posts default before play, so each click passes through the sound's default state
            // first.
            _click0.PostStateMachineEvent("default");
            _click0.PostStateMachineEvent("play");
            _startRotateWheelSound.PostStateMachineEvent("play");
            // Returns a task that is already complete; the sounds are only triggered, not awaited.
            return Task.FromResult(new object());
        }

        public void WheelControllerSectorChanged(int sector)
        {
            _click0.PostStateMachineEvent("default");
            _click0.PostStateMachineEvent("play");
        }

        /// <summary>
        /// The win takes about six seconds: the first animations, a 1000 pause, the chosen
        /// jackpot's animation with the win sound, then 5000 more.
        /// </summary>
        public async Task WinAsync()
        {
            _sceneObject.FindById<SceneObject>("sectror_anim").PostStateMachineEvent("win");
            _sceneObject.FindById<SceneObject>("frame_loop_anim").PostStateMachineEvent("default");
            _sceneObject.FindById<SceneObject>("lines_around").PostStateMachineEvent("hide");
            _sceneObject.FindById<SceneObject>("jp_logo_anim").PostStateMachineEvent("start");

            await Task.Delay(OneSecondDelay);
            StartPrizeAnimation();
            _winSound.PostStateMachineEvent("play");
            await Task.Delay(5000);
        }

        private void StartPrizeAnimation()
        {
            // Choose indexes ScatterInfos. The chosen Id plus one is looked up in the stage's
            // config list, the same mapping the texts use, so the animated jackpot_N is the one
            // showing that prize.
            int jackpotId = _scatterResponse.ScatterInfos[_scatterResponse.Choose].Id;
            int gameStage = _spinResult.gameStage;
            var progressiveJackpotIds = _customGameConfig.ProgressiveJackpots[gameStage];
            var index = progressiveJackpotIds.IndexOf(jackpotId + 1);
            _sceneObject.FindById($"jackpot_{index}").FindById<SceneObject>("anim").PostStateMachineEvent("start");
        }

        public Task HideAsync()
        {
            return _actionLauncher.StartActionAsync(Wheel.GetAnimation("hide"));
        }

        public void Dispose()
        {
            // Null-conditional because InitializeComponents may never have run.
            _actionLauncher?.Dispose();
        }
    }
}
