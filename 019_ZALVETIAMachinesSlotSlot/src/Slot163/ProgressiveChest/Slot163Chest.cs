/*
 * Drives the visuals of one progressive chest tied to a single progressive id. The constructor
 * builds an ordered step list: step 0 at progress 0, then one step per CHANGE_MODE checkpoint,
 * each with its animations, sounds and progress threshold. InitChest and UpdateProgress pick this
 * id's state from a spin response and map its progress to a step. A START_BONUS_GAME checkpoint
 * with a positive coordinate plays the step's win animation. All animations share one
 * ActionActivator; ShowUpdate and ShowUpgrade do nothing while it is started.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Common.Denomination;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.ProgressiveChest
{
    internal class Slot163Chest
    {
        #region Constants

        private const string ChestPattern = "chest_{0}";

        private const string ChestActivatePattern = "progressive_chest_{0}";

        private const string StepPattern = "step_{0}";

        /// <summary>
        /// Only checkpoints of this win type become steps.
        /// </summary>
        private const string CheckpointType = "CHANGE_MODE";

        /// <summary>
        /// A checkpoint with this win type and a coordinate above zero marks a win.
        /// </summary>
        private const string StartBonusCheckpointName = "START_BONUS_GAME";

        #endregion

        #region Private vars

        private readonly int _progressiveId;

        private readonly IDenominationHelper _denominationHelper;

        private readonly AbstractIntervalAction _activateAction;

        private readonly ActionActivator _actionActivator;

        private readonly Evtero.Components.GameComponent _chestScene;

        /// <summary>
        /// Indexed by step number; GetStep's backward scan relies on the thresholds rising with the
        /// index.
        /// </summary>
        private readonly List<ChestStep> _steps = new List<ChestStep>();

        private bool _isActive;

        /// <summary>
        /// Index into _steps; SetStep clamps it to the list.
        /// </summary>
        private int _currentStep;

        #endregion

        #region Initialize

        public Slot163Chest(Evtero.Components.GameComponent chestHolder,
            Evtero.Components.GameComponent soundScene,
            Slots.Common.API.Model.Machine.ProgressiveState state,
            Managers.GameFeatureManager betManager,
            IDenominationHelper denominationHelper,
            int progressiveId,
            int betId)
        {
            _progressiveId = progressiveId;
            BetId = betId;
            Bet = betManager.GetBetValue(betId);
            _denominationHelper = denominationHelper;
            _activateAction = chestHolder.GetAnimation(string.Format(ChestActivatePattern, progressiveId));
            _chestScene = chestHolder.FindById(string.Format(ChestPattern, progressiveId));
            // Step 0 has threshold 0 and uses the "step_0" scene objects.
            _steps.Add(GetChestStep(_chestScene, soundScene, 0, 0));
            for (var i = 0; i < state.checkpoints.Count; i++)
            {
                var checkpoint = state.checkpoints[i];
                if (checkpoint.winType != CheckpointType)
                {
                    continue;
                }
                // The scene index is the checkpoint's position plus one, not the count of steps.
                // With checkpoints [other, CHANGE_MODE], the second becomes list entry 1 but uses
                // "step_2" objects.
                _steps.Add(GetChestStep(_chestScene, soundScene, i + 1, checkpoint.coordinate));
            }
            // The activator is ticked by the game's frame pulse.
            _actionActivator = new ActionActivator(chestHolder.Game.FramePulse);
        }

        private ChestStep GetChestStep(Evtero.Components.GameComponent scene, Evtero.Components.GameComponent soundScene, int step, int progress)
        {
            var stepObject = scene.FindById(string.Format(StepPattern, step));
            var winAnimation = stepObject.GetAnimation("win");
            var resetAnimation = stepObject.GetAnimation("static");
            // The activate animation belongs to the chest scene, while the other animations belong
            // to the step object.
            var activateAnimation = scene.GetAnimation(string.Format(StepPattern, step));
            var updateAnimation = stepObject.GetAnimation("update_key");
            var upgradeAnimation = stepObject.GetAnimation("upgrade_chest");
            var dimmedAnimation = stepObject.GetAnimation("dimmed");
            var soundChest = soundScene.FindById("chest_sounds");
            var activateSound = soundChest.FindById(string.Format(StepPattern, step));
            var winSound = soundChest.FindById("chest_win");
            return new ChestStep
            {
                Progress = progress,
                WinAction = winAnimation,
                ResetAction = resetAnimation,
                ActivateAction = activateAnimation,
                UpdateAnimation = updateAnimation,
                UpgradeAnimation = upgradeAnimation,
                DimmedAnimation = dimmedAnimation,
                ActivateSound = activateSound.ToSoundWrapper(),
                WinSound = winSound.ToSoundWrapper()
            };
        }

        public void InitChest(SpinResponse response)
        {
            // Setting IsActive also shows or hides the chest and, when true, plays its activate
            // animation.
            IsActive = _denominationHelper.GetLastDenomination(response) == _progressiveId;
            var state = response.ProgressiveStates.Cast<Slots.Common.API.Model.Machine.ProgressiveState>().FirstOrDefault(x => x.id == _progressiveId);
            if (state != null)
            {
                // No sound at init; if the response lacks this id the step stays 0.
                SetStep(GetStep(state), false);
            }
        }

        #endregion

        #region Properties

        public int BetId { get; }

        public double Bet { get; }

        /// <summary>
        /// Setting true replays the chest activate animation even if the chest is already active;
        /// false only hides the scene.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                _chestScene.Hidden = !value;
                if (value)
                {
                    ActivateChest();
                }
            }
        }

        #endregion

        #region Methods

        private void ActivateChest()
        {
            _actionActivator.Action = _activateAction;
            _actionActivator.Start();
        }

        private void SetStep(int step, bool playSound)
        {
            // Steps past the end are clamped, e.g. 5 with three steps becomes 2.
            if (step >= _steps.Count)
            {
                step = _steps.Count - 1;
            }
            _currentStep = step;
            // Stops the running animation before switching, so the step's activate animation
            // starts fresh.
            _actionActivator.Stop();
            _actionActivator.Action = _steps[step].ActivateAction;
            _actionActivator.Start();
            if (playSound)
            {
                _steps[step].ActivateSound?.Play();
            }
        }

        /// <summary>
        /// Scans from the highest step down and returns the first step whose threshold the progress
        /// reached. With thresholds [0,10,25] and progress 12, step 2 fails (12&lt;25) and step 1
        /// matches. A negative progress falls through to the default 0.
        /// </summary>
        private int GetStep(Slots.Common.API.Model.Machine.ProgressiveState state)
        {
            var step = 0;
            for (var i = _steps.Count - 1; i >= 0; i--)
            {
                if (state.currentProgress >= _steps[i].Progress)
                {
                    step = i;
                    break;
                }
            }
            return step;
        }

        private bool IsWin(Slots.Common.API.Model.Machine.ProgressiveState state)
        {
            // Null checkpoints count as no win.
            return state.checkpoints != null && state.checkpoints.Any(x => x.coordinate > 0 && x.winType == StartBonusCheckpointName);
        }

        private void StartWin(int step)
        {
            _steps[step].WinSound.Play();
            _actionActivator.Action = _steps[step].WinAction;
            _actionActivator.Start();
        }

        /// <summary>
        /// Inactive chests and responses without this id are ignored. The win check runs whether or
        /// not the step changed, so a win plays on the current step too.
        /// </summary>
        public void UpdateProgress(SpinResponse response, bool playSound)
        {
            if (!IsActive)
            {
                return;
            }
            var state = response.ProgressiveStates.Cast<Slots.Common.API.Model.Machine.ProgressiveState>().FirstOrDefault(x => x.id == _progressiveId);
            if (state == null)
            {
                return;
            }
            var step = GetStep(state);
            if (_currentStep != step)
            {
                SetStep(step, playSound);
            }
            if (IsWin(state))
            {
                StartWin(step);
            }
        }

        public void ShowUpdate()
        {
            // Skipped while the activator is started, so a running animation is not replaced.
            if (_actionActivator.Started)
            {
                return;
            }
            _actionActivator.Action = _steps[_currentStep].UpdateAnimation;
            _actionActivator.Start();
        }

        public void ShowUpgrade()
        {
            if (_actionActivator.Started)
            {
                return;
            }
            _actionActivator.Action = _steps[_currentStep].UpgradeAnimation;
            _actionActivator.Start();
        }

        public void EnableChest(bool enabled)
        {
            // Unlike the Show methods, this does not check Started and always takes over the
            // activator: "static" when enabled, "dimmed" when not.
            _actionActivator.Action = enabled ? _steps[_currentStep].ResetAction : _steps[_currentStep].DimmedAnimation;
            _actionActivator.Start();
        }

        public void ResetChest()
        {
            if (!IsActive)
            {
                return;
            }
            var prev = _currentStep;
            // Sets the current step to 0, keeps the old index in prev and plays the old step's
            // static animation before step 0's activate animation.
            var curr = _currentStep = 0;
            _actionActivator.Stop();
            _actionActivator.Action = new SequenceInterval(
                _steps[prev].ResetAction,
                _steps[curr].ActivateAction
            );
            _actionActivator.Start();
        }

        #endregion
    }
}
