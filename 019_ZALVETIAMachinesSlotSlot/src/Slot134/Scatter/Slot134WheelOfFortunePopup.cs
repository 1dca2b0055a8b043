using System;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>
    /// Machine 134's wheel of fortune popup (in the form of 164's and 177's): its scene
    /// ("slot/popups/scatter/scene.object", as theirs) is loaded for the bet, shown centred at the slot's scale; the
    /// wheel turns after its scene's action before the rotation, stops on the server's sector, plays the win and hides,
    /// and the popup is done. The wheel's timings are 177's.
    /// </summary>
    internal class Slot134WheelOfFortunePopup : BaseSlotPopup, IWheelOfFortunePopup
    {
        private const int WheelAcceleration = 100;
        private const int WheelStopDuration = 3000;
        private const int WheelRotateAdditionalDuration = 1000;
        private const string WheelOfFortunePath = "slot/popups/scatter/scene.object";

        private readonly Vector2D _scale;
        private readonly IWheelOfFortunePopupScene _scene;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly TaskCompletionSource<bool> _popupCompletionSource = new TaskCompletionSource<bool>();
        private RobinHoodWheelController _wheelController;

        public Slot134WheelOfFortunePopup(Game game, IResourceFactory resourceFactory, Vector2D scale, IWheelOfFortunePopupScene scene,
            CancellationTokenSource cancellationTokenSource, SceneVersion version)
            : base(game, resourceFactory, version)
        {
            _scale = scale;
            _scene = scene;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public async Task LoadAsync(long totalBet)
        {
            await LoadSceneAsync(WheelOfFortunePath);
            _scene.InitializeComponents(SceneObject, totalBet);
            _wheelController = new RobinHoodWheelController(_scene.Wheel, Slot134Constants.SectorsCount);
            _wheelController.SectorChanged += _scene.WheelControllerSectorChanged;
        }

        public Task ShowAsync(Action<ShowNormalEvent> beforeShow)
        {
            SceneObject.GetTransformModel().Scale = _scale;
            SceneObject.CenterSceneFullPosition();
            beforeShow(new ShowNormalEvent(SceneObject, _popupCompletionSource, true));
            SceneObject.Initialize();
            return _scene.ShowAsync();
        }

        /// <summary>The wheel turns; the sector is the server's (0).</summary>
        public async Task<int> StartRotateAsync()
        {
            ThrowIfCancelationRequested();
            await _scene.ExecuteActionBeforeRotateAsync();
            ThrowIfCancelationRequested();
            await _scene.RotateAsync();
            _wheelController.Start(WheelAcceleration, 1);
            await GameTimer.Wait(WheelRotateAdditionalDuration, token: _cancellationTokenSource.Token);
            return 0;
        }

        /// <summary>The wheel stops on the server's chosen sector, the win plays and the popup hides.</summary>
        public async Task StopRotateAsync(ScatterResponse response)
        {
            _wheelController.Stop(response.Choose % Slot134Constants.SectorsCount, WheelStopDuration, out var duration);
            await GameTimer.Wait(duration, token: _cancellationTokenSource.Token);
            ThrowIfCancelationRequested();
            await _scene.WinAsync();
            ThrowIfCancelationRequested();
            await _scene.HideAsync();
            _popupCompletionSource.TrySetResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            _wheelController?.Dispose();
            _scene.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>A cancelled popup cancels the round too.</summary>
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
