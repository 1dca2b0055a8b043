/*
 * Shows one progressive jackpot, id 1, in the "jackpot_0" text node and runs its win popup.
 * Initialize reads a total-bet multiplier for each progressive id from the start response. The
 * displayed value is always total bet × multiplier + prize pool. On restore, after each run
 * outside respins and bonus, and on each ChangeDenominationEvent, the value is recomputed and
 * counted up from PrevValue to CurValue over CountingTime ms. When a spin's progressive states
 * carry checkpoints, the popup shows the win, a Slot213WinEvent follows, and the prize pool resets
 * to zero.
 */
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Utils;
using Slots.Common;
using Evtero.Ext;
using Evtero.Scene.V3;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213JackpotComponent : ListenerSlotComponent, IRunnerComponent,
        IListener<ChangeDenominationEvent>
    {
        private const int CountingTime = 2000;
        private readonly IJackpotConfig _jackpotConfig;
        private ActionActivator _actionActivator;
        private SlotPopupController _slotPopupController;
        private AbstractTextRendererNode _jackpotText;
        /// <summary>
        /// GetMultipliers reads exactly this many states, so the start response needs at least
        /// three progressive states when it has any.
        /// </summary>
        private int _jackpotsCount = 3;
        private readonly Dictionary<int, double> _multipliers = new Dictionary<int, double>();
        private JackpotModel _jackpotModel;

        private int CurrentDenomination { get; set; }

        /// <summary>
        /// Respins and bonus rounds leave the jackpot value and popup untouched.
        /// </summary>
        private bool IsJackpotNeedToUpdate => CurrentResponse.ReSpinCount == 0 &&
                                                    !CurrentResponse.IsBonus;

        public Slot213JackpotComponent(IJackpotConfig jackpotConfig)
        {
            _jackpotConfig = jackpotConfig;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnRestoreGame;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnRestoreGame;
            }

            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();
            _actionActivator = new ActionActivator(((GameEnvironment)MachineEnvironment).Game.FramePulse);
            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
            _jackpotText = MachineEnvironment.SlotScene.FindById<AbstractTextRendererNode>("jackpot_0");
            IList<ProgressiveState> states = ZALVETIA.Machines.Slot.SpinResponseExtensions.ProgressiveStates(StartGameResponse);
            GetMultipliers(states);
            var id = 1;
            // Requires a progressive state with id 1. If the states were null or empty, the
            // dictionary stays empty and this indexer throws.
            var multiplier = _multipliers[id];
            _jackpotModel = new JackpotModel
            {
                Multiplier = multiplier,
                Id = id
            };
        }

        private void GetMultipliers(IList<ProgressiveState> states)
        {
            if (states.IsNullOrEmpty())
            {
                return;
            }
            // State ids become dictionary keys, so a duplicate id among the first three makes Add
            // throw.
            for (var i = 0; i < _jackpotsCount; i++)
            {
                var id = states[i].id;
                var multiplier = states[i].GetTotalBetMultiplier();
                _multipliers.Add(id, multiplier);
            }
        }

        public override void Deinitialize()
        {
            _actionActivator?.Stop();
            base.Deinitialize();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            if (!IsJackpotNeedToUpdate)
            {
                return;
            }

            ParseProgressiveStates(CurrentResponse);
            UpdateJackpotText(true);
            StartJackpotsAnimations(_jackpotModel);

            // The displayed value is updated and counted before the win check, so the popup shows
            // the freshly parsed WinAmount.
            var isJackpotWin = CheckJackpotCondition(CurrentResponse);
            if (!isJackpotWin)
            {
                return;
            }

            await ShowJackpotPopup(_jackpotModel.WinAmount);
            ResetJackpots();
        }

        private bool CheckJackpotCondition(SpinResponse spinResponse)
        {
            if (spinResponse == null)
            {
                return false;
            }
            // Only a List instance is inspected; other IList implementations count as no win.
            if (!(spinResponse.ProgressiveStates is List<ProgressiveState> progressiveStates))
            {
                return false;
            }
            foreach (var state in progressiveStates)
            {

                if (state.checkpoints != null)
                {
                    return true;
                }
            }
            return false;
        }

        private double GetTotalBet()
        {
            return MachineEnvironment.BetManager.TotalFeatureValue;
        }

        private double GetMultiplier(int denomination)
        {
            // Denomination numbers are looked up among the progressive ids.
            return _multipliers.TryGetValue(denomination, out var multiplier) ? multiplier : _jackpotModel.Multiplier;
        }

        private void OnRestoreGame(SpinResponse current, SpinResponse previous)
        {
            GameStateMachine.InitGame.ParamedEntered -= OnRestoreGame;
            // The restore uses the restart response's spin, not the current parameter.
            // InitializeJackpots then sets the text from the model's old CurValue, and
            // UpdateJackpotText(false) recomputes the value and sets a short count-up for the
            // animation.
            ParseProgressiveStates(MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);
            InitializeJackpots();
            UpdateJackpotText(false);
            StartJackpotsAnimations(_jackpotModel);
        }

        private void StartJackpotsAnimations(JackpotModel jackpotModel, bool doNotCount = false)
        {
            if (doNotCount)
            {
                UpdateJackpotItemValue(jackpotModel);
                return;
            }

            var actionJackpotsCounter = new InterpolateIntervalAction<double>()
                .WithParameters(
                    CountingTime,
                    jackpotModel.PrevValue,
                    jackpotModel.CurValue,
                    MathHelper.LinearInterpolation,
                    (changedValue) => { UpdateJackpotItemValue(jackpotModel, changedValue); }
                );

            // Stops any running counter before replacing it, so two counts never write to the text
            // at once.
            _actionActivator.Stop();
            _actionActivator.Action = new SequenceInterval(actionJackpotsCounter);

            // After cancellation the action is set up but never started.
            if (!MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
            {
                _actionActivator.Start();
            }
        }

        private void UpdateJackpotItemValue(JackpotModel jackpotModel, double changedValue = 0)
        {
            if (jackpotModel == null)
            {
                return;
            }
            // PrevValue follows the animated value, so an interrupted count resumes from the last
            // shown number. A changedValue of 0 snaps PrevValue to CurValue.
            jackpotModel.PrevValue = changedValue > 0 ? changedValue : jackpotModel.CurValue;
            SetTextFieldValue(_jackpotText, changedValue);
        }

        private void InitializeJackpots()
        {
            _jackpotModel.PrevValue = _jackpotModel.CurValue;
            SetTextFieldValue(_jackpotText, _jackpotModel.CurValue);
        }

        private void SetTextFieldValue(AbstractTextRendererNode sceneObject, double value)
        {
            sceneObject.ChangeText(Math.Round(value).ToCommaSeparatedString());
        }

        private void ParseProgressiveStates(SpinResponse spinResponse)
        {
            if (spinResponse == null)
            {
                return;
            }
            if (!spinResponse.TryGetProgressiveState(_jackpotModel.Id, out var item))
            {
                return;
            }
            var betValue = GetTotalBet();
            var prizePoolValue = item.coinsPrizePool;
            _jackpotModel.PrizePool = prizePoolValue;
            // Example: total bet 10, multiplier 50 and prize pool 300.4 give 800.4, stored as a
            // WinAmount of 800.
            _jackpotModel.WinAmount = (long)Math.Round(betValue * _jackpotModel.Multiplier + prizePoolValue);
        }

        private void UpdateJackpotText(bool isCountAllowed)
        {
            var delta = _jackpotConfig.JackpotCountingDelta;
            var betValue = GetTotalBet();
            // Keeps the current multiplier if CurrentDenomination has no multiplier entry. That can
            // happen when this runs before any ChangeDenominationEvent.
            var multiplier = GetMultiplier(CurrentDenomination);
            _jackpotModel.Multiplier = multiplier;
            var prizePoolValue = _jackpotModel.PrizePool;
            var value = betValue * multiplier + prizePoolValue;
            _jackpotModel.CurValue = value;
            if (isCountAllowed)
            {
                // Caps the count-up at delta. With delta 100, CurValue 800 and PrevValue 500,
                // PrevValue becomes 700, so the text counts from 700 to 800.
                if (_jackpotModel.CurValue - _jackpotModel.PrevValue > delta)
                {
                    _jackpotModel.PrevValue = _jackpotModel.CurValue - delta;
                }
                return;
            }
            // Without counting, the start point is CurValue minus delta, or half of CurValue when
            // CurValue is at most delta. For example, with delta 100, a CurValue of 60 starts the
            // count at 30.
            var needToSubtract = _jackpotModel.CurValue > delta ? delta : _jackpotModel.CurValue / 2;
            _jackpotModel.PrevValue = _jackpotModel.CurValue - needToSubtract;
        }

        private void ResetJackpots()
        {
            var betValue = GetTotalBet();
            // Only the local prize pool is cleared, and PrevValue equals CurValue, so the reset
            // shows bet × multiplier with no count animation.
            _jackpotModel.PrizePool = 0;
            _jackpotModel.WinAmount = (long)Math.Round(betValue * _jackpotModel.Multiplier + _jackpotModel.PrizePool);
            _jackpotModel.CurValue = _jackpotModel.WinAmount;
            _jackpotModel.PrevValue = _jackpotModel.CurValue;
            SetTextFieldValue(_jackpotText, _jackpotModel.WinAmount);
        }

        public void Handle(ChangeDenominationEvent message)
        {
            CurrentDenomination = message.Denomination;
            // A denomination of 0 is recorded but triggers no update.
            if (CurrentDenomination == 0)
            {
                return;
            }

            UpdateJackpotText(true);
            StartJackpotsAnimations(_jackpotModel);
        }

        private async Task ShowJackpotPopup(long winAmount)
        {
            using (var popup = new InnerJackpotPopupWithSkip(MachineEnvironment, "slot/popups/doubloon_jackpot/scene.object"))
            {
                popup.Init(winAmount);
                await _slotPopupController.ShowAsync(popup);
                // The win is announced only after the popup closes, and the popup is disposed
                // after that.
                MachineEnvironment.EventAggregator.SendMessage(new Slot213WinEvent(winAmount));
            }
        }

        internal class JackpotModel
        {
            public int Id;
            public double PrizePool;
            public double Multiplier;
            public double PrevValue;
            public double CurValue;
            public long WinAmount;
        }
    }
}
