/*
 * Double-wheel popup for the scatter bonus. LoadAsync loads the scene and builds one controller
 * per wheel, ShowAsync places and shows it, and StartRotateAsync spins both wheels.
 * StopRotateAsync stops the main wheel on the chosen sector, then stops the second wheel on a
 * random sector from the group for that choice, plays the win and hide, and completes the popup
 * task. Cancellation is checked between steps through ThrowIfCancelationRequested.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.Scatter
{
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Slot.Components.PopupsComponents;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.Slot.Slot141.Scatter;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
    using ContentSystem.Scenes;
    using Evtero;
    using Evtero.Ext;
    using Evtero.Scene.V2;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common.Machines;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using MinigameEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;

    internal class Slot164WheelOfFortunePopup : BaseSlotPopup, IWheelOfFortunePopup
    {
        private const int WildReelWheelSectortsCount = 8;
        private const int SlotsCountWheelSectorsCount = 8;

        private const int StopWheelOfFortuneDuration = 5000;
        private const int StopSecondWheelOfFortuneDuration = 3000;
        private const int WheelAcceleration = 2500;
        private const int WheelRotateAdditionalDuration = 1000;
        private const int BeforeRotateWheelDelay = 1000;

        private const string WheelOfFortunePath = "slot/popups/scatter/scene.object";

        private readonly Vector2D _scale;
        private readonly IDoubleWheelOfFortunePopupScene _scene;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly TaskCompletionSource<bool> _popupCompletionSource;

        private RobinHoodWheelController _wheelController;
        private RobinHoodWheelController _slotsCountWheelController;

        private readonly Vector2D IPadPositionCorrection = new Vector2D(0, 0);

        private Random _random = new Random();

        public Slot164WheelOfFortunePopup(IResourceFactory resourceFactory, Vector2D scale, IDoubleWheelOfFortunePopupScene scene, CancellationTokenSource cancellationTokenSource, Game game, SceneVersion version)
            : base(game, resourceFactory, version)
        {
            _scale = scale;
            _scene = scene;
            _cancellationTokenSource = cancellationTokenSource;
            _popupCompletionSource = new TaskCompletionSource<bool>();
        }

        public async Task LoadAsync(long totalBet)
        {
            await base.LoadSceneAsync(WheelOfFortunePath);

            _scene.InitializeComponents(SceneObject as SceneObject, totalBet);

            float wheelStartAngleShift = 45;

            _wheelController = new RobinHoodWheelController(_scene.Wheel, WildReelWheelSectortsCount, 0);
            // Needs the concrete Slot164WheelOfFortunePopupScene for the main wheel's click sound;
            // any other scene type throws here.
            _wheelController.SectorChanged += ((Slot164WheelOfFortunePopupScene)_scene).BigWheelControllerSectorChanged;

            // Half of a 45 degree sector, so the second wheel starts offset by 22.5 degrees.
            wheelStartAngleShift = 360f / 16;
            _slotsCountWheelController = new RobinHoodWheelController(_scene.SecondWheel, SlotsCountWheelSectorsCount, wheelStartAngleShift);
            _slotsCountWheelController.SectorChanged += _scene.WheelControllerSectorChanged;
        }

        /// <summary>
        /// Second-wheel sectors grouped by scatter id / 8; the three groups cover sectors 0 to 7
        /// once each, so that division must give 0, 1 or 2.
        /// </summary>
        private readonly List<List<int>> slotsCountIds = new List<List<int>>
        {
            new List<int> {0, 2, 4, 6},
            new List<int> {1, 5},
            new List<int> {3, 7}
        };

        public Task ShowAsync(Action<SlotEvents.ShowNormalEvent> beforeShow)
        {
            SceneObject.GetTransformModel().Scale = _scale;
            Shared.Utils.CenterSceneFullPosition(SceneObject);
            // Because the scale is truncated, any scale below 1, such as 0.9, applies the
            // correction, while 1.0 or 1.5 does not.
            if ((int)_scale.X != 1)
            {
                SceneObject.GetTransformModel().Position -= IPadPositionCorrection;
            }

            // The completion source goes out with the show event before the scene object is
            // initialized.
            beforeShow(new SlotEvents.ShowNormalEvent(SceneObject, _popupCompletionSource, withBackground: true));

            SceneObject.Initialize();

            return _scene.ShowAsync();
        }

        public async Task<int> StartRotateAsync()
        {
            ThrowIfCancelationRequested();

            await GameTimer.Wait(BeforeRotateWheelDelay, SceneObject.Game.FramePulse, _cancellationTokenSource.Token);

            ThrowIfCancelationRequested();

            await _scene.RotateAsync();

            // Both wheels start at the same acceleration; the return value is always 0, since the
            // stop sector comes from the response in StopRotateAsync.
            _wheelController.Start(WheelAcceleration, 1);
            _slotsCountWheelController.Start(WheelAcceleration, 1);

            ThrowIfCancelationRequested();

            await GameTimer.Wait(WheelRotateAdditionalDuration, null, _cancellationTokenSource.Token);

            return 0;
        }

        public async Task StopRotateAsync(ScatterResponse response)
        {
            var scatterInfo = response.ScatterInfos[response.Choose];
            int choose = scatterInfo.Id;

            int millisecondsToReachTargetSector;
            // The main wheel stops on Id % 8; the controller reports how long it needs, and that
            // time is awaited before the second wheel stops.
            _wheelController.Stop(choose % SlotsCountWheelSectorsCount, StopWheelOfFortuneDuration, out millisecondsToReachTargetSector);

            ThrowIfCancelationRequested();

            await GameTimer.Wait(millisecondsToReachTargetSector, null, _cancellationTokenSource.Token);

            ThrowIfCancelationRequested();

            int index = choose / SlotsCountWheelSectorsCount;
            int currentSector = slotsCountIds[index].Count;

            // With Id 13, index is 1, so the second wheel stops on 1 or 5 at random.
            int currentCount = slotsCountIds[index][_random.Next(currentSector)];

            _slotsCountWheelController.Stop(currentCount, StopSecondWheelOfFortuneDuration, out millisecondsToReachTargetSector);

            ThrowIfCancelationRequested();

            await GameTimer.Wait(millisecondsToReachTargetSector, null, _cancellationTokenSource.Token);

            ThrowIfCancelationRequested();

            await _scene.WinAsync();

            ThrowIfCancelationRequested();

            await _scene.HideAsync();

            // SetResult throws if the task is already completed, so StopRotateAsync can finish
            // only once per popup.
            _popupCompletionSource.SetResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            // The scene is disposed whether or not disposing is true.
            _scene.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A cancelled popup task cancels the token source as well, so the check below then throws
        /// OperationCanceledException and the other waits on that token stop too.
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
