/*
 * Sets up the domino progress feature and keeps its state between spins: progress values,
 * checkpoint multipliers, the panel and a countdown timer. Progress is first loaded from the
 * init-game response, and ParseProgressiveStates refreshes it from each spin response before Run
 * uses it. The countdown is advanced from the frame pulse and writes hours, minutes and seconds to
 * three text objects. When it finishes, or when a response marks the progressive as inactive,
 * DeinitPanel clears the panel, the progress and the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot152;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    internal partial class DominoFeatureComponent : SlotComponent, IRunnerComponent
    {
        private const string DominoHolderId = "domino_holder";

        private readonly string _dominoPanelId;
        /// <summary>
        /// Shared by every cell draw in GenerateStartPositions.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Maps a checkpoint coordinate, which is a progress value, to its average-bet multiplier;
        /// it is filled once.
        /// </summary>
        private readonly Dictionary<int, int> _progressiveMultipliers = new Dictionary<int, int>();

        private DominoPanel _panel;
        private DominoAnimationProvider _flyingProvider;

        private readonly int _featureEngineId;
        private ActionLauncher _actionLauncher;
        private MultiEngine.MultiEngineMachineEnvironment _multiEnvironment;
        private Vector2D _slotOffset;
        private readonly string _slotCenterTargetId;
        /// <summary>
        /// Progress already shown on the panel; GenerateStartPositions moves it to _newProgress.
        /// </summary>
        private int _currentProgress;
        /// <summary>
        /// Progress from the latest spin response.
        /// </summary>
        private int _newProgress;
        /// <summary>
        /// Once the old progress has reached this size, the next gain counts the whole new
        /// progress.
        /// </summary>
        private int _progressiveSize;
        private readonly Slot164SharedDataStorage _sharedDataStorage;

        private BitmapTextSceneObject _timerHourts;
        private BitmapTextSceneObject _timerMinutes;
        private BitmapTextSceneObject _timerSeconds;
        private Countdown _featureCountdown;
        private Slot152ProgressFeatureTimer _featureTimer;
        private SlotPopupController _slotPopupController;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="panelId">Идентификатор домино панели.</param>
        /// <param name="featureEngineId">Идентификатор тригерного движка (растры).</param>
        /// <param name="slotCenterTargetId">Идентификатор объекта в середине слота.</param>
        public DominoFeatureComponent(string panelId, int featureEngineId, string slotCenterTargetId, Slot164SharedDataStorage sharedDataStorage)
        {
            _dominoPanelId = panelId;
            _featureEngineId = featureEngineId;
            _slotCenterTargetId = slotCenterTargetId;
            _sharedDataStorage = sharedDataStorage;
        }

        public override void Initialize()
        {
            base.Initialize();

            _multiEnvironment = (MultiEngine.MultiEngineMachineEnvironment)MachineEnvironment;
            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);

            SceneObject panelObject = MachineEnvironment.SlotScene.FindById<SceneObject>(_dominoPanelId);

            _panel = new DominoPanel(panelObject, _sharedDataStorage);
            // Both scene objects are handed to the animation provider in this order.
            var flyingSceneObjectsToFind = new List<SceneObject>();
            flyingSceneObjectsToFind.Add(MachineEnvironment.SlotScene.FindById<SceneObject>("domino_item_0"));
            flyingSceneObjectsToFind.Add(MachineEnvironment.SlotScene.FindById<SceneObject>("domino_item_gold"));
            var target = MachineEnvironment.SlotScene.FindById<SceneObject>(_slotCenterTargetId);
            _flyingProvider = new DominoAnimationProvider(_panel, flyingSceneObjectsToFind, target, _sharedDataStorage);

            _timerHourts = MachineEnvironment.SlotScene.FindById<BitmapTextSceneObject>("txt_0");
            _timerMinutes = MachineEnvironment.SlotScene.FindById<BitmapTextSceneObject>("txt_1");
            _timerSeconds = MachineEnvironment.SlotScene.FindById<BitmapTextSceneObject>("txt_2");

            // The position of slot_0 is the origin for the cell centers computed in
            // GenerateStartPositions.
            _slotOffset = _multiEnvironment.SlotScene.FindById<SceneObject>("slot_0").TransformModel.Position;
            _actionLauncher = new ActionLauncher(GameEnvironment.Game.FramePulse);

            // Progress is loaded once, after the init-game state has been entered.
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
            MachineEnvironment.GameScene.ActiveChanged += OnActiveChanged;
        }

        private void OnFramePulsate(float f)
        {
            // The countdown advances only while this handler is subscribed; InitTimer subscribes
            // it and DeinitPanel removes it.
            _featureCountdown?.Update();
        }

        private void OnActiveChanged(Evtero.Components.GameComponent pulser)
        {
            // Flying and panel actions pause while the game scene is inactive.
            _actionLauncher.Pause = !pulser.Active;
        }

        protected void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            InitProgress(current);
        }

        private void InitProgress(SpinResponse spinResult, bool reInit = false)
        {
            // Without a progressive state nothing changes.
            ProgressiveState progressive = GetProgressiveState(spinResult);
            if (progressive == null)
            {
                return;
            }

            // Checkpoints are loaded even for an inactive progressive, so the multipliers are
            // available once it becomes active.
            InitCheckpoints(progressive);

            if (!progressive.active)
            {
                DeinitPanel();
                return;
            }

            _sharedDataStorage.IsDominoFeatureEnabled = true;
            InitTimer();

            _currentProgress = progressive.currentProgress;
            _progressiveSize = progressive.progressiveSize;

            List<int> dominoPath = GetFeatureItem()?.dominoPath;
            // Without a domino path in the response, or when reinitializing, the panel starts
            // empty at zero; otherwise it shows the path at the progress modulo 100, so 237 gives
            // 37.
            if (dominoPath == null || reInit)
            {
                _currentProgress = 0;
                _panel.InitPanel(new List<int>(), 0);
            }
            else
            {
                _panel.InitPanel(dominoPath, _currentProgress % 100);
            }
        }

        private void InitTimer()
        {
            GameEnvironment.Game.FramePulse.FramePulsate += OnFramePulsate;

            _featureTimer = new Slot152ProgressFeatureTimer(GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>(), MachineEnvironment.EventAggregator);

            Slot152ProgressPanelViewParameters viewParameters = new Slot152ProgressPanelViewParameters(MachineEnvironment, _featureTimer, _featureEngineId);
            Slot152ProgressFeatureTimer timerManager = viewParameters.Timer;
            // Remaining time is recomputed from the timer's start time on each update; each tick
            // enables the panel and writes the parts, and the finish callback ends the timer and
            // tears the panel down.
            _featureCountdown = new Countdown(() => timerManager.StartDateTime - DateTime.Now, delegate(TimeSpan timeSpan)
            {
                // The text is split on colons; minutes and seconds come from parts 1 and 2.
                string[] timeParts = timeSpan.ToTimeWithTotalHoursString().Split(':');

                SetDominoPanelState(true);

                // Hours come from TotalHours with at least two digits, so 5 gives 05 and 27 gives
                // 27.
                _timerHourts.TextRenderer.Text = $"{(int)timeSpan.TotalHours:00}";
                _timerMinutes.TextRenderer.Text = timeParts[1];
                _timerSeconds.TextRenderer.Text = timeParts[2];
            }, delegate
            {
                timerManager.End();

                DeinitPanel();
            });
        }

        private void DeinitPanel()
        {
            SetDominoPanelState(false);
            // Both progress values reset, so the next active response starts from zero.
            _currentProgress = _newProgress = 0;
            // Without a countdown the timer is already torn down, so the unsubscribe, text reset
            // and panel reset below run once per timer.
            if (_featureCountdown == null)
            {
                return;
            }

            _featureCountdown = null;
            GameEnvironment.Game.FramePulse.FramePulsate -= OnFramePulsate;

            _timerHourts.TextRenderer.Text = $"00";
            _timerMinutes.TextRenderer.Text = $"00";
            _timerSeconds.TextRenderer.Text = $"00";

            _panel.ResetPanel();
        }

        private void InitCheckpoints(ProgressiveState progressive)
        {
            // Once any multiplier is stored, later calls keep the existing ones.
            if (_progressiveMultipliers.Count != 0)
            {
                return;
            }

            foreach (var checkpoint in progressive.checkpoints)
            {
                // Only average-bet multiplier checkpoints count; a repeated coordinate keeps its
                // first value.
                if (checkpoint.winType == "COLLECT_AVG_BET_MULTIPLIER_PRIZE"
                    && !_progressiveMultipliers.ContainsKey(checkpoint.coordinate))
                {
                    int multiplier = -1;
                    // For a null or non-integer value TryParse leaves 0, not -1, so that
                    // checkpoint pays nothing in GetWinAmount.
                    Int32.TryParse(checkpoint.value?.ToString(), out multiplier);

                    _progressiveMultipliers.Add(checkpoint.coordinate, multiplier);
                }
            }
        }

        private void ParseProgressiveStates(SpinResponse spinResult)
        {
            ProgressiveState progressive = GetProgressiveState(spinResult);
            if (progressive == null)
            {
                return;
            }

            // An inactive progressive tears the panel down, and _newProgress keeps the zero that
            // DeinitPanel set.
            if (!progressive.active)
            {
                DeinitPanel();
                return;
            }

            // If the feature was turned off, progress is rebuilt from this response with an empty
            // panel and a current progress of zero, so Run flies the whole new progress.
            if (!_sharedDataStorage.IsDominoFeatureEnabled)
            {
                InitProgress(spinResult, true);
            }

            _newProgress = progressive.currentProgress;
        }

        private ProgressiveState GetProgressiveState(SpinResponse spinResult)
        {
            // The as cast gives null when the states are not a List<ProgressiveState>, and that is
            // treated as no state.
            List<ProgressiveState> progressiveStates = spinResult.ProgressiveStates as List<ProgressiveState>;

            if (progressiveStates == null)
            {
                return null;
            }

            // Only the first progressive state is used; an empty list is treated as absent.
            return progressiveStates.FirstOrDefault();
        }

        public override void Deinitialize()
        {
            // Removing a handler that was never added has no effect, so these removals hold
            // whether or not the timer ever ran.
            MachineEnvironment.GameScene.ActiveChanged -= OnActiveChanged;
            GameEnvironment.Game.FramePulse.FramePulsate -= OnFramePulsate;
            // The init-game handler is removed only when a state machine is present.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            }

            base.Deinitialize();
        }
    }
}
