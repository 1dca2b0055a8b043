/*
 * Runs the visuals of a wheel-of-fortune popup. InitializeComponents has to come first: it caches
 * the named scene objects, writes the coin texts from the total bet and creates the action
 * launcher that the async methods use. Each phase method posts state-machine events to cached
 * objects and returns a task tied to one animation, so callers wait only on that one. Dispose
 * releases the launcher.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    public class Slot134WheelOfFortunePopupScene : IWheelOfFortunePopupScene, IDisposable
    {
        /// <summary>
        /// Filled with the integer multiplier and a 1-based text number; for example, 5 and 2 give
        /// "cash_x5_2".
        /// </summary>
        private const string CoinsPattern = "cash_x{0}_{1}";

        private SceneObject _click0;
        private SceneObject _winSound;
        private SceneObject _winSparcle;
        private SceneObject _wheelParticle;
        private SceneObject _reticleShow;
        private SceneObject _raysShow;
        private SceneObject _spotlight;
        private SceneObject _soundOpen;
        private SceneObject _sceneObject;
        private ActionLauncher _actionLauncher;

        private readonly IWheelOfFortuneConfig _slotConfig;

        public Slot134WheelOfFortunePopupScene(IWheelOfFortuneConfig slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public SceneObject Wheel { get; private set; }

        public void InitializeComponents(SceneObject sceneObject, long totalBet)
        {
            _sceneObject = sceneObject;
            
            Wheel = sceneObject.FindById<SceneObject>("wheel");

            _click0 = sceneObject.FindById<SceneObject>("click_sound");
            _winSound = sceneObject.FindById<SceneObject>("win_sound");
            _winSparcle = sceneObject.FindById<SceneObject>("win_sparkle");
            _wheelParticle = sceneObject.FindById<SceneObject>("wheel_particle");
            _reticleShow = sceneObject.FindById<SceneObject>("reticle_show");
            _spotlight = sceneObject.FindById<SceneObject>("spotlight");
            _raysShow = sceneObject.FindById<SceneObject>("rays_show");
            _soundOpen = sceneObject.FindById<SceneObject>("sound_open");
            
            InitCoinsFields(totalBet);

            // The launcher is driven by the game's frame pulse, and StartActionAsync depends on
            // it.
            _actionLauncher = new ActionLauncher(sceneObject.Game.FramePulse);
        }


        private void InitCoinsFields(long totalBet)
        {
            // For each multiplier, numbered text fields are filled until a lookup returns null.
            // For example, with totalBet 1000 and multiplier 5, cash_x5_1, cash_x5_2 and so on all
            // show 5000. A multiplier with no fields sets nothing.
            foreach (var multiplier in _slotConfig.CoinsMultipliers)
            {
                var intMultiplier = (int) multiplier;
                var textIndex = 1;

                while (true)
                {
                    var bitmap = _sceneObject
                        .FindById<BitmapTextSceneObject>(string.Format(CoinsPattern, intMultiplier, textIndex));
                    if (bitmap==null)
                    {
                        break;
                    }
                    bitmap.TextRenderer.Text = (totalBet*intMultiplier).ToCommaSeparatedString();
                    textIndex++;
                }
            }
        }
        
        public Task ShowAsync()
        {
            _raysShow.PostStateMachineEvent("show");
            _reticleShow.PostStateMachineEvent("show");
            _spotlight.PostStateMachineEvent("show");
            _soundOpen.PostStateMachineEvent("play");
            // Only the wheel's show completes the returned task; the other events are posted
            // without waiting.
            return Wheel.PostStateMachineEventAsync("show");
        }

        public Task ExecuteActionBeforeRotateAsync()
        {
            return _actionLauncher.StartActionAsync(_wheelParticle.GetAnimation("show"));
        }

        public Task RotateAsync()
        {
            // The click goes back to its default state before play, so each call sends play from
            // the same start state.
            _click0.PostStateMachineEvent("default");
            _click0.PostStateMachineEvent("play");
            // Returns an already completed task, so nothing waits here on the wheel's turn.
            return Task.FromResult(new object());
        }

        public void WheelControllerSectorChanged(int sector)
        {
            _click0.PostStateMachineEvent("default");
            _click0.PostStateMachineEvent("play");
        }

        public Task WinAsync()
        {
            _winSound.PostStateMachineEvent("play");
            return _actionLauncher.StartActionAsync(_winSparcle.GetAnimation("show"));
        }

        public Task HideAsync()
        {
            _reticleShow.PostStateMachineEvent("hide");
            _raysShow.PostStateMachineEvent("hide");
            _spotlight.PostStateMachineEvent("hide");
            // The task follows only the wheel's hide animation.
            return _actionLauncher.StartActionAsync(Wheel.GetAnimation("hide"));            
        }
        
        public void Dispose()
        {
            // Null-conditional, so Dispose before InitializeComponents does nothing.
            _actionLauncher?.Dispose();
        }
    }
}
