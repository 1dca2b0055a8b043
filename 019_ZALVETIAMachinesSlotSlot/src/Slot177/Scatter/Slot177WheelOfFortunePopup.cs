/*
 * Popup around a wheel scene; the calls are meant to run in order LoadAsync, ShowAsync,
 * StartRotateAsync, StopRotateAsync. LoadAsync loads the scene, initializes its components with
 * the total bet and creates the wheel controller, whose sector-change and stop events drive the
 * scene's click sound and spin effect. ShowAsync positions the scene, hands the completion source
 * to the caller through beforeShow and relays the scene's button click. Stopping converts the
 * server's choice into a stop position, waits out the stop, plays the win, hides and completes the
 * popup. Between steps, a cancelled completion task is turned into cancellation of the shared
 * token source.
 */
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Slots.Common.Machines;
using ZALVETIA.Common.UI;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    internal class Slot177WheelOfFortunePopup : BaseSlotPopup, IWheelOfFortuneClickedPopup, IWheelOfFortunePopup
    {
        private const int WheelAcceleration = 100;
        private const int WheelStopDuration = 3000;
        private const int WheelRotateAdditionalDuration = 1000;
        private const string WheelOfFortunePath = "slot/popups/scatter/scene.object";

        private readonly Vector2D _scale;
        private readonly IWheelOfFortuneClickedPopupScene _scene;
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;
        private readonly TaskCompletionSource<bool> _popupCompletionSource;
        private RobinHoodWheelController _wheelController;

        public event System.Action OnButtonClicked;
        public Slot177WheelOfFortunePopup(Game game, IResourceFactory resourceFactory, Vector2D scale, 
            IWheelOfFortuneClickedPopupScene scene, 
            System.Threading.CancellationTokenSource cancellationTokenSource, ContentSystem.Scenes.SceneVersion version) : base(game, resourceFactory, version)
        {
            _scale = scale;
            _scene = scene;
            _cancellationTokenSource = cancellationTokenSource;
            _popupCompletionSource = new TaskCompletionSource<bool>();
        }

        public async Task LoadAsync(long totalBet)
        {
            await LoadSceneAsync(WheelOfFortunePath);
            _scene.InitializeComponents(SceneObject, totalBet);

            _wheelController = new RobinHoodWheelController(_scene.Wheel, 16, 0);
            _wheelController.SectorChanged += _scene.WheelControllerSectorChanged;
            _wheelController.WheelStopped += _scene.WheelControllerWheelStopped;
        }

        public Task ShowAsync(System.Action<ShowNormalEvent> beforeShow)
        {
            SceneObject.GetTransformModel().Scale = _scale;
            SceneObject.CenterSceneFullPosition();

            // The scale is truncated to int, so X = 0.8 gives 0 and the correction applies, while
            // X = 1.5 gives 1 and it does not, unless the device is an iPad.
            if ((int)_scale.X != 1 || Utils.IsIPad)
            {
                SceneObject.GetTransformModel().Position -= Slot177Constants.IPadPositionCorrection;
            }
            
            // The caller gets the completion source so it can await the popup finishing; the task
            // returned below only covers the scene's show.
            beforeShow(new ShowNormalEvent(SceneObject, _popupCompletionSource, true));
            SceneObject.Initialize();
            // The popup's OnButtonClicked delegate is captured at this moment, so handlers must be
            // attached to the popup before ShowAsync; handlers added later are not relayed.
            _scene.OnButtonClicked += OnButtonClicked;
            return _scene.ShowAsync();
        }

        public async Task<int> StartRotateAsync()
        {
            ThrowIfCancelationRequested();
            await _scene.RotateAsync();
            // The controller starts only after the scene has played the click, disabled the button
            // and started the spin effect.
            _wheelController.Start(WheelAcceleration, 1);
            ThrowIfCancelationRequested();
            // Keeps the wheel spinning for an extra fixed time before the caller can stop it; the
            // returned 0 carries no result.
            await GameTimer.Wait(WheelRotateAdditionalDuration, token: _cancellationTokenSource.Token);
            return 0;
        }

        public async Task StopRotateAsync(ScatterResponse response)
        {
            int duration;
            // Counts the choice in the opposite direction modulo 16: Choose 3 gives 13, and 0 or
            // 16 give 0; a Choose above 16 gives a negative value because C# % keeps the
            // dividend's sign.
            var stopPosition = (16 - response.Choose) % 16; 
            _wheelController.Stop(stopPosition, WheelStopDuration, out duration);
            ThrowIfCancelationRequested();
            // This wait uses the duration reported by the controller and takes no token, so
            // cancellation is only noticed after it ends.
            await GameTimer.Wait(duration);
            ThrowIfCancelationRequested();
            await _scene.WinAsync();
            ThrowIfCancelationRequested();
            await _scene.HideAsync();
            // TrySetResult does not throw if the completion task was already cancelled or
            // completed.
            _popupCompletionSource.TrySetResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            _scene.OnButtonClicked -= OnButtonClicked;
            _scene.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A cancelled popup completion task cancels the shared token source, which affects every
        /// other holder of that source, and then throws OperationCanceledException.
        /// </summary>
        private void ThrowIfCancelationRequested()
        {
            if (_popupCompletionSource.Task.IsCanceled)
            {
                _cancellationTokenSource.Cancel();
            }
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }
    }
}
