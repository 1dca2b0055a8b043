/*
 * Shows four progressive jackpot values on the slot scene and counts them up after spins.
 * Progressive states from the spin result are matched to the four JackpotItem slots, in the order
 * the custom config lists ids for the current game stage. Each value is the slot's prize pool plus
 * the feature total bet times a multiplier read from the states' checkpoints. Initialize must run
 * first so the texts exist. The first game-start entry and each total-bet change redraw the values
 * at once, while Run counts them up from the previous value. A Slot184JackpotEvent flags a win,
 * which Run turns into a popup before emptying that jackpot's pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.InnerTickableJackpot;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    internal class Slot184JackpotComponent : ListenerSlotComponent, IRunnerComponent, IJackpotComponent,
        IListener<BetChanged>, IListener<Slot184JackpotEvent>
    {
        private const int JackpotItemTextsCount = 1;
        /// <summary>
        /// Duration passed to each count-up interpolation.
        /// </summary>
        private const int CountingTime = 2000;
        private const int JackpotCount = 4;
        /// <summary>
        /// On a spin, an increase smaller than this is shown at once without counting.
        /// </summary>
        private const double DoNotCountUntil = 100;
        /// <summary>
        /// The longest span one count-up covers. On a spin a bigger increase counts only its last
        /// CountingDelta. On start or bet change the count's start point is placed this far below
        /// the value.
        /// </summary>
        private const double CountingDelta = 1000;

        /// <summary>
        /// One item per jackpot slot, indexed 0 to JackpotCount - 1 in the order of the stage's
        /// configured ids.
        /// </summary>
        private readonly JackpotItem[] _jackpotItems = Enumerable.Range(0, JackpotCount).Select(x => new JackpotItem())
            .ToArray();

        private readonly Slot184CustomGameConfig _customGameConfig;
        /// <summary>
        /// Starts at 0, so the first BetChanged with any nonzero total bet causes a redraw.
        /// </summary>
        private long _lastTotalBet;
        private SceneObject _jackpotHolder;

        private readonly SceneObject[] _jackpots = new SceneObject[JackpotCount];
        /// <summary>
        /// Multiplier per progressive id, built once from the first non-null state list and reused
        /// afterwards.
        /// </summary>
        private readonly Dictionary<int, double> _multipliers = new Dictionary<int, double>();
        /// <summary>
        /// Runs the parallel count-up group; each StartJackpotsAnimations call stops it and may
        /// restart it.
        /// </summary>
        private ActionActivator _actionActivator;
        private ActionLauncher _actionLauncher;

        private SlotPopupController _slotPopupController;

        public Slot184JackpotComponent(Slot184CustomGameConfig customGameConfig)
        {
            _customGameConfig = customGameConfig;
        }

        public override void Initialize()
        {
            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
            _actionActivator = new ActionActivator(MachineEnvironment.Game.FramePulse);
            _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse);
            // The scene must hold a jackpot object with children jackpot_0 to jackpot_3. Each
            // slot's Texts become all objects with id text found under its child.
            _jackpotHolder = MachineEnvironment.SlotScene.FindById<SceneObject>("jackpot");
            for (int i = 0; i < JackpotCount; i++)
            {
                _jackpotItems[i].Texts = new BitmapTextSceneObject[JackpotItemTextsCount];
                var jackpotName = $"jackpot_{i}";
                var jackpot = _jackpotHolder.FindById<SceneObject>(jackpotName);
                _jackpots[i] = jackpot;
                _jackpotItems[i].Texts = jackpot.FindAllById<BitmapTextSceneObject>("text").ToArray();
            }

            // Values are first drawn when the game enters its init state; OnGameStart unsubscribes
            // itself, so it runs once.
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
        }

        public override void Deinitialize()
        {
            // Unsubscribes here as well, in case the init state was never entered.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            }

            _actionActivator?.Stop();
            _actionLauncher?.Dispose();
            base.Deinitialize();
        }

        protected void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            ParseProgressiveStates(SpinResult);
            UpdateJackpots(false);
            // No count on start, because there is no earlier value to count from.
            StartJackpotsAnimations(true);
        }

        public void Handle(BetChanged message)
        {
            // Redraws only when the total changes. The values themselves are computed from
            // BetManager.TotalFeatureValue, not from message.TotalBet.
            if (_lastTotalBet != message.TotalBet)
            {
                UpdateJackpots(false);
                StartJackpotsAnimations(true);
                _lastTotalBet = message.TotalBet;
            }
        }

        private void ParseProgressiveStates(SpinResult spinResult)
        {
            // Without progressive states nothing is changed, and the items keep their previous
            // pools and multipliers.
            var progressiveStates = spinResult?.progressiveStates;
            if (progressiveStates == null)
            {
                return;
            }

            InitMultipliers(progressiveStates);
            var gameStage = spinResult.gameStage;
            var progressiveJackpotIds = _customGameConfig.ProgressiveJackpots[gameStage];
            var jackpotStates = new List<ProgressiveState>();
            // Collects states in config order and skips any id without a state, so later states
            // move up one slot. The config may match at most JackpotCount states, because each
            // match takes the next item.
            for (var index = 0; index < progressiveJackpotIds.Count; index++)
            {
                var stateCheckpoints = progressiveStates.Find(item => item.id == progressiveJackpotIds[index]);
                if (stateCheckpoints != null)
                {
                    jackpotStates.Add(stateCheckpoints);
                }
            }

            for (int jackpotNumber = 0; jackpotNumber < jackpotStates.Count; jackpotNumber++)
            {
                var progressiveState = jackpotStates[jackpotNumber];
                var jackpot = _jackpotItems[jackpotNumber];
                jackpot.PrizePool = progressiveState.coinsPrizePool;
                // The id must already be a key in _multipliers, which holds only ids from the
                // first state list.
                jackpot.Multiplier = _multipliers[progressiveState.id];
            }
        }

        private void InitMultipliers(List<ProgressiveState> progressiveStates)
        {
            // Runs once: later calls return as soon as any multiplier exists.
            if (_multipliers.Count != 0)
            {
                return;
            }

            for (var i = 0; i < progressiveStates.Count; i++)
            {
                // When ids repeat, the first state's multiplier is kept.
                if (!_multipliers.ContainsKey(progressiveStates[i].id))
                {
                    double multiplier = 1;
                    // The multiplier defaults to 1. If several checkpoints carry the collect win
                    // type, the last one wins; for example, checkpoints with values 25 and then 40
                    // give 40.
                    for (var j = 0; j < progressiveStates[i].checkpoints.Count; j++)
                    {
                        var winType = progressiveStates[i].checkpoints[j].winType;
                        if (winType == "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE")
                        {
                            multiplier = progressiveStates[i].checkpoints[j].ValueAsDouble();
                        }
                    }

                    _multipliers[progressiveStates[i].id] = multiplier;
                }
            }
        }

        private void UpdateJackpots(bool onSpin)
        {
            // All four items are updated, including ones no state filled; those keep their earlier
            // or zero pool and multiplier.
            for (int i = 0; i < JackpotCount; i++)
            {
                var jackpotItem = _jackpotItems[i];
                var totalBet = MachineEnvironment.BetManager.TotalFeatureValue;
                var multiplier = (double)jackpotItem.Multiplier;
                // For example, pool 2000, total bet 500 and multiplier 10 give 7000.
                var newValue = jackpotItem.PrizePool + totalBet * multiplier;
                jackpotItem.CurValue = newValue;
                jackpotItem.WinAmount = (long)Math.Round(newValue);
                if (onSpin)
                {
                    // PrevValue holds the value last shown, which the counting callback keeps
                    // current. With 5000 shown, a new value of 5050 (delta 50) snaps at once, 5500
                    // counts from 5000, and 8000 counts from 7000. A drop gives a negative delta,
                    // which also snaps.
                    double delta = jackpotItem.CurValue - jackpotItem.PrevValue;
                    if (delta < DoNotCountUntil)
                    {
                        jackpotItem.PrevValue = jackpotItem.CurValue;
                    }
                    else if (delta > CountingDelta)
                    {
                        jackpotItem.PrevValue = jackpotItem.CurValue - CountingDelta;
                    }
                }
                else
                {
                    // For example, 600 starts the count at 300 and 5000 starts it at 4000. In the
                    // callers shown here, StartJackpotsAnimations(true) follows, and its callback
                    // then sets PrevValue to CurValue.
                    double delta = jackpotItem.CurValue > CountingDelta ? CountingDelta : jackpotItem.CurValue / 2.0;
                    jackpotItem.PrevValue = jackpotItem.CurValue - delta;
                }
            }
        }

        /// <summary>
        /// With doNotCount each text jumps to CurValue and its animation is cleared. Otherwise each
        /// jackpot counts linearly from PrevValue to CurValue over CountingTime. An optional extra
        /// action runs in the same parallel group.
        /// </summary>
        private void StartJackpotsAnimations(bool doNotCount = false, AbstractIntervalAction action = null)
        {
            List<AbstractIntervalAction> jackpotAnimations = null;
            for (int i = 0; i < JackpotCount; i++)
            {
                // A copy is needed because all lambdas created in a for loop share the single loop
                // variable.
                var closureI = i;
                Action<double> jackpotTextValueChanged = x =>
                {
                    // Writing the shown value back to PrevValue lets an interrupted count restart
                    // from what is on screen.
                    _jackpotItems[closureI].PrevValue = x;
                    foreach (var bitmapTextSceneObject in _jackpotItems[closureI].Texts)
                    {
                        bitmapTextSceneObject.TextRenderer.Text = Math.Round(x).ToCommaSeparatedString();
                    }
                };
                if (doNotCount)
                {
                    jackpotTextValueChanged.Invoke(_jackpotItems[i].CurValue);
                    _jackpotItems[i].CountingAnimation = null;
                    continue;
                }

                var jackpotInterpolation = new InterpolateIntervalAction<double>()
                    .WithParameters(
                        CountingTime,
                        _jackpotItems[i].PrevValue,
                        _jackpotItems[i].CurValue,
                        MathHelper.LinearInterpolation);
                jackpotInterpolation.ValueChange += jackpotTextValueChanged;
                _jackpotItems[i].CountingAnimation = jackpotInterpolation;

                if (jackpotAnimations == null)
                {
                    jackpotAnimations = new List<AbstractIntervalAction>();
                }

                jackpotAnimations.Add(jackpotInterpolation);
            }

            if (action != null)
            {
                if (jackpotAnimations != null)
                {
                    jackpotAnimations.Add(action);
                }
                else
                {
                    jackpotAnimations = new List<AbstractIntervalAction> { action };
                }
            }

            // Any running count is stopped first, so a call with doNotCount and no action leaves
            // nothing running.
            _actionActivator.Stop();
            if (jackpotAnimations != null)
            {
                _actionActivator.Action = new ParallelInterval(jackpotAnimations);
                _actionActivator.Start();
            }
        }

        /// <summary>
        /// Because this method is async void, callers wait through the awaiter: it takes a
        /// reference only when a popup is shown and releases it after the popup closes. Without a
        /// flagged jackpot it only counts up the spin's new values.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            ParseProgressiveStates(SpinResult);
            UpdateJackpots(true);
            StartJackpotsAnimations();
            if (!_isJackpotTriggered)
            {
                return;
            }

            _isJackpotTriggered = false;
            awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            // A cancelled popup is handled like a closed one, so the pool reset and the awaiter
            // release still happen.
            try
            {
                await ShowPopup((long)_jackpotPrize);
            }
            catch (OperationCanceledException)
            {
                //ignored
            }

            // The won jackpot restarts from an empty pool. The redraw below shows 0 plus bet times
            // multiplier, without counting.
            _jackpotItems[_jackpotId].PrizePool = 0;
            awaiter.Release();
            UpdateJackpots(false);
            StartJackpotsAnimations(true);
        }

        private async Task ShowPopup(long winAmount)
        {
            // The popup is disposed once ShowAsync completes or throws.
            using (var popup = new Slot184JackpotPopup(MachineEnvironment, GetPopupStateId()))
            {
                popup.Init(winAmount);
                await _slotPopupController.ShowAsync(popup);
            }
        }

        private string GetPopupStateId()
        {
            // The state id is 1-based: _jackpotId 2 gives title_3.
            return string.Format($"title_{_jackpotId + 1}");
        }

        /// <summary>
        /// Stops any count and shows the current values at once.
        /// </summary>
        public void UpdateJackpotToMax()
        {
            StartJackpotsAnimations(true);
        }

        public long GetJackpotValue(int index)
        {
            // The cast truncates, unlike WinAmount, which is rounded: 1234.7 gives 1234.
            return (long)_jackpotItems[index].CurValue;
        }

        public void SetActive(bool isActive)
        {
        }

        public Dictionary<int, double> GetMultipliers()
        {
            // Returns the live dictionary, so a caller's changes affect this component.
            return _multipliers;
        }

        public void ResetJackpotManually(int index)
        {
        }

        /// <summary>
        /// State for one slot: PrevValue is the value shown or the count's start, CurValue is the
        /// target, and WinAmount is CurValue rounded.
        /// </summary>
        internal class JackpotItem
        {
            public BitmapTextSceneObject[] Texts;
            public AbstractIntervalAction CountingAnimation;
            public double PrizePool;
            public double Multiplier;
            public double PrevValue;
            public double CurValue;
            public long WinAmount;
        }

        /// <summary>
        /// Set by the jackpot event handler; Run reads it and then clears it.
        /// </summary>
        private bool _isJackpotTriggered;
        private int _jackpotId;
        private double _jackpotPrize;

        public async void Handle(Slot184JackpotEvent message)
        {
            _isJackpotTriggered = true;
            // Event ids are one below the configured ids, so JackpotId 0 looks up 1. The result is
            // the slot's position in the stage's list.
            _jackpotId =
                _customGameConfig.ProgressiveJackpots[SpinResult.gameStage].IndexOf(message.JackpotId + 1);
            _jackpotPrize = message.PrizePool;

            var awaiter = new Awaiter<bool>();
            // Runs the spin update and the popup directly, then waits on the awaiter.
            Run(awaiter);
            await awaiter;
        }
    }
}
