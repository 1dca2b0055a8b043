/*
 * Holds the scene objects of the double-wheel popup and drives their sounds and effects through
 * state machine events. InitializeComponents must run first, since every other method uses the
 * objects it looks up by id. The popup calls show, rotate, win and hide in that order, and the two
 * sector-changed handlers replay a click sound as each wheel passes a sector.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.Scatter
{
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Widgets;
    using Evtero.Tools;
    using Evtero.Ext;
    using Slots.Common.Utils;
    using Slot141.Scatter;
    using Slot134.Scatter;

    internal class Slot164WheelOfFortunePopupScene : IDoubleWheelOfFortunePopupScene
    {
        public const string Press = "press";

        private SceneObject _smallWheelSectorChange;
        private SceneObject _bigWheelSectorChange;
        private SceneObject _winSound;
        private SceneObject _wheelShine;
        private SceneObject _bgSound;
        private SceneObject _startRotateSound;
        private SceneObject _sceneObject;
        private SceneObject _linesAround;
        private SceneObject _selectorAnimator;
        private Button _startButton;
        private ActionLauncher _actionLauncher;
        private readonly CancellationToken _token;

        public SceneObject Wheel { get; private set; }
        public SceneObject SecondWheel { get; private set; }

        public Slot164WheelOfFortunePopupScene(CancellationToken token)
        {
            _token = token;
        }

        public void InitializeComponents(SceneObject sceneObject, long totalBet)
        {
            _sceneObject = sceneObject;

            Wheel = sceneObject.FindById<SceneObject>("wheel");
            SecondWheel = sceneObject.FindById<SceneObject>("wheel_multiplayer");
            _smallWheelSectorChange = sceneObject.FindById<SceneObject>("click_sound2");
            _bigWheelSectorChange = sceneObject.FindById<SceneObject>("click_sound");
            _winSound = sceneObject.FindById<SceneObject>("win_sound");
            _wheelShine = sceneObject.FindById<SceneObject>("wheel_bg_shine");
            _bgSound = sceneObject.FindById<SceneObject>("sound_background");
            _startRotateSound = sceneObject.FindById<SceneObject>("sound_wheel_spin_full");
            _linesAround = sceneObject.FindById<SceneObject>("lines_around");
            _selectorAnimator = sceneObject.FindById<SceneObject>("btn_and_sectror_anim");
            _startButton = sceneObject.FindById<Button>("btn_start");

            // The start button stays untouchable; nothing in this class turns it back on.
            _startButton.IsTouchable = false;

            _actionLauncher = new ActionLauncher(sceneObject.Game.FramePulse);
        }

        public Task ShowAsync()
        {
            _bgSound.PostStateMachineEvent("play");
            _wheelShine.PostStateMachineEvent("show");

            // Completes after about a millisecond and does not wait for the sound or the shine to
            // finish.
            return Task.Delay(1);
        }

        /// <summary>
        /// Nothing runs before rotation for this slot; the short delay just gives back a task.
        /// </summary>
        public Task ExecuteActionBeforeRotateAsync()
        {
            return Task.Delay(1);
        }

        public Task RotateAsync()
        {
            _linesAround.PostStateMachineEvent("show");

            _startRotateSound.PostStateMachineEvent("play");
            // Each click sound is sent back to default before play, the same reset the sector
            // handlers use.
            _smallWheelSectorChange.PostStateMachineEvent("default");
            _smallWheelSectorChange.PostStateMachineEvent("play");
            _bigWheelSectorChange.PostStateMachineEvent("default");
            _bigWheelSectorChange.PostStateMachineEvent("play");
            return Task.FromResult(new object());
        }

        /// <summary>
        /// Wired to the second wheel's controller, so its clicks use the small-wheel sound.
        /// </summary>
        public void WheelControllerSectorChanged(int sector)
        {
            _smallWheelSectorChange.PostStateMachineEvent("default");
            _smallWheelSectorChange.PostStateMachineEvent("play");
        }

        /// <summary>
        /// Wired to the main wheel's controller through the concrete type.
        /// </summary>
        public void BigWheelControllerSectorChanged(int sector)
        {
            _bigWheelSectorChange.PostStateMachineEvent("default");
            _bigWheelSectorChange.PostStateMachineEvent("play");
        }

        public Task ExecuteActionAfterFirstWheelStopAsync(int choose)
        {
            return Task.Delay(1);
        }

        public Task WinAsync()
        {
            _winSound.PostStateMachineEvent("play");
            _linesAround.PostStateMachineEvent("default");

            // Only the selector's win animation is awaited; the win sound and the line reset are
            // posted without waiting.
            return _selectorAnimator.PostStateMachineEventAsync("win");
        }

        public Task HideAsync()
        {
            // Only the shine is reset; the background sound and lines are left as they are.
            _wheelShine.PostStateMachineEvent("default");
            return Task.Delay(1);
        }

        public void Dispose()
        {
            _actionLauncher?.Dispose();
        }
    }
}
